// Stand-in for Mapsui 2.x: Mapsui.Geometries (Point, LineString, BoundingBox, IGeometry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mapsui.Geometries
{
    public interface IGeometry
    {
        BoundingBox BoundingBox { get; }
        bool IsEmpty();
    }

    public class Point : IGeometry
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y) { X = x; Y = y; }

        public BoundingBox BoundingBox => new BoundingBox(this, this);
        public bool IsEmpty() => false;

        public override bool Equals(object obj) => obj is Point p && p.X == X && p.Y == Y;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
        public override string ToString() => $"POINT ({X} {Y})";
    }

    public class LineString : IGeometry
    {
        public IList<Point> Vertices { get; set; }

        public LineString() : this(Enumerable.Empty<Point>()) { }
        public LineString(IEnumerable<Point> points) { Vertices = new List<Point>(points); }

        public int NumPoints => Vertices.Count;
        public Point StartPoint => Vertices.Count > 0 ? Vertices[0] : throw new Exception("No startpoint found: LineString has no vertices.");
        public bool IsEmpty() => Vertices.Count == 0;

        public BoundingBox BoundingBox => Vertices.Count == 0 ? null
            : new BoundingBox(Vertices.Min(p => p.X), Vertices.Min(p => p.Y), Vertices.Max(p => p.X), Vertices.Max(p => p.Y));
    }

    public class BoundingBox
    {
        public Point Min { get; set; }
        public Point Max { get; set; }

        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            Min = new Point(minX, minY);
            Max = new Point(maxX, maxY);
        }
        public BoundingBox(Point min, Point max) : this(min.X, min.Y, max.X, max.Y) { }

        public override string ToString() => $"{Min.X},{Min.Y},{Max.X},{Max.Y}";
    }
}
