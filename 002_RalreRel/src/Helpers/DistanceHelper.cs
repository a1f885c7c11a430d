/*
 * Small geographic helpers over Mapsui points that treat X as longitude and Y as latitude in
 * degrees: a km offset, a flat-earth distance and linear interpolation.
 */
using Mapsui.Geometries;
using System;

namespace RalreRel.Helpers
{
    public static class DistanceHelper
    {
        public static double ConvertDegreesToRadians( double parDegrees)
        {
            double ret = (Math.PI / 180) * parDegrees;

            return ret;
        }

        /// <summary>
        /// Moves the point by the same number of km east and north, using 110.574 km per degree of
        /// latitude and 111.32 km per degree of longitude scaled by cos(latitude); at latitude 60,
        /// 1 km adds about 0.018 to X and 0.009 to Y.
        /// </summary>
        public static Point AddNbKmsToPoint(Point parPoint, double parNbKm)
        {
            double retX = parPoint.X + parNbKm / (111.32 * Math.Cos(ConvertDegreesToRadians(parPoint.Y)));
            double retY = parPoint.Y + parNbKm / 110.574;

            return new Point(retX, retY);
        }

        /// <summary>
        /// Assuming that the world is a perfect sphere, compute distance in km along its surface between 2 long/lat point coordinates.
        /// </summary>
        public static double GetDistanceInKmBetweenPoints(Point parPoint1,Point parPoint2)
        {
            double lat1 = ConvertDegreesToRadians(parPoint1.Y);
            double lat2 = ConvertDegreesToRadians(parPoint2.Y);
            double long1 = ConvertDegreesToRadians(parPoint1.X);
            double long2 = ConvertDegreesToRadians(parPoint2.X);

            // Equirectangular approximation: the longitude gap is narrowed by the cosine of the
            // mean latitude, then Pythagoras in radians is scaled by a 6371 km radius.
            var x = (long2 - long1) * Math.Cos((lat1 + lat2) / 2);
            var y = (lat2 - lat1);
            var d = Math.Sqrt(x * x + y * y) * 6371;

            return d;
        }

        /// <summary>
        /// t is not clamped: 0 gives a, 1 gives b, 0.5 the midpoint, and values outside 0..1
        /// extrapolate.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            double ret = (1 - t) * a + t * b;

            return ret;
        }

        public static Point Lerp(Point a, Point b, double t)
        {
            double retX = Lerp(a.X, b.X, t);
            double retY = Lerp(a.Y, b.Y, t);

            return new Point(retX, retY);
        }


    }
}
