/*
 * GPX 1.1 track segment whose points serialize as repeated trkpt elements without a wrapper.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class GpxTrackSegment
    {
        [XmlElement("trkpt")]
        public GpxWaypoint[] trkpt { get; set; }
    }
}
