// Stand-in for the Xamarin.Forms.Maps package (not served here): only the members the app calls.
// The map computes its spans from positions and distances; MoveToRegion shows the region at once
// (there is no native map to report it later), so VisibleRegion follows it and raises PropertyChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            // A longitude outside [-180, 180] wraps round into it.
            Longitude = longitude < -180.0 || longitude > 180.0
                ? ((longitude + 180.0) % 360.0 + 360.0) % 360.0 - 180.0
                : longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000.0;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000.0);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        const double KilometersPerDegreeLatitude = 111.32;

        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0.0), 180.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0.0), 360.0);
        }

        public Position Center { get; }

        /// <summary>Full height of the span in degrees of latitude.</summary>
        public double LatitudeDegrees { get; }

        /// <summary>Full width of the span in degrees of longitude.</summary>
        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the span: the largest circle round the centre that fits in it.</summary>
        public Distance Radius
        {
            get
            {
                var halfHeightKm = LatitudeDegrees / 2 * KilometersPerDegreeLatitude;
                var halfWidthKm = LongitudeDegrees / 2 * KilometersPerDegreeLongitude(Center.Latitude);
                return Distance.FromKilometers(Math.Min(halfHeightKm, halfWidthKm));
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var km = Math.Abs(radius.Kilometers);
            var latitudeDegrees = 2 * km / KilometersPerDegreeLatitude;
            var kmPerLongitudeDegree = KilometersPerDegreeLongitude(center.Latitude);
            var longitudeDegrees = kmPerLongitudeDegree <= 0 ? 360.0 : 2 * km / kmPerLongitudeDegree;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        static double KilometersPerDegreeLongitude(double latitude) =>
            KilometersPerDegreeLatitude * Math.Cos(latitude * Math.PI / 180.0);

        public override bool Equals(object obj) =>
            obj is MapSpan other && Center.Equals(other.Center)
            && LatitudeDegrees == other.LatitudeDegrees && LongitudeDegrees == other.LongitudeDegrees;

        public override int GetHashCode() =>
            Center.GetHashCode() ^ LatitudeDegrees.GetHashCode() ^ (LongitudeDegrees.GetHashCode() * 397);
    }

    public enum MapType
    {
        Street = 0,
        Hybrid = 2,
    }

    public enum PinType
    {
        Place,
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        MapSpan visibleRegion;

        public Map(MapSpan region)
        {
            // With no native map to report it later, the first region is what the map shows.
            visibleRegion = region ?? throw new ArgumentNullException(nameof(region));
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                if (Equals(visibleRegion, value))
                    return;
                OnPropertyChanging();
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }

    public class Geocoder
    {
        // The platform geocoder of the phone is not on this machine: no address resolves, so callers take their fallback.
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            return Task.FromResult(Enumerable.Empty<Position>());
        }
    }
}
