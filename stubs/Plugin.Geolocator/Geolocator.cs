// Stand-in for Plugin.Geolocator: CrossGeolocator, IGeolocator and Position. The GPS reports the position the host sets
// (CrossGeolocator.HostPosition, or RALREREL_GPS="lat,lon" read at first use); with none set, geolocation is unavailable.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> Implementation = new Lazy<IGeolocator>(() => new GeolocatorImplementation());
        private static Position HostPositionValue;
        private static bool HostPositionRead;

        public static bool IsSupported => true;
        public static IGeolocator Current => Implementation.Value;

        public static Position HostPosition
        {
            get
            {
                if (!HostPositionRead)
                {
                    HostPositionRead = true;
                    string[] parts = Environment.GetEnvironmentVariable("RALREREL_GPS")?.Split(',');
                    if (parts?.Length == 2)
                        HostPositionValue = new Position(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
                }
                return HostPositionValue;
            }
            set
            {
                HostPositionRead = true;
                HostPositionValue = value;
            }
        }
    }

    class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsGeolocationAvailable => CrossGeolocator.HostPosition != null;
        public bool IsGeolocationEnabled => CrossGeolocator.HostPosition != null;

        // The device's last fix is where the host put it.
        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Copy(CrossGeolocator.HostPosition));

        /// <summary>
        /// The timeout, includeHeading and DesiredAccuracy have no effect here, and the token is
        /// checked only once. The plugin waits up to the timeout for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            return Task.FromResult(Copy(CrossGeolocator.HostPosition));
        }

        private static Position Copy(Position parPosition) => parPosition == null ? null : new Position(parPosition.Latitude, parPosition.Longitude);
    }
}
