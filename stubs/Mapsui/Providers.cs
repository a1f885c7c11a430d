// Stand-in for Mapsui 2.x: Mapsui.Providers (IFeature, Feature, Features, IProvider, MemoryProvider holding its features).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Styles;

namespace Mapsui.Providers
{
    public interface IFeature
    {
        IGeometry Geometry { get; set; }
        ICollection<IStyle> Styles { get; }
    }

    public class Feature : IFeature
    {
        public IGeometry Geometry { get; set; }
        public ICollection<IStyle> Styles { get; } = new Collection<IStyle>();
    }

    public class Features : Collection<IFeature> { }

    public interface IProvider
    {
        string CRS { get; set; }
    }

    public class MemoryProvider : IProvider
    {
        public string CRS { get; set; }
        public IReadOnlyList<IFeature> Features { get; }

        public MemoryProvider() : this(Enumerable.Empty<IFeature>()) { }
        public MemoryProvider(IGeometry geometry) : this(new IFeature[] { new Feature { Geometry = geometry } }) { }
        public MemoryProvider(IEnumerable<IFeature> features) { Features = features.ToList(); }
    }
}
