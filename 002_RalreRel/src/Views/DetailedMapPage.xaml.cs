/*
 * Page bound to an IMapRouteViewModel that asks it to load the map each time the page appears, and
 * on a tap sends the route's start point to an external map.
 */
using System;
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailedMapPage : ContentPage
    {
        private IMapRouteViewModel ViewModel;

        public DetailedMapPage (IMapRouteViewModel parViewModel)
        {
            BindingContext = ViewModel = parViewModel;
            InitializeComponent ();
        }

        protected override async void OnAppearing()
		{
			await ViewModel.LoadMapIFN();
		}

        // Show the route on an external map.
        private void OnShowRouteUsingCar_TapGestureEvent(object parSender, EventArgs parArgs)
        {
            // Start point is read only when the route has points.
            if (ViewModel.RoutePath.NumPoints > 0)
            {
                // Y goes before X.
                ViewModel.ShowRouteOnExternalMap(ViewModel.RoutePath.StartPoint.Y, ViewModel.RoutePath.StartPoint.X);
            }
        }
        
    }
}
