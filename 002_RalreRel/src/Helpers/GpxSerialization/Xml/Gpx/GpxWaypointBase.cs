using System;
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx
{
    /// <summary>
    /// A point with its position as XML attributes; subclasses supply the XML namespace.
    /// </summary>
    public abstract class GpxWaypointBase
    {
        public decimal ele { get; set; }

        [XmlIgnore]
        public bool eleSpecified { get; set; }

        public DateTime time { get; set; }

        [XmlIgnore]
        public bool timeSpecified { get; set; }

        public string name { get; set; }

        [XmlIgnore]
        public bool fixSpecified { get; set; }

        [XmlAttribute]
        public decimal lat { get; set; }

        [XmlAttribute]
        public decimal lon { get; set; }
    }
}
