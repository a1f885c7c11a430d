/*
 * GPX 1.1 link for XmlSerializer: text and type as child elements, href as an anyURI attribute.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class GpxLink
    {
        public string text { get; set; }

        public string type { get; set; }

        [XmlAttribute(DataType = "anyURI")]
        public string href { get; set; }
    }
}
