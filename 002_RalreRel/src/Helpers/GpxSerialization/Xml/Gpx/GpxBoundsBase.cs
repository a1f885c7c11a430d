/*
 * Shared bounding box for the GPX versions; each subclass only adds its own namespace, and all
 * four values serialize as attributes.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx
{
    public abstract class GpxBoundsBase
    {
        [XmlAttribute]
        public decimal minlat { get; set; }

        [XmlAttribute]
        public decimal minlon { get; set; }

        [XmlAttribute]
        public decimal maxlat { get; set; }

        [XmlAttribute]
        public decimal maxlon { get; set; }
    }

}
