using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx
{
    /// <summary>
    /// Elements shared by routes and tracks; subclasses supply the XML namespace.
    /// </summary>
    public abstract class GpxRteTrkBase
    {
        public string name { get; set; }

        public string cmt { get; set; }

        public string desc { get; set; }

        public string src { get; set; }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string number { get; set; }
    }
}
