// Stand-in for Mapsui 2.x: Mapsui.Layers (ILayer, Layer, TileLayer, LayerCollection) and Mapsui.Utilities.OpenStreetMap (a tile layer that fetches nothing).
using System.Collections.ObjectModel;
using Mapsui.Providers;
using Mapsui.Styles;

namespace Mapsui.Layers
{
    public interface ILayer
    {
        string Name { get; set; }
        IStyle Style { get; set; }
    }

    public class Layer : ILayer
    {
        public string Name { get; set; }
        public IStyle Style { get; set; } = new VectorStyle();
        public IProvider DataSource { get; set; }

        public Layer() : this("Layer") { }
        public Layer(string layerName) { Name = layerName; }
    }

    public class TileLayer : ILayer
    {
        public string Name { get; set; }
        public IStyle Style { get; set; }
    }

    public class LayerCollection : Collection<ILayer> { }
}

namespace Mapsui.Utilities
{
    public static class OpenStreetMap
    {
        /// <summary>
        /// Only the name is set here; Mapsui's version also gives the layer an OpenStreetMap tile
        /// source.
        /// </summary>
        public static Mapsui.Layers.TileLayer CreateTileLayer() => new Mapsui.Layers.TileLayer { Name = "OpenStreetMap" };
    }
}
