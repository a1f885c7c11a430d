// Stand-in for Mapsui 2.x: Mapsui.UI.Forms.MapView, a Xamarin.Forms view that draws nothing and fetches no tile.
// When it first gets a size it raises the viewport events and goes to the map's Home, as Mapsui does.
using System;
using Mapsui.Geometries;
using Xamarin.Forms;

namespace Mapsui.UI.Forms
{
    public class MapView : ContentView, INavigator
    {
        public static readonly BindableProperty IsMyLocationButtonVisibleProperty =
            BindableProperty.Create(nameof(IsMyLocationButtonVisible), typeof(bool), typeof(MapView), true);
        public static readonly BindableProperty IsZoomButtonVisibleProperty =
            BindableProperty.Create(nameof(IsZoomButtonVisible), typeof(bool), typeof(MapView), true);

        public bool IsMyLocationButtonVisible
        {
            get => (bool)GetValue(IsMyLocationButtonVisibleProperty);
            set => SetValue(IsMyLocationButtonVisibleProperty, value);
        }

        public bool IsZoomButtonVisible
        {
            get => (bool)GetValue(IsZoomButtonVisibleProperty);
            set => SetValue(IsZoomButtonVisibleProperty, value);
        }

        public Map Map { get; set; } = new Map();
        public Viewport Viewport { get; } = new Viewport();
        public event EventHandler ViewportInitialized;

        void INavigator.NavigateTo(BoundingBox extent) => Viewport.Extent = extent;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            bool hadSize = Viewport.HasSize;
            Viewport.SetSize(width, height);
            if (!hadSize && Viewport.HasSize)
            {
                ViewportInitialized?.Invoke(this, EventArgs.Empty);
                Map?.Home?.Invoke(this);
            }
        }
    }
}
