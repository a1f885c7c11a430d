// Stand-in for Mapsui 2.x: Mapsui.Map, INavigator, Viewport, and Mapsui.Logging.Logger.
using System;
using System.ComponentModel;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;

namespace Mapsui
{
    public class Map
    {
        public string CRS { get; set; }
        public ITransformation Transformation { get; set; }
        public LayerCollection Layers { get; } = new LayerCollection();
        public Action<INavigator> Home { get; set; }
    }

    public interface INavigator
    {
        void NavigateTo(BoundingBox extent);
    }

    public class Viewport
    {
        public double Width { get; private set; }
        public double Height { get; private set; }
        public BoundingBox Extent { get; internal set; }
        public bool HasSize => Width > 0 && Height > 0;

        public event PropertyChangedEventHandler ViewportChanged;

        /// <summary>
        /// SetSize leaves Extent as it is; Mapsui recomputes the extent on resize.
        /// </summary>
        internal void SetSize(double width, double height)
        {
            if (Width != width) { Width = width; ViewportChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Width))); }
            if (Height != height) { Height = height; ViewportChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Height))); }
        }
    }
}

namespace Mapsui.Logging
{
    public enum LogLevel { Error, Warning, Information, Debug, Trace }

    public static class Logger
    {
        public static Action<LogLevel, string, Exception> LogDelegate { get; set; }

        public static void Log(LogLevel level, string message, Exception exception = null) => LogDelegate?.Invoke(level, message, exception);
    }
}
