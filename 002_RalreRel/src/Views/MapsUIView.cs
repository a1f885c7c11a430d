/*
 * Shows a route held as a Mapsui LineString of longitude/latitude points over OpenStreetMap tiles,
 * with a start icon, numbered labels at each whole kilometre or mile, and a finish icon. Assigning
 * PathOnMap raises PathOnMapPropertyChanged, which calls UpdatePathOnMap. That method creates the
 * layers on first use, swaps in fresh data providers for the line and the icons, and then calls
 * CenterOnPathIFP to set Map.Home to a box around the route. The same centering runs again when
 * the viewport is initialized or its width or height changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Utilities;
using Mapsui.UI.Forms;
using Mapsui.Projection;
using Mapsui.Styles;
using Mapsui.Geometries;
using Mapsui.UI;

using Xamarin.Forms;
using System.IO;
using CallaDex;
using Point = Mapsui.Geometries.Point;

namespace RalreRel.Views
{
    public class MapsUIView : MapView
    {
        /// <summary>
        /// Margin in kilometres added on each side of the route's bounding box when a path has two
        /// or more vertices.
        /// </summary>
        private const double NbKilometersToShowAroundPath = 1d;
        /// <summary>
        /// A single-vertex path has a zero-size bounding box, so it gets this wider margin instead.
        /// </summary>
        private const double NbKilometersToShowAroundPoint = 4d;
        /// <summary>
        /// Starts empty and is replaced by a new provider on every path update.
        /// </summary>
        private Mapsui.Providers.MemoryProvider PathOnMapMemoryProvider;
        private Layer PolygonLayer;
        private Layer IconsLayer;
        private MinimalTransformation Transformation;
        /// <summary>
        /// Makes sure the three layers are added to the map only once.
        /// </summary>
        private bool LayersAlreadyAdded;
        public Mapsui.Geometries.LineString PathOnMap
        {
            get { return (Mapsui.Geometries.LineString)GetValue(PathOnMapProperty); }
            set { SetValue(PathOnMapProperty, value); }
        }

        public MapsUIView() : base()
        {
            LayersAlreadyAdded = false;
            Transformation = new MinimalTransformation();

            // The map works in EPSG:3857, while every provider declares EPSG:4326, so
            // Transformation converts coordinates between the two.
            Map = new Mapsui.Map
            {
                CRS = "EPSG:3857",
                Transformation = Transformation
            };

            PathOnMap = null;
            PathOnMapMemoryProvider = new MemoryProvider
            {
                CRS = "EPSG:4326"
            };

            // A resize changes how the home box fits the screen, so centering is recomputed.
            Viewport.ViewportChanged += Viewport_ViewportChanged;
            ViewportInitialized += Viewport_ViewportInitialized;
        }

        /// <summary>
        /// Each call opens the named file and registers its stream again, so every path update gets
        /// a new bitmap id.
        /// </summary>
        private static int GetBitmapIdForEmbeddedResource(string parFileName)
        {
            Stream stream = CommonDataAccesser.OpenFile(parFileName);
            int bitmapId = BitmapRegistry.Instance.Register(stream);
            return bitmapId;
        }

        private void Viewport_ViewportChanged(object parSender, PropertyChangedEventArgs parArgs)
        {
            // Other viewport property changes, such as panning, are ignored here.
            if (parArgs.PropertyName.Equals("Width") || parArgs.PropertyName.Equals("Height"))
            {
                CenterOnPathIFP();
            }
        }

        private void Viewport_ViewportInitialized(object parSender, System.EventArgs parArgs)
        {
            CenterOnPathIFP();
        }

        /// <summary>
        /// The layers are added in this order, so the tiles lie under the route line and the icons
        /// are drawn on top of both.
        /// </summary>
        private void CreateLayersIFN()
        {
            if (LayersAlreadyAdded == true)
                return;

            LayersAlreadyAdded = true;
            Map.Layers.Add(OpenStreetMap.CreateTileLayer());

            PolygonLayer = new Layer("Polygons")
            {
                DataSource = PathOnMapMemoryProvider,
                Style = new VectorStyle
                {
                    Line = new Mapsui.Styles.Pen(Mapsui.Styles.Color.Blue, 2),
                    Fill = null
                }
            };
            Map.Layers.Add(PolygonLayer);

            // With no layer style, each feature is drawn only with the styles attached to it in
            // UpdatePathOnMap.
            IconsLayer = new Layer("Icons")
            {
                Style = null
            };
            Map.Layers.Add(IconsLayer);
        }

        private void CenterOnPathIFP()
        {
            // A null or empty path leaves Map.Home unchanged.
            if (PathOnMap != null && PathOnMap.Vertices.Count > 0)
            {
                double nbKmToShow = NbKilometersToShowAroundPath;
                if (PathOnMap.Vertices.Count == 1)
                    nbKmToShow = NbKilometersToShowAroundPoint;
                BoundingBox boxSpatialCoordinates = PathOnMap.BoundingBox;
                // The box's Min corner is pushed out by the negative margin and its Max corner by
                // the positive one, so the route gets a margin on every side.
                Point minPointSpatialCoordinates = RalreRel.Helpers.DistanceHelper.AddNbKmsToPoint(boxSpatialCoordinates.Min, -nbKmToShow);
                Point maxPointSpatialCoordinates = RalreRel.Helpers.DistanceHelper.AddNbKmsToPoint(boxSpatialCoordinates.Max, nbKmToShow);
                boxSpatialCoordinates = new BoundingBox(minPointSpatialCoordinates, maxPointSpatialCoordinates);
                Transformation.Transform("EPSG:4326", "EPSG:3857", boxSpatialCoordinates);
                // Home is assigned as a navigation action on the widened box.
                Map.Home = n => n.NavigateTo(boxSpatialCoordinates);
            }
        }

        private void UpdatePathOnMap()
        {
            // A null or empty path returns early, so the layers and their data stay as they were.
            if (PathOnMap != null && PathOnMap.Vertices.Count > 0)
            {
                CreateLayersIFN();

                // A fresh provider replaces the old one, so the previous route's line is not kept.
                PathOnMapMemoryProvider = new MemoryProvider(PathOnMap)
                {
                    CRS = "EPSG:4326"
                };

                PolygonLayer.DataSource = PathOnMapMemoryProvider;

                Mapsui.Providers.Features features = new Mapsui.Providers.Features();
                Mapsui.Providers.Feature feature = new Mapsui.Providers.Feature();
                // The start icon sits on the first vertex and is shifted by the offset so it lines
                // up with that point.
                feature.Geometry = PathOnMap.Vertices[0];
                feature.Styles.Add(new SymbolStyle
                {
                    BitmapId = GetBitmapIdForEmbeddedResource("Images.MapStart.png"),
                    SymbolScale = 1,
                    SymbolOffset = new Offset(0, 15, false)
                });
                features.Add(feature);

                // These three values carry over between segments, so marker spacing follows
                // distance along the whole route, not within each segment.
                int index = 1;
                double distancePastLastMarker = 0;
                int kilometerCounter = 0;
                while (index < PathOnMap.Vertices.Count)
                {
                    Point segStart = PathOnMap.Vertices[index - 1];
                    Point segEnd = PathOnMap.Vertices[index];
                    double segLengthInKm = RalreRel.Helpers.DistanceHelper.GetDistanceInKmBetweenPoints(segStart, segEnd);
                    double segLength;
                    // Distances are measured in the user's unit, so markers fall every kilometre
                    // or every mile. Any unrecognized setting falls back to kilometres.
                    switch (RalreRel.Helpers.LocalisationHelper.GetMetricSystemToUse())
                    {
                        case RalreRel.Helpers.LocalisationHelper.MetreUnit:
                            segLength = segLengthInKm;
                            break;
                        case RalreRel.Helpers.LocalisationHelper.MileUnit:
                            segLength = RalreRel.Helpers.LocalisationHelper.ConvertKmToMiles(segLengthInKm);
                            break;
                        default:
                            segLength = segLengthInKm;
                            break;
                    }
                    // Distance along this segment, in the chosen unit, to the last marker placed
                    // on it.
                    double distToOriginOfSection = 0;
                    // This carries how far past the last marker the route has
                    // already run, as a fraction of one unit, into the next segment. Example in
                    // km: a 0.4 km segment leaves it at 0.4. A following 1.5 km segment needs 0.6
                    // more, so marker 1 goes at ratio 0.6/1.5 = 0.4 along it, and 0.9 carries on.
                    while (distancePastLastMarker < 1)
                    {
                        double distToKmNow = 1.0 - distancePastLastMarker;
                        // When the segment ends before the next marker, its length is added to the
                        // carry. Example: a carry of 0.4 and a 0.5 segment need 0.6, so no marker
                        // is placed and the carry becomes 0.9.
                        if (distToKmNow > segLength)
                        {
                            distancePastLastMarker = distancePastLastMarker + segLength;
                            break;
                        }
                        else
                        {
                            kilometerCounter++;
                            // The ratio locates the marker between the segment's endpoints.
                            // Example: a 2.5 segment with no carry places markers at ratios 1/2.5
                            // = 0.4 and 2/2.5 = 0.8.
                            double distanceRatio = (distToOriginOfSection + distToKmNow) / segLength;
                            Point currentPointOnPath = RalreRel.Helpers.DistanceHelper.Lerp(segStart, segEnd, distanceRatio);
                            feature = new Mapsui.Providers.Feature();
                            feature.Geometry = currentPointOnPath;
                            feature.Styles.Add(new LabelStyle
                            {
                                Text = kilometerCounter.ToString(),
                                BackColor = new Mapsui.Styles.Brush() {  Color= Mapsui.Styles.Color.White},
                                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center,
                                VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Center
                            });
                            features.Add(feature);

                            distToOriginOfSection = distToOriginOfSection + distToKmNow;
                            double restOfSectionToCover = segLength - distToOriginOfSection;
                            // Continuing that example: after the second marker 0.5 remains, which
                            // becomes the carry. After the first marker 1.5 remained, so the carry
                            // was reset to 0 and the loop placed another marker.
                            if (restOfSectionToCover < 1)
                            {
                                distancePastLastMarker = restOfSectionToCover;
                                break;
                            }
                            else
                                distancePastLastMarker = 0;
                        }
                    }
                    index++;
                }

                // A single-vertex path gets only the start icon.
                if (PathOnMap.Vertices.Count > 1)
                {
                    feature = new Mapsui.Providers.Feature();
                    feature.Geometry = PathOnMap.Vertices[PathOnMap.Vertices.Count - 1];
                    feature.Styles.Add(new SymbolStyle
                    {
                        BitmapId = GetBitmapIdForEmbeddedResource("Images.MapFinish.png"),
                        SymbolScale = 0.7,
                        SymbolOffset = new Offset(15, 25, false)
                    });
                    features.Add(feature);
                }

                // The icon features are plain longitude/latitude points, so they share the route's
                // coordinate system.
                MemoryProvider iconsLayerMemoryProvider = new MemoryProvider(features)
                {
                    CRS = "EPSG:4326"
                };
                IconsLayer.DataSource = iconsLayerMemoryProvider;

                // The home box is reframed for the new route once its data is in place.
                CenterOnPathIFP();
            }
        }



        /// <summary>
        /// The binding is one-way, and every change of value runs the callback that rebuilds the
        /// map contents.
        /// </summary>
        public static readonly BindableProperty PathOnMapProperty =
            BindableProperty.Create("PathOnMap", typeof(Mapsui.Geometries.LineString), typeof(MapsUIView), default(Mapsui.Geometries.LineString), BindingMode.OneWay, propertyChanged: PathOnMapPropertyChanged);

        private static void PathOnMapPropertyChanged(BindableObject parBindable, object parOldPathOnMapPropertyValue, object parNewPathOnMapPropertyValue)
        {
            // The callback runs only when the bindable object is a MapsUIView.
            MapsUIView map = parBindable as MapsUIView;
            if (map != null)
            {
                map.UpdatePathOnMap();
            }
        }
    }
}
