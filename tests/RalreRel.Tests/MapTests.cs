/*
 * Tests the map page for a competition's town (job 15) and for a trial's route (job 16). The route
 * tests attach GPX text to a trial before opening the competition. The town test needs no file.
 * Each test opens the map from the competition page and inspects the MapsUIView: its line, its
 * "Icons" layer and the intent the car icon sends. It then closes the map with Android's back
 * button. The last test also covers files that load no line, which show a toast instead.
 */
using System.Net;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using Newtonsoft.Json.Linq;
using RalreRel.Helpers;
using RalreRel.ViewModels;
using RalreRel.Views;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// Maps: where a competition takes place, a trial's route and the way there (jobs 15, 16).
    /// </summary>
    public class MapTests : DetailTest
    {
        public MapTests(AppFixture parFixture) : base(parFixture) { }

        // Northwards from Ajaccio, 0.01° of latitude (1.11 km) a step: 3.34 km, 2.07 miles
        const string Gpx11 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <metadata><name>North</name></metadata>
  <trk><name>North</name><trkseg>
    <trkpt lat=""41.919"" lon=""8.738""><ele>10</ele></trkpt>
    <trkpt lat=""41.929"" lon=""8.738""><ele>20</ele></trkpt>
    <trkpt lat=""41.939"" lon=""8.738""><ele>30</ele></trkpt>
    <trkpt lat=""41.949"" lon=""8.738""><ele>40</ele></trkpt>
  </trkseg></trk>
</gpx>";

        /// <summary>
        /// GPX 1.0 carries extra per-point time, course and speed elements and a bounds element.
        /// Only lon/lat end up on the line, as the third test checks.
        /// </summary>
        const string Gpx10 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<gpx version=""1.0"" creator=""GPS device"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <time>2026-05-01T08:00:00Z</time>
  <bounds minlat=""41.919"" minlon=""8.738"" maxlat=""41.92"" maxlon=""8.739""/>
  <trk><name>Loop</name><trkseg>
    <trkpt lat=""41.919"" lon=""8.738""><ele>10</ele><time>2026-05-01T08:00:00Z</time><course>45</course><speed>3.2</speed></trkpt>
    <trkpt lat=""41.92"" lon=""8.739""><ele>12</ele><time>2026-05-01T08:01:00Z</time><course>45</course><speed>3.1</speed></trkpt>
  </trkseg></trk>
</gpx>";

        /// <summary>
        /// The map is pushed modally, so it is the last page on the modal stack. The cast fails the
        /// test if anything else is on top.
        /// </summary>
        static DetailedMapPage ShownMap() => Assert.IsType<DetailedMapPage>(App.MainPage.Navigation.ModalStack.Last());

        /// <summary>
        /// Single fails the test unless the page holds exactly one map view.
        /// </summary>
        static MapsUIView MapView(Page parMap) => Descendants(parMap).OfType<MapsUIView>().Single();

        /// <summary>What the icons layer of the map holds: the icon or label of each feature, with its place.</summary>
        static List<(IStyle Style, Mapsui.Geometries.Point Where)> Icons(Page parMap) =>
            ((MemoryProvider)((Layer)MapView(parMap).Map.Layers.Single(l => l.Name == "Icons")).DataSource).Features
                .Select(f => (f.Styles.Single(), (Mapsui.Geometries.Point)f.Geometry)).ToList();

        /// <summary>
        /// The car is found by its image file, and there must be exactly one such image on the
        /// page.
        /// </summary>
        static void TapCar(Page parMap) => TapView(Descendants(parMap).OfType<Image>().Single(i => ((FileImageSource)i.Source).File == "Car.png"));

        /// <summary>
        /// Null when the last started activity is not an ACTION_VIEW. Last throws if no activity
        /// has been started at all.
        /// </summary>
        static string LastGeoIntent => Recorder.StartedActivities.Last() is var intent && intent.Action == Android.Content.Intent.ActionView ? intent.Data.ToString() : null;

        /// <summary>
        /// File i goes into trial i's attached_files under RouteMap, so the competition needs at
        /// least as many trials as files.
        /// </summary>
        void AttachRoutes((string Email, string Password, string Nickname) parUser, string parCompetId, params string[] parFiles) =>
            Change(parUser, parCompetId, c =>
            {
                for (int i = 0; i < parFiles.Length; i++)
                    c["trials"][i]["attached_files"] = new JObject { ["RouteMap"] = parFiles[i] };
            });

        [Fact]
        public void Job15_the_map_button_shows_the_town_and_the_car_heads_there()
        {
            var user = CreateUser();
            var page = OpenFromList(CreateHere(user));
            // No route is attached here, so the map falls back to the town's position.
            Raise(page, "ButtonViewPosTownOnMap_Clicked");
            var map = ShownMap();
            // A town position is not a precise place, so the page sets its inaccuracy warning.
            Assert.True(((IMapRouteViewModel)map.BindingContext).ShowWarningPosNotAccurate);
            // The map stores points as X = longitude, Y = latitude.
            var town = Assert.Single(MapView(map).PathOnMap.Vertices);
            Assert.Equal((Longitude, Latitude), (Math.Round(town.X, 5), Math.Round(town.Y, 5)));
            Assert.Equal(town, Assert.Single(Icons(map)).Where);

            TapCar(map);
            // Takes the part between "geo:" and '?' and splits it on the comma. For example,
            // "geo:41.919,8.738?q=..." gives [41.919, 8.738], latitude first, which is the reverse
            // of the map's X/Y order.
            double[] target = LastGeoIntent.Substring("geo:".Length).Split('?')[0].Split(',').Select(double.Parse).ToArray();
            Assert.Equal(new[] { Latitude, Longitude }, target.Select(d => Math.Round(d, 5)));

            // Android's back closes the map
            AndroidHostRunner.BackPress();
            // Back empties the modal stack, and the competition page left below is the same
            // instance as before.
            Assert.Empty(App.MainPage.Navigation.ModalStack);
            Assert.Same(page, Top((int)EPageStackType.CompetitionList));
            Leave();
        }

        [Fact]
        public void Job16_a_trial_route_shows_with_start_finish_and_distance_markers_and_the_car_heads_for_its_start()
        {
            var user = CreateUser();
            string competId = CreateHere(user);
            // The route is attached before the page is opened, so the competition loads with it.
            AttachRoutes(user, competId, Gpx11);
            var page = OpenFromList(competId);
            Assert.True(SelectTrial(page, 0).CanShowMapButton);
            TapTrialButton(page, 0, "ButtonViewMap_Clicked");
            var map = ShownMap();
            Assert.True(((IMapRouteViewModel)map.BindingContext).CanShowMap);
            var route = MapView(map).PathOnMap.Vertices;
            // The line keeps the track points in file order.
            Assert.Equal(new[] { 41.919, 41.929, 41.939, 41.949 }, route.Select(p => p.Y));

            // Start and finish icons at the ends, a marker a kilometre
            var icons = Icons(map);
            Assert.Equal((route[0], route[3]), (icons.First().Where, icons.Last().Where));
            // The start and finish icons are SymbolStyles whose bitmaps are registered and
            // non-empty.
            Assert.All(new[] { icons.First(), icons.Last() }, i => Assert.NotEmpty(Mapsui.Styles.BitmapRegistry.Instance.Get(((SymbolStyle)i.Style).BitmapId)));
            var markers = icons.Where(i => i.Style is LabelStyle).ToList();
            // The 3.34 km track passes three whole kilometres, so there are three labelled
            // markers.
            Assert.Equal(new[] { "1", "2", "3" }, markers.Select(m => ((LabelStyle)m.Style).Text));
            // The track runs straight north, so each marker's straight distance from the start
            // equals its distance along the track: 1, 2 and 3 km, to 6 decimals.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, markers.Select(m => Math.Round(DistanceHelper.GetDistanceInKmBetweenPoints(route[0], m.Where), 6)));

            TapCar(map);
            // The car heads for the route's first point, not the town.
            Assert.Equal("geo:41.919,8.738?q=41.919,8.738", LastGeoIntent);
            AndroidHostRunner.BackPress();

            // In miles when the preferences say so
            new PreferencesViewModel().UnitDistanceIsMiles = true;
            // A fresh PreferencesViewModel sees the change, so the setting outlives the instance.
            // The finally block puts kilometres back even if an assertion fails, because later
            // tests expect kilometres.
            try
            {
                TapTrialButton(page, 0, "ButtonViewMap_Clicked");
                markers = Icons(ShownMap()).Where(i => i.Style is LabelStyle).ToList();
                // 2.07 miles passes two whole miles, so there are two markers.
                Assert.Equal(new[] { "1", "2" }, markers.Select(m => ((LabelStyle)m.Style).Text));
                Assert.Equal(1.0, LocalisationHelper.ConvertKmToMiles(DistanceHelper.GetDistanceInKmBetweenPoints(route[0], markers[0].Where)), 6);
            }
            finally
            {
                new PreferencesViewModel().UnitDistanceIsMiles = false;
            }
            Leave();
        }

        [Fact]
        public void A_gpx_1_0_route_loads_too_and_a_file_that_is_not_gpx_is_refused()
        {
            var user = CreateUser();
            string competId = CreateHere(user, ("Running", "10"), ("Running", "21"), ("Running", "42"));
            // Trial 1 gets an HTML page. Trial 2 gets the same points as Gpx11, rewritten as a
            // <rte> of <rtept> with the segment tags removed.
            AttachRoutes(user, competId, Gpx10, "<html><body>Route coming soon</body></html>", Gpx11.Replace("trk>", "rte>").Replace("<trkseg>", "").Replace("</trkseg>", "").Replace("trkpt", "rtept"));
            var page = OpenFromList(competId);

            SelectTrial(page, 0);
            TapTrialButton(page, 0, "ButtonViewMap_Clicked");
            Assert.Equal(new[] { (8.738, 41.919), (8.739, 41.92) }, MapView(ShownMap()).PathOnMap.Vertices.Select(p => (p.X, p.Y)));
            AndroidHostRunner.BackPress();

            SelectTrial(page, 1);
            TapTrialButton(page, 1, "ButtonViewMap_Clicked");
            Assert.False(((IMapRouteViewModel)ShownMap().BindingContext).CanShowMap);
            // A refused file leaves CanShowMap false and toasts the translated 415 Unsupported
            // Media Type.
            Assert.Equal(HttpStatusCode.UnsupportedMediaType.TranslateHttpResultCode(), Recorder.Toasts.Last());
            AndroidHostRunner.BackPress();

            // A GPX file holding a route but no track has no line to show either
            SelectTrial(page, 2);
            TapTrialButton(page, 2, "ButtonViewMap_Clicked");
            Assert.False(((IMapRouteViewModel)ShownMap().BindingContext).CanShowMap);
            Assert.Equal(HttpStatusCode.UnsupportedMediaType.TranslateHttpResultCode(), Recorder.Toasts.Last());
            Leave();
        }
    }
}
