/*
 * Metadata fields shared by the GPX versions, serialized as child elements of the subclass's
 * namespace.
 */
using System;
using System.Xml.Serialization;
namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx
{
    public abstract class GpxMetadataBase
    {
        public string name { get; set; }

        public string desc { get; set; }

        public DateTime time { get; set; }

        /// <summary>
        /// XmlSerializer writes time only when this is true, so a default DateTime is left out
        /// unless it is set.
        /// </summary>
        [XmlIgnore]
        public bool timeSpecified { get; set; }

        public string keywords { get; set; }
    }
}
