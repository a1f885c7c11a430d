// Stand-in for the Geo library 1.x: Geo.Gps.Serialization (StreamWrapper, Gpx10Serializer, Gpx11Serializer).
// Parsing is handed on to NetTopologySuite.IO.GPX, which reads GPX 1.1 only: a GPX 1.0 document gets the 1.1 namespace in memory first.
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NetTopologySuite.IO;

namespace Geo.Gps.Serialization
{
    public class StreamWrapper
    {
        internal readonly byte[] Bytes;

        public StreamWrapper(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            Bytes = copy.ToArray();
        }
    }

    public class Gpx10Serializer
    {
        public bool CanDeSerialize(StreamWrapper streamWrapper) => GpxParser.CanRead(streamWrapper, GpxParser.Gpx10);
        public GpsData DeSerialize(StreamWrapper streamWrapper) => GpxParser.Read(streamWrapper, GpxParser.Gpx10);
    }

    public class Gpx11Serializer
    {
        public bool CanDeSerialize(StreamWrapper streamWrapper) => GpxParser.CanRead(streamWrapper, GpxParser.Gpx11);
        public GpsData DeSerialize(StreamWrapper streamWrapper) => GpxParser.Read(streamWrapper, GpxParser.Gpx11);
    }

    internal static class GpxParser
    {
        internal const string Gpx10 = "http://www.topografix.com/GPX/1/0";
        internal const string Gpx11 = "http://www.topografix.com/GPX/1/1";

        internal static bool CanRead(StreamWrapper streamWrapper, string ns)
        {
            try
            {
                using var reader = XmlReader.Create(new MemoryStream(streamWrapper.Bytes));
                reader.MoveToContent();
                return reader.LocalName == "gpx" && reader.NamespaceURI == ns;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        internal static GpsData Read(StreamWrapper streamWrapper, string ns)
        {
            XDocument doc = XDocument.Load(new MemoryStream(streamWrapper.Bytes));
            if (doc.Root.Name != XName.Get("gpx", ns))
                throw new XmlException($"Not a GPX document in {ns}");
            if (ns == Gpx10)
            {
                doc.Root.Attributes().Where(a => a.IsNamespaceDeclaration && a.Value == Gpx10).Remove();
                foreach (XElement e in doc.Descendants().Where(e => e.Name.NamespaceName == Gpx10))
                    e.Name = XName.Get(e.Name.LocalName, Gpx11);
            }
            var settings = new GpxReaderSettings
            {
                IgnoreVersionAttribute = true,
                IgnoreUnexpectedChildrenOfTopLevelElement = true,
                IgnoreBadDateTime = true,
                DefaultCreatorIfMissing = "",
            };
            GpxFile file;
            using (XmlReader reader = doc.CreateReader())
                file = GpxFile.ReadFrom(reader, settings);

            // Only tracks are copied into GpsData; the GPX file's routes, waypoints and metadata
            // are dropped, and each fix keeps just latitude and longitude, while the Geo library's
            // GpsData also holds routes and waypoints.
            var data = new GpsData();
            foreach (GpxTrack gpxTrack in file.Tracks)
            {
                var track = new Track();
                foreach (GpxTrackSegment gpxSegment in gpxTrack.Segments)
                {
                    var segment = new TrackSegment();
                    foreach (GpxWaypoint wp in gpxSegment.Waypoints)
                        segment.Fixes.Add(new Fix(wp.Latitude.Value, wp.Longitude.Value));
                    track.Segments.Add(segment);
                }
                data.Tracks.Add(track);
            }
            return data;
        }
    }
}
