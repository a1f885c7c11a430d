/*
 * Route map view model contract: loads the map on demand, exposes the path, and opens directions
 * externally.
 */
using Mapsui.Geometries;
using System.Threading.Tasks;

namespace RalreRel.ViewModels
{
    public interface IMapRouteViewModel
    {
        bool CanShowMap { get; }
        bool ShowWarningPosNotAccurate { get; }

        LineString RoutePath { get; }

        Task LoadMapIFN();

        void ShowRouteOnExternalMap(double parToLatitude, double parToLongitude);
    }
}
