/*
 * Opens an external map app at a coordinate by starting a view intent with a geo: URI, using the
 * current activity if there is one.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Net;
using RalreRel.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.MapRouteOnExternalAppManager))]
namespace RalreRel.Droid.Services
{
    class MapRouteOnExternalAppManager : IMapRouteOnExternalAppManager
    {
        public MapRouteOnExternalAppManager()
        {
        }

        public void ShowMapRouteToPos(double parLatitude, double parLongitude)
        {
            // Invariant culture keeps a dot as the decimal mark, so 48.85 and 2.35 give
            // geo:48.85,2.35?q=48.85,2.35 in any locale.
            string mapUri = string.Format("geo:{0},{1}?q={0},{1}", parLatitude.ToString(CultureInfo.InvariantCulture), parLongitude.ToString(CultureInfo.InvariantCulture));
            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(mapUri);
            Intent mapIntent = new Intent(Intent.ActionView, gmmIntentUri);

            var activity = CrossCurrentActivity.Current.Activity;
            // When there is no current activity, nothing is started.
            activity?.StartActivity(mapIntent);
        }
    }
}
