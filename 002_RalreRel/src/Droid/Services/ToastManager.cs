/*
 * Shows a long or short Android toast with the given message, using the application context so no
 * activity is needed; DependencyService finds it as IToastManager.
 */
using Android.Widget;
using RalreRel.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.ToastManager))]
namespace RalreRel.Droid.Services
{
    public class ToastManager : IToastManager
    {
        public void LongAlert(string parMessage)
        {
            Toast.MakeText(Android.App.Application.Context, parMessage, ToastLength.Long).Show();
        }

        public void ShortAlert(string parMessage)
        {
            Toast.MakeText(Android.App.Application.Context, parMessage, ToastLength.Short).Show();
        }
    }
}
