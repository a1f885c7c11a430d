/*
 * XML serializer shape for a GPX 1.1 track, holding links and a list of track segments, with the
 * shared fields inherited from GpxRteTrkBase.
 */
using System.Xml.Serialization;

namespace RalreRel.Helpers.GpxSerialization.Xml.Gpx.Gpx11
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class GpxTrack : GpxRteTrkBase
    {
        [XmlElement("link")]
        public GpxLink[] link { get; set; }

        public string type { get; set; }

        [XmlElement("trkseg")]
        public GpxTrackSegment[] trkseg { get; set; }
    }
}
