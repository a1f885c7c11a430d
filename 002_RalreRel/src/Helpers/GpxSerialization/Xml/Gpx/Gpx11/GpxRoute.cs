/*
 * XML serializer shape for a GPX 1.1 route, built from ordered route points plus links; the shared
 * fields come from GpxRteTrkBase.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class GpxRoute : GpxRteTrkBase
    {
        [XmlElement("link")]
        public GpxLink[] link { get; set; }

        public string type { get; set; }

        [XmlElement("rtept")]
        public GpxWaypoint[] rtept { get; set; }
    }
}
