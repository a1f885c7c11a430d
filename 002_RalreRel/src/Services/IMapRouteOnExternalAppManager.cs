/*
 * Contract to show a route to a latitude and longitude in another app.
 */
namespace RalreRel.Services
{
    interface IMapRouteOnExternalAppManager
    {
        void ShowMapRouteToPos(double parLatitude, double parLongitude);
    }
}
