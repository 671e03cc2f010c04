/*
 * Tests drive a hosted weather pane through its chart settings, map control, chart handler,
 * themes, UI modes, detach and teardown. Most tests open a HostedPane in a using block. They check
 * results by reading them back from the geo control (get_Property, GetPresentationParam), the
 * shared chart handler and its CM93 manager, or the pane's own controls. Tests that change
 * process-wide state, such as CursorManager features, restore it in finally.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CMGeoCtlLib;
using Torrimex.Obdatra.Applications.Theme;
using Torrimex.Obdatra.Applications.Weather;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.UICanvas;
using Xunit;

namespace Weather.Tests
{
    public class ChartAndHostTests
    {
        [Fact]
        public void ChartSettingsStartFixedReachTheControlAndCopyToAnotherChart()
        {
            using (var hosted = new HostedPane())
            using (var other = new CMapWeatherCanvas("WV2", new CMapCM93Manager()))
            {
                var geo = hosted.GeoControl;
                IChartSettings settings = hosted.Canvas.Settings;
                // Fixed starting values: vessel shown, map symbol thickness 500, vector cursor and
                // filled spot soundings. Generic, important and other text and soundings are on.
                // National text, the grid and the overscale indicator are off, with an overscale
                // factor of 1.0.
                Assert.Equal((int)tagGC_BOOL.GCB_TRUE, geo.get_Property(tagGC_PROPERTY.GC_VESSEL_ONOFF));
                Assert.Equal(500, geo.get_Property(tagGC_PROPERTY.GC_MAPSYM_THICKNESS));
                Assert.Equal((int)tagGC_CURSOR.GCC_VECTOR, geo.get_Property(tagGC_PROPERTY.GC_CURSOR_TYPE));
                Assert.Equal((int)tagGP_SPOT_SOUNDING.GP_SPOT_FILLED, geo.GetPresentationParam(tagGP_PARAMS.GP_SPOTSOUNDING));
                Assert.True(settings.TextGeneric && settings.TextImportant && settings.TextOther && settings.Soundings);
                Assert.False(settings.TextNational || settings.LatLonGrid || settings.OverscaleIndicator);
                Assert.Equal(1.0, settings.OverscaleFactor);

                settings.LatLonGrid = true;
                Assert.Equal(0x05, geo.get_Property(tagGC_PROPERTY.GC_GRID));
                settings.SafetyContourDepth = 12.5;
                // The safety contour depth goes to the control unchanged as a presentation
                // parameter, so 12.5 reads back as 12.5.
                Assert.Equal(12.5, geo.GetPresentationParam(tagGP_PARAMS.GP_SAFETYDEPTH));
                settings.AntiClutter = false;
                Assert.False(settings.AntiClutter);
                settings.ShowIsolatedDangers = false;
                Assert.False(settings.ShowIsolatedDangers);
                settings.TextNational = true;
                settings.LightSectors = LightSector.Important;
                settings.Detail = ChartDetail.DetailStandard;

                // CopyTo must return the settings object it was given. The copy carries values set
                // before it (grid, national text, depth 12.5, Important light sectors, standard
                // detail) and the default TextGeneric as well.
                Assert.Same(other.Settings, settings.CopyTo(other.Settings));
                Assert.True(other.Settings.LatLonGrid && other.Settings.TextNational && other.Settings.TextGeneric);
                Assert.Equal(12.5, other.Settings.SafetyContourDepth);
                Assert.Equal(LightSector.Important, other.Settings.LightSectors);
                Assert.Equal(ChartDetail.DetailStandard, other.Settings.Detail);

                settings.PredictorLine = true;
                // Setting PredictorLine to true is expected to have no effect here: it still reads
                // false.
                Assert.False(settings.PredictorLine);
            }
        }

        [Fact]
        public void InvertedChartOptionsStoreTheOppositeFlag()
        {
            using (var hosted = new HostedPane())
            {
                var geo = hosted.GeoControl;
                var settings = hosted.Canvas.WeatherSetting;
                // Each tuple holds a setter, a getter and the presentation parameter that stores
                // the opposite flag. For example, TextGeneric true is expected as GP_FALSE in
                // GP_SUPPRESSTEXT.
                var inverted = new[]
                {
                    Tuple.Create<Action<bool>, Func<bool>, tagGP_PARAMS>(v => settings.TextGeneric = v, () => settings.TextGeneric, tagGP_PARAMS.GP_SUPPRESSTEXT),
                    Tuple.Create<Action<bool>, Func<bool>, tagGP_PARAMS>(v => settings.ShallowSoundings = v, () => settings.ShallowSoundings, tagGP_PARAMS.GP_NOSHALLOWSOUNDING),
                    Tuple.Create<Action<bool>, Func<bool>, tagGP_PARAMS>(v => settings.SafeContour = v, () => settings.SafeContour, tagGP_PARAMS.GP_USEVIRTUALCONTOURS),
                    Tuple.Create<Action<bool>, Func<bool>, tagGP_PARAMS>(v => settings.SafeSoundings = v, () => settings.SafeSoundings, tagGP_PARAMS.GP_USEVIRTUALSOUNDING),
                    Tuple.Create<Action<bool>, Func<bool>, tagGP_PARAMS>(v => settings.ShowMapBoundaries = v, () => settings.ShowMapBoundaries, tagGP_PARAMS.GP_DONTSHOWMAPEXTEND),
                };
                foreach (var option in inverted)
                {
                    // Both values are tried so that a stale value cannot pass. Because false comes
                    // last, every option is left false after the loop.
                    foreach (bool value in new[] { true, false })
                    {
                        option.Item1(value);
                        Assert.Equal(value ? (int)tagGP_PARAM_BOOLVALUE.GP_FALSE : (int)tagGP_PARAM_BOOLVALUE.GP_TRUE, geo.GetPresentationParam(option.Item3));
                        Assert.Equal(value, option.Item2());
                    }
                }
                // After the loop, the ENC cell lines property is expected to read off.
                Assert.Equal((int)tagGC_BOOL.GCB_FALSE, geo.get_Property(tagGC_PROPERTY.GC_ENC_CELL_LINES));

                settings.LightSectors = LightSector.Important;
                // LightSectorsOn is derived from LightSectors: Important reads as on.
                Assert.True(settings.LightSectorsOn);
                settings.LightSectorsOn = true;
                // Turning LightSectorsOn on gives All rather than the earlier Important, and
                // turning it off gives Off.
                Assert.Equal(LightSector.All, settings.LightSectors);
                settings.LightSectorsOn = false;
                Assert.Equal(LightSector.Off, settings.LightSectors);
            }
        }

        [Fact]
        public void HostChartCallsReachTheControlAndTheCm93Manager()
        {
            using (var hosted = new HostedPane())
            {
                IMapCanvas chart = (IMapCanvas)hosted.Pane.GetCanvas();
                var geo = hosted.GeoControl;
                // The chart handler's implementation is the CM93 manager, so detail set on the
                // chart must show in that manager's display for canvas "WV1".
                var manager = (CMapCM93Manager)SharedModuleManager.ChartHandler.Implementation;

                chart.Detail = ChartDetail.DetailStandard;
                int detail;
                string reserved;
                manager.GetDisplay("WV1", out detail, out reserved);
                Assert.Equal((int)ChartDetail.DetailStandard, detail);
                Assert.Equal(ChartDetail.DetailStandard, chart.Detail);

                chart.SetDepthUnits(DepthUnits.Feet);
                Assert.Equal("ft", chart.DepthUnitLabel);
                chart.SetDepthUnits(DepthUnits.Fathoms);
                Assert.Equal("fm", chart.DepthUnitLabel);
                chart.SetDepthUnits(DepthUnits.Meters);
                Assert.Equal("m", chart.DepthUnitLabel);

                // Resolution is the control's raw resolution divided by 60000000, so a raw value
                // of 120000000 would give 2.0.
                Assert.Equal(geo.get_Property(tagGC_PROPERTY.GC_RESOLUTION) / 60000000.0, chart.Resolution);

                chart.SetCursor(Cursors.Hand);
                // The cursor's handle reaches the control as a 32-bit int.
                Assert.Equal(Cursors.Hand.Handle.ToInt32(), geo.get_Property(tagGC_PROPERTY.GC_CURSOR_HANDLE));

                // SetView takes the scale, the centre and a rotation of zero. The centre is read
                // back from the canvas to four decimals.
                chart.SetView(30000000, new GlobePoint(Angle.Deg(40), Angle.Deg(-70)), Angle.Zero);
                Assert.Equal(30000000, hosted.Canvas.MapScale);
                Assert.Equal(40, hosted.Canvas.Center.LatDeg, 4);
                Assert.Equal(-70, hosted.Canvas.Center.LonDeg, 4);

                Assert.Same(geo.GetOcx(), chart.Implementation);
                var sections = (CMapGeoControlClass)chart.Implementation;
                chart.GMDSSAreas = true;
                chart.SARStations = true;
                chart.Terrain = true;
                // With GMDSS areas, SAR stations and terrain all on, sections 185, 186 and 193 are
                // expected. Turning SAR stations off removes only 186.
                Assert.Equal(new[] { 185, 186, 193 }, sections.GetSupplementarySections("MAX Pro"));
                chart.SARStations = false;
                Assert.Equal(new[] { 185, 193 }, sections.GetSupplementarySections("MAX Pro"));
                Assert.True(chart.GMDSSAreas && !chart.SARStations);

                var replacement = new AxCMGeoCtlLib.AxCMapGeoControl();
                // Setting a new implementation adds the new control to the canvas's controls.
                chart.Implementation = replacement;
                Assert.Contains(replacement, hosted.Canvas.Controls.Cast<Control>());
                chart.SARStations = true;
                // Only 186 is expected on the replacement, so the sections turned on for the
                // previous control do not appear on it. Chart settings changed after the swap
                // reach the replacement.
                Assert.Equal(new[] { 186 }, ((CMapGeoControlClass)chart.Implementation).GetSupplementarySections("MAX Pro"));
                chart.Settings.LatLonGrid = true;
                Assert.Equal(0x05, replacement.get_Property(tagGC_PROPERTY.GC_GRID));
            }
        }

        [Fact]
        public void ThemeSetsTheChartPaletteCanvasPensAndStatusBar()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var dim = ApplicationTheme.Get("Dim");
                // The Dim theme gives the Twilight chart palette. Pen 1 takes palette entry 1001
                // at width 3, and the status bar takes the theme's colours.
                hosted.Pane.ApplyTheme(dim);

                Assert.Equal(ChartPalette.Twilight, SharedModuleManager.ChartHandler.ChartPalette);
                Assert.Equal(Palette.GetColor(1001).ToArgb(), canvas.PenSet[1].Color.ToArgb());
                Assert.Equal(3f, canvas.PenSet[1].Width);
                var bar = hosted.Find<InfoStatusBar>();
                Assert.Equal(dim.GetColor("StatusBarForeColor"), bar.ForeColor);
                Assert.Equal(dim.GetColor("StatusBarBackColor"), bar.BackColor);
                // The overlay name panel is 425 wide when the primary screen is wider than 800
                // pixels, else 340. A 1024-pixel screen gives 425, and exactly 800 gives 340.
                Assert.Equal(Screen.PrimaryScreen.Bounds.Width > 800 ? 425 : 340, hosted.Pane.pnlOverlayName.Width);
            }
        }

        [Fact]
        public void EachThemeNameChoosesItsPaletteAndAnUnknownOneBright()
        {
            using (var hosted = new HostedPane())
            {
                // Normal and Bright choose their own palettes, while "Sunset" is expected to fall
                // back to Bright.
                foreach (var pair in new[] { Tuple.Create("Normal", ChartPalette.Normal), Tuple.Create("Bright", ChartPalette.Bright), Tuple.Create("Sunset", ChartPalette.Bright) })
                {
                    hosted.Pane.ApplyTheme(ApplicationTheme.Get(pair.Item1));
                    Assert.Equal(pair.Item2, SharedModuleManager.ChartHandler.ChartPalette);
                }
            }
        }

        [Fact]
        public void OperationModeFocusesTheMenuOtherModesTheChartWithCursorEdging()
        {
            using (var hosted = new HostedPane())
            {
                var pane = hosted.Pane;
                var canvas = hosted.Canvas;
                // Operation mode focuses the vessel button of the main panel. Chart mode focuses
                // the canvas's ControlShape.
                pane.AppUIModeChanged(UIMode.Operation);
                Assert.Same(hosted.Button("MainPanel", "btnShowVessel"), pane.FocusManager.Current);
                pane.AppUIModeChanged(UIMode.Chart);
                Assert.Same(canvas.ControlShape, pane.FocusManager.Current);

                CursorManager.Instance.Features = CursorFeature.CursorEdging;
                try
                {
                    // With cursor edging on, chart mode puts the ControlShape into the top layer
                    // and operation mode takes it out again.
                    var search = new Layer.TypeSearch(typeof(CanvasControl));
                    pane.AppUIModeChanged(UIMode.Chart);
                    Assert.Same(canvas.ControlShape, canvas.TopLayer.FindFirst(search));
                    pane.AppUIModeChanged(UIMode.Operation);
                    Assert.Null(canvas.TopLayer.FindFirst(search));
                }
                finally
                {
                    // Cursor features, the cursor clip and cursor visibility are process-wide, so
                    // they are reset even if an assertion fails.
                    CursorManager.Instance.Features = CursorFeature.None;
                    Cursor.Clip = System.Drawing.Rectangle.Empty;
                    CursorManager.Instance.CursorShowing(true);
                }
            }
        }

        [Fact]
        public void ClosingThePaneDisposesAndDetachesEverythingAndANewPaneCanBeTaken()
        {
            // No using block here: the pane, canvas, control and dialog must be checked after
            // Dispose.
            var hosted = new HostedPane();
            var pane = hosted.Pane;
            var canvas = hosted.Canvas;
            var geo = hosted.GeoControl;
            var controller = pane.Controller;
            var dialog = hosted.Find<NavScrollingGridDialog>();
            // Clicking the overlays button shows the dialog, so the test can check that teardown
            // hides it.
            hosted.Button("MainPanel", "btnOverlays").PerformClick();
            Assert.True(dialog.Visible);

            hosted.Dispose();

            // After Dispose, the dialog is hidden and the controller and pane are unsubscribed.
            // The weather handler has no observers left, the canvas's update interval is 0, and
            // the canvas and control are disposed, with the canvas no longer valid.
            Assert.False(dialog.Visible);
            Assert.False(EventMediatorFacade.IsSubscribed(controller));
            Assert.False(EventMediatorFacade.IsSubscribed(pane));
            Assert.Empty(SharedModuleManager.WeatherHandler.Observers);
            Assert.Equal(0, canvas.UpdateInterval);
            Assert.True(canvas.IsDisposed && geo.IsDisposed);
            Assert.False(canvas.IsValid);
            pane.Dispose();

            // A second pane on the same settings folder must build after teardown and still report
            // no overlay.
            using (var again = new HostedPane(hosted.SettingsFolder))
            {
                Assert.Equal("NONE->no overlay", again.OverlayStatus);
            }
        }

        [Fact]
        public void DetachedCanvasNoLongerTakesMouseEvents()
        {
            using (var hosted = new HostedPane())
            {
                SharedModuleManager.ChartHandler.Detach(hosted.Canvas);
                hosted.Click(hosted.ToDev(30, -90));
                // After Detach, a click at 30, -90 leaves the cursor position panel holding a
                // single space, its text when no position has been shown.
                Assert.Equal(" ", hosted.Pane.pnlCursorPosition.Text);
            }
        }
    }
}
