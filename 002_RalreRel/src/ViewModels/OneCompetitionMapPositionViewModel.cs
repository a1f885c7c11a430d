/*
 * Adapts a single competition position to the same map-route interface that trials use. The route
 * is a one-point LineString built at construction, so loading does nothing and the map can always
 * be shown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Mapsui.Geometries;
using Xamarin.Forms;
using Point = Mapsui.Geometries.Point;

using RalreRel.Services;

namespace RalreRel.ViewModels
{
    public class OneCompetitionMapPositionViewModel: IMapRouteViewModel
    {
        private LineString CompetLine { get; set; }

        public OneCompetitionMapPositionViewModel(List<float> parPosition)
        {
            // Only the first two values are used, as X then Y; with fewer than two, the route
            // stays empty.
            if (parPosition.Count > 1)
            {
                List<Point> _ptsForLine = new List<Point> { new Point(parPosition[0], parPosition[1]) };
                CompetLine = new LineString(_ptsForLine);
            }
            else
            {
                CompetLine = new LineString();
            }
        }

        public bool CanShowMap { get { return true; } }
        public bool ShowWarningPosNotAccurate { get { return true; } }


        public LineString RoutePath 
        {
            get { return CompetLine; }
        }

        public Task LoadMapIFN()
        {
            return Task.CompletedTask; 
        }

        /// <summary>
        /// Passes the target coordinates to the platform's external map app.
        /// </summary>
        public void ShowRouteOnExternalMap(double parToLatitude, double parToLongitude)
        {
            IMapRouteOnExternalAppManager _manager = DependencyService.Get<IMapRouteOnExternalAppManager>();
            _manager.ShowMapRouteToPos(parToLatitude, parToLongitude);
        }

    }
}
