// Stand-in for Mapsui 2.x: Mapsui.Projection (ITransformation, MinimalTransformation with the spherical-mercator EPSG:4326 <-> EPSG:3857 transform).
using System;
using System.Collections.Generic;
using Mapsui.Geometries;

namespace Mapsui.Projection
{
    public interface ITransformation
    {
        BoundingBox Transform(string fromCRS, string toCRS, BoundingBox boundingBox);
    }

    public class MinimalTransformation : ITransformation
    {
        private const double Radius = 6378137;
        private const double D2R = Math.PI / 180;
        private readonly Dictionary<string, Func<double, double, Point>> ToLonLat = new Dictionary<string, Func<double, double, Point>>();
        private readonly Dictionary<string, Func<double, double, Point>> FromLonLat = new Dictionary<string, Func<double, double, Point>>();

        public MinimalTransformation()
        {
            ToLonLat["EPSG:4326"] = (x, y) => new Point(x, y);
            FromLonLat["EPSG:4326"] = (x, y) => new Point(x, y);
            ToLonLat["EPSG:3857"] = (x, y) => new Point(x / Radius / D2R, (Math.PI / 2 - 2 * Math.Atan(Math.Exp(-y / Radius))) / D2R);
            FromLonLat["EPSG:3857"] = (lon, lat) => new Point(Radius * lon * D2R, Radius * Math.Log(Math.Tan(Math.PI / 4 + lat * D2R / 2)));
        }

        // Like Mapsui 2.x, the box's own points are changed in place and the same box is returned.
        public BoundingBox Transform(string fromCRS, string toCRS, BoundingBox boundingBox)
        {
            if (!ToLonLat.ContainsKey(fromCRS) || !FromLonLat.ContainsKey(toCRS))
                throw new NotSupportedException($"Transformation from {fromCRS} to {toCRS} is not supported");
            foreach (Point p in new[] { boundingBox.Min, boundingBox.Max })
            {
                Point lonLat = ToLonLat[fromCRS](p.X, p.Y);
                Point to = FromLonLat[toCRS](lonLat.X, lonLat.Y);
                p.X = to.X;
                p.Y = to.Y;
            }
            return boundingBox;
        }
    }
}
