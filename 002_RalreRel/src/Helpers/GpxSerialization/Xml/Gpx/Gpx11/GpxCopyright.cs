namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class GpxCopyright
    {
        /// <summary>
        /// gYear makes XmlSerializer treat the string as an XML Schema year value, not free text.
        /// </summary>
        [XmlElement(DataType = "gYear")]
        public string year { get; set; }

        [XmlElement(DataType = "anyURI")]
        public string license { get; set; }

        [XmlAttribute]
        public string author { get; set; }
    }
}
