using System;

namespace TorreLor.Extensions
{
    public static class GeoUtils
    {
        /// <summary>
        /// pi/180 and 180/pi.
        /// </summary>
        private const double DegreesToRadians = 0.017453292519943295;
        private const double RadiansToDegrees = 57.29577951308232;
        /// <summary>
        /// WGS84 equatorial radius in meters. The formula treats the Earth as a sphere of this
        /// radius.
        /// </summary>
        private const double EarthRadius = 6378137.0;

        /// <summary>
        /// Calculates a new geo point derived from a starting point a bearing 
        /// and distance away.
        /// </summary>
        /// <param name="point">The starting point.</param>
        /// <param name="range">The distance in meters from the starting
        /// point.</param>
        /// <param name="bearing">The angle in degrees from North measured
        /// clockwise.</param>
        public static Tuple<double, double> CalculateDerivedPosition(Tuple<double, double> point,
            double range, double bearing)
        {
            // Item1 is latitude and Item2 is longitude, both in degrees.
            var latA = point.Item1 * DegreesToRadians;
            var lonA = point.Item2 * DegreesToRadians;
            // Distance as an angle in radians: 1000 m gives about 0.000157.
            var angularDistance = range / EarthRadius;
            var trueCourse = bearing * DegreesToRadians;

            var lat = Math.Asin(
                Math.Sin(latA) * Math.Cos(angularDistance) +
                Math.Cos(latA) * Math.Sin(angularDistance) * Math.Cos(trueCourse));

            var dlon = Math.Atan2(
                Math.Sin(trueCourse) * Math.Sin(angularDistance) * Math.Cos(latA),
                Math.Cos(angularDistance) - Math.Sin(latA) * Math.Sin(lat));

            // Wraps past 180°: a result of 181° becomes -179°.
            var lon = ((lonA + dlon + Math.PI) % (Math.PI * 2)) - Math.PI;

            return new Tuple<double, double>(
                lat * RadiansToDegrees,
                lon * RadiansToDegrees);
        }
    }
}
