/*
 * Enumerates the GPX 1.1 fix types that XmlSerializer reads and writes in that namespace.
 */
using System.Xml.Serialization;
using System.Xml;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public enum GpxFixType
    {

        none,

        /// <summary>
        /// XmlEnum maps this member and Item3d to "2d" and "3d", because identifiers cannot start
        /// with a digit.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("2d")]
        Item2d,

        [System.Xml.Serialization.XmlEnumAttribute("3d")]
        Item3d,

        dgps,

        pps,
    }
}
