// Stand-in for the Geo library 1.x: Geo.Coordinate and Geo.Gps (GpsData, Track, TrackSegment, Fix).
using System.Collections.Generic;

namespace Geo
{
    public class Coordinate
    {
        public double Latitude { get; }
        public double Longitude { get; }

        public Coordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
    }
}

namespace Geo.Gps
{
    public class GpsData
    {
        public List<Track> Tracks { get; } = new List<Track>();
    }

    public class Track
    {
        public List<TrackSegment> Segments { get; } = new List<TrackSegment>();
    }

    public class TrackSegment
    {
        public List<Fix> Fixes { get; } = new List<Fix>();
    }

    public class Fix
    {
        public Coordinate Coordinate { get; }

        public Fix(double latitude, double longitude) { Coordinate = new Coordinate(latitude, longitude); }
    }
}
