/*
 * xUnit tests that drive a hosted weather pane through its chart control, its key handlers and
 * public canvas methods. They check the cursor marker and position text, forecast reports,
 * panning, zooming, the zoom centre, best fit, the vessel button and drawing order. Each test
 * builds its own HostedPane in a using block, so the window and context are torn down even when an
 * assertion fails. RecordingOverlay is registered with the weather handler to record which
 * notifications the canvas sends. Geometry checks convert the earlier centre back to device pixels
 * after the action and measure its shift from the canvas middle, allowing a pixel or two for
 * rounding.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Weather;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.UICanvas;
using Xunit;

namespace Weather.Tests
{
    public class MapInteractionTests
    {
        static GlobePoint Deg(double lat, double lon) { return new GlobePoint(Angle.Deg(lat), Angle.Deg(lon)); }

        /// <summary>
        /// Returns null while the box is hidden, else "MessageID: Message". Tests hide the box so
        /// that a later null shows that no new report was raised.
        /// </summary>
        static string Report(HostedPane hosted)
        {
            ReportBox box = hosted.Find<ReportBox>();
            return box.Visible ? box.MessageID + ": " + box.Message : null;
        }

        [Fact]
        public void ClickShowsTheCursorMovesTheMarkerAndReportsTheForecastNearby()
        {
            using (var hosted = new HostedPane())
            {
                // The storm overlay must be on for the storm filter to answer at 25N 87W.
                hosted.Canvas.StormOverlayEnable = true;
                hosted.Click(hosted.ToDev(25.0, -87.0));

                var marker = (WeatherPositionMarkerSymbol)hosted.Canvas.GetLayer("CursorPosition").FindFirst(new Layer.TypeSearch(typeof(WeatherPositionMarkerSymbol)));
                // Precision 0 compares after rounding to whole degrees, so small pixel-to-globe
                // error is allowed.
                Assert.Equal(25.0, marker.Position.LatDeg, 0);
                Assert.Equal(-87.0, marker.Position.LonDeg, 0);
                // The expected text comes from the marker's own position with
                // NauticalFormatProvider, so the check does not depend on how the click rounded.
                // The StartsWith check below makes sure the format really produced a latitude
                // starting with 2.
                string expected = string.Format(NauticalFormatProvider.Instance, "Cursor: {0:ns.Latitude} {1:ns.Longitude}", marker.Position.LatDeg, marker.Position.LonDeg);
                Assert.Equal(expected, hosted.Pane.pnlCursorPosition.Text);
                Assert.StartsWith("Cursor: 2", expected);
                Assert.Equal("NavPID_Storm.Tropical: Tropical storm ALPHA: winds 55 kn, moving NW at 10 kn", Report(hosted));

                // Hiding the box first means the null check after the second click proves that no
                // report was raised for 47N 120W.
                hosted.Find<ReportBox>().Visible = false;
                hosted.Click(hosted.ToDev(47.0, -120.0));
                Assert.Null(Report(hosted));
                // The marker still follows the click even when no forecast is found.
                Assert.Equal(47.0, marker.Position.LatDeg, 0);
            }
        }

        [Fact]
        public void ArrowKeyAndPanZonePanByPanFactorAndStopFollowingTheVessel()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var overlay = RecordingOverlay.Register();
                // Switched on so the test can check that panning stops following the vessel.
                canvas.ShowBoat = true;
                GlobePoint before = canvas.Center;

                hosted.Pane.PanEvent(Keys.Up);
                Point old = canvas.GetContext().ToDev(before);
                // After panning up, the old centre sits about a quarter of the height below the
                // middle. For example, with a 400-pixel canvas it should be 100 to 102 pixels
                // down.
                Assert.InRange(old.Y - canvas.Height / 2, canvas.Height / 4, canvas.Height / 4 + 2);
                Assert.False(canvas.ShowBoat);
                Assert.Contains("Pan", overlay.Calls);

                before = canvas.Center;
                // A press and release 5 pixels from the left edge at mid-height act as a west pan,
                // so the old centre moves a quarter of the width to the right.
                hosted.Mouse("OnMouseDown", new Point(5, canvas.Height / 2));
                hosted.Mouse("OnMouseUp", new Point(5, canvas.Height / 2));
                old = canvas.GetContext().ToDev(before);
                Assert.InRange(old.X - canvas.Width / 2, canvas.Width / 4, canvas.Width / 4 + 2);
            }
        }

        [Fact]
        public void PanChartPrefersNorthAndWestAppliesTheOffsetAndIgnoresCenter()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var overlay = RecordingOverlay.Register();
                GlobePoint before = canvas.Center;

                // All four edges are passed at once.
                canvas.Pan(CanvasArea.North | CanvasArea.South | CanvasArea.West | CanvasArea.East);
                Point old = canvas.GetContext().ToDev(before);
                // North and West win; the 1.5-pixel offset moves the new centre up and left of
                // the exact quarter, so the old centre lands one or two pixels further.
                Assert.InRange(old.Y - canvas.Height / 2, canvas.Height / 4 + 1, canvas.Height / 4 + 2);
                Assert.InRange(old.X - canvas.Width / 2, canvas.Width / 4 + 1, canvas.Width / 4 + 2);

                // Earlier Pan records are cleared, so the check below sees only what the
                // Center-only call sent.
                overlay.Calls.Clear();
                before = canvas.Center;
                canvas.Pan(CanvasArea.Center);
                Assert.True(canvas.Center.ExactlyEquals(before));
                Assert.DoesNotContain("Pan", overlay.Calls);
            }
        }

        [Fact]
        public void PlusMinusAndAZoomFrameZoomTheChartAndTheOverlays()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var overlay = RecordingOverlay.Register();

                hosted.Pane.ZoomEvent(Keys.Add);
                // The two steps show a factor of two: Add gives 30,000,000 and Subtract returns to
                // 60,000,000, with one Zoom notification each.
                Assert.Equal(30000000, canvas.MapScale, 0);
                hosted.Pane.ZoomEvent(Keys.Subtract);
                Assert.Equal(60000000, canvas.MapScale, 0);
                Assert.Equal(2, overlay.Calls.Count(c => c == "Zoom"));

                canvas.ShowBoat = true;
                // With the vessel shown, zooming in should keep the vessel's pixel within 2 of
                // where it was.
                Point vessel = canvas.GetContext().ToDev(HostedPane.Galveston);
                hosted.Pane.ZoomEvent(Keys.Add);
                Point after = canvas.GetContext().ToDev(HostedPane.Galveston);
                Assert.InRange(after.X - vessel.X, -2, 2);
                Assert.InRange(after.Y - vessel.Y, -2, 2);

                Rectangle frame = new Rectangle(100, 100, canvas.Width / 4, canvas.Height / 4);
                // The frame's centre is converted before the zoom, while the old mapping still
                // holds. The frame is a quarter of the canvas each way, so the scale should drop
                // about fourfold (3.9 to 4.1).
                GlobePoint frameCenter = canvas.GetContext().ToGlobe(new Point(frame.X + frame.Width / 2, frame.Y + frame.Height / 2));
                double scale = canvas.MapScale;
                hosted.Mouse("OnMouseDown", frame.Location);
                hosted.Mouse("OnMouseMove", new Point(frame.Right, frame.Bottom));
                hosted.Mouse("OnMouseUp", new Point(frame.Right, frame.Bottom));
                Assert.InRange(canvas.MapScale, scale / 4.1, scale / 3.9);
                Assert.Equal(frameCenter.LatDeg, canvas.Center.LatDeg, 1);
                Assert.Equal(frameCenter.LonDeg, canvas.Center.LonDeg, 1);
            }
        }

        [Fact]
        public void ZoomStopsAtTheCanvasLimitWithoutZoomingTheOverlays()
        {
            using (var hosted = new HostedPane())
            {
                var overlay = RecordingOverlay.Register();
                // Three zoom-outs: the scale stops at Canvas.MaximumScale, and only two Zoom
                // notifications show that the press at the limit did not reach the overlays.
                for (int i = 0; i < 3; i++) hosted.Pane.ZoomEvent(Keys.Subtract);
                Assert.Equal(Canvas.MaximumScale, hosted.Canvas.MapScale);
                Assert.Equal(2, overlay.Calls.Count(c => c == "Zoom"));
            }
        }

        [Fact]
        public void GetZoomCenterKeepsAVesselOnScreenFixedAndElseUsesTheCanvasCentre()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                Point center = canvas.GetCanvasCenter();
                // The vessel is put 100 pixels left of the middle. For factor 2 the zoom centre is
                // halfway between vessel and middle: with the middle at (400, 300) and the vessel
                // at (300, 300), it is (350, 300).
                SharedModuleManager.VoyageHandler.Position = canvas.GetContext().ToGlobe(new Point(center.X - 100, center.Y));
                Point vessel = canvas.GetContext().ToDev(SharedModuleManager.VoyageHandler.Position);
                Assert.Equal(new Point(vessel.X + (center.X - vessel.X) / 2, vessel.Y + (center.Y - vessel.Y) / 2), canvas.GetZoomCenter(2));

                // A vessel this far from Galveston is off the chart shown, so the canvas middle is
                // used.
                SharedModuleManager.VoyageHandler.Position = Deg(-60, 60);
                Assert.Equal(center, canvas.GetZoomCenter(2));
            }
        }

        [Fact]
        public void GetBestFitWidensFramesBelowTenPixels()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                GlobePoint center;
                double factor;
                // A 0-by-2 frame at (20, 30) is treated as 10 by 10 from the same corner, giving
                // centre (25, 35). On an 800-by-600 canvas the factor would be min(80, 60) = 60.
                canvas.GetBestFit(new Rectangle(20, 30, 0, 2), out center, out factor);
                Assert.Equal(Math.Min(canvas.Width / 10.0, canvas.Height / 10.0), factor);
                Assert.Equal(canvas.GetContext().ToGlobe(new Point(25, 35)), center);

                canvas.GetBestFit(new Rectangle(20, 30, 100, 50), out center, out factor);
                // Large enough frames are not widened: 100 by 50 on 800 by 600 gives min(8, 12) =
                // 8.
                Assert.Equal(Math.Min(canvas.Width / 100.0, canvas.Height / 50.0), factor);
            }
        }

        [Fact]
        public void ForecastFiltersAnswerInChainOrderAndHandOnWhenTheirOverlayIsOff()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var controller = (WeatherController)hosted.Pane.Controller;
                canvas.StormOverlayEnable = true;
                canvas.CityForecastsOverlayEnable = true;

                // The storm answers first at this point. Once storms are off, the city forecast
                // answers. With cities off and winds on, the marine zone answers for a point near
                // Houston.
                controller.DoWeatherForecastOnCursorPosition(Deg(32.8, -97.0));
                Assert.Equal("NavPID_Storm.Cell: Severe thunderstorm: hail 2 cm, gusts 50 kn", Report(hosted));

                canvas.StormOverlayEnable = false;
                controller.DoWeatherForecastOnCursorPosition(Deg(32.8, -97.0));
                Assert.Equal("NavPID_CityForecasts.City: Dallas: thunderstorms, high 31 C", Report(hosted));

                canvas.CityForecastsOverlayEnable = false;
                canvas.WindsForcastOverlayEnable = true;
                controller.DoWeatherForecastOnCursorPosition(Deg(29.76, -95.37));
                Assert.StartsWith("NavPID_WindsForecast.Zone: Marine zone", Report(hosted));
            }
        }

        [Fact]
        public void VesselButtonCentresOnTheVesselAndTheHostToggles()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var overlay = RecordingOverlay.Register();
                var button = hosted.Button("MainPanel", "btnShowVessel");

                // The first click switches vessel display on and recentres on Galveston to three
                // decimals, notifying overlays with Recenter. The second click turns it off, and
                // Pane.ShowBoat toggles the same flag.
                button.PerformClick();
                Assert.True(canvas.ShowBoat);
                Assert.Equal(0, button.CurrentSelectedChildIndex);
                Assert.Equal(29.3, canvas.Center.LatDeg, 3);
                Assert.Equal(-94.8, canvas.Center.LonDeg, 3);
                Assert.Contains("Recenter", overlay.Calls);

                button.PerformClick();
                Assert.False(canvas.ShowBoat);
                hosted.Pane.ShowBoat();
                Assert.True(canvas.ShowBoat);
                hosted.Pane.ShowBoat();
                Assert.False(canvas.ShowBoat);
            }
        }

        [Fact]
        public void SelfDrawComposesOverlaysThenStackedPalettesThenLayers()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                // The barometric overlay is turned on before the recorder registers, so the
                // pressure palette is drawn before the recorder's turn.
                canvas.BarometricalOverlayEnable = true;
                var overlay = RecordingOverlay.Register();
                // The recorder is also added as a shape on the top layer, so its layer Draw shows
                // up as "Layer" after its overlay calls.
                canvas.TopLayer.Add(overlay);

                // Refresh forces a repaint now, so the calls are recorded before the assertions
                // run.
                hosted.GeoControl.Refresh();

                Assert.Equal(new[] { "Draw", "DrawPalette", "Layer" }, overlay.Calls.Take(3));
                // The pressure palette, drawn first from 15 pixels in and 10 above the bottom,
                // moved the palette point up before this overlay's turn.
                Point location = overlay.PaletteLocations[0];
                Assert.Equal(15, location.X);
                Assert.True(location.Y < canvas.ClientRectangle.Height - 10);
            }
        }
    }
}
