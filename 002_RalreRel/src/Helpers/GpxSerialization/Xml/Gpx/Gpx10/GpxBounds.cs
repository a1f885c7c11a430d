/*
 * XML-serialized GPX 1.0 bounds; the four coordinates come from GpxBoundsBase.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx10
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/0")]
    public class GpxBounds : GpxBoundsBase
    {
    }

}
