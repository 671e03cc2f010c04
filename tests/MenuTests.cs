/*
 * xUnit tests for the weather pane's menus: the overlays dialog and its enable button, limits on
 * enabling, the Front row, per-overlay settings panels, the opacity slider, palette and map-area
 * toggles, quick combos, and settings that persist across panes. Helpers click MultiButtons by
 * panel and name and find the dialog in the pane's control tree. Saved settings are checked by
 * loading them afresh from the HostedPane's folder with a new WeatherSettingsManager. Where the
 * result of a change arrives later through the message loop, HostedPane.Pump waits for it.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications.Weather;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.SharedLocalModules.WeatherCommon;
using Xunit;

namespace Weather.Tests
{
    public class MenuTests
    {
        static NavScrollingGridDialog OpenOverlays(HostedPane hosted)
        {
            hosted.Button("MainPanel", "btnOverlays").PerformClick();
            // Returns null if clicking did not put a scrolling-grid dialog into the pane's
            // controls.
            return hosted.Find<NavScrollingGridDialog>();
        }

        static ListView Grid(NavScrollingGridDialog dialog) { return dialog.Controls.OfType<ListView>().Single(); }

        static void SelectRow(NavScrollingGridDialog dialog, string overlay)
        {
            // Rows are matched by their Tag, which holds the overlay name. Single throws if no
            // row, or more than one, has that tag.
            Grid(dialog).Items.Cast<ListViewItem>().Single(i => (string)i.Tag == overlay).Selected = true;
        }

        /// <summary>Opens the dialog, selects the overlay's row and clicks btnOverlayEnabled.</summary>
        static void ToggleOverlay(HostedPane hosted, string overlay)
        {
            var dialog = OpenOverlays(hosted);
            SelectRow(dialog, overlay);
            dialog.DialogMenu.GetButton("MainPanel", "btnOverlayEnabled").PerformClick();
            // Pumps about 100 ms so work posted by the click has run before the caller asserts.
            HostedPane.Pump();
        }

        static LocalWeatherSettings Saved(HostedPane hosted)
        {
            var settings = new LocalWeatherSettings();
            // LoadSettings must return true, so a missing or unreadable settings file fails the
            // test instead of yielding defaults.
            Assert.True(new WeatherSettingsManager { Folder = hosted.SettingsFolder }.LoadSettings(ref settings));
            return settings;
        }

        static MultiButton ChooseQuickCombo(HostedPane hosted, int index)
        {
            var button = hosted.Button("MainPanel", "btnWeatherQuickCombos");
            button.PerformClick();
            // The index is the item's position in the button's context menu, read after the click
            // has opened it.
            button.ContextMenuStrip.Items[index].PerformClick();
            return button;
        }

        [Fact]
        public void OverlaysDialogEnablesTheSelectedOverlaySavesItAndClearsTheQuickCombos()
        {
            using (var hosted = new HostedPane())
            {
                // A combo is chosen first so the test can show that enabling from the dialog
                // clears it.
                ChooseQuickCombo(hosted, 3);
                var dialog = OpenOverlays(hosted);
                var rows = Grid(dialog).Items.Cast<ListViewItem>().ToList();
                // Eleven rows in this order, each tagged with its overlay name. Row 0 shows the
                // product name and "No", the Storm row at index 7 reads "Yes" after combo 3, and
                // nothing is selected yet.
                Assert.Equal(new[] { "Barometrical", "Front", "CanadianRadar", "EchoTops", "Lightning", "NORAD", "WaterTemp", "Storm", "WaveHeights", "WindsForecasts", "CityForecasts" }, rows.Select(r => (string)r.Tag));
                Assert.Equal(new[] { "Barometric pressure (BARO)", "No" }, rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("Yes", rows[7].SubItems[1].Text);
                Assert.Empty(dialog.GridSelectedRowCodes());
                var enable = dialog.DialogMenu.GetButton("MainPanel", "btnOverlayEnabled");
                // The button shows child -1 with no row selected and child 1 once a disabled row
                // is selected.
                Assert.Equal(-1, enable.CurrentSelectedChildIndex);

                SelectRow(dialog, "Barometrical");
                Assert.Equal(1, enable.CurrentSelectedChildIndex);
                enable.PerformClick();
                // The test waits for both the flag and the status text, then pumps once more so
                // any trailing work ends before the checks.
                HostedPane.Pump(() => hosted.Canvas.BarometricalOverlayEnable && hosted.OverlayStatus.StartsWith("BARO"));
                HostedPane.Pump();

                Assert.False(dialog.Visible);
                // Each enabled overlay appears as its abbreviation followed by "->Data available",
                // separated by commas and ending with a space.
                Assert.Equal("BARO->Data available, STRM->Data available, CITY->Data available ", hosted.OverlayStatus);
                Assert.True(Saved(hosted).BarometricalOverlayEnable);
                Assert.DoesNotContain(hosted.Canvas.WeatherQuickCombos, c => c.Enabled);
                Assert.Equal("", hosted.Button("MainPanel", "btnWeatherQuickCombos").AdditionalButtonText);

                OpenOverlays(hosted);
                // The earlier dialog reference is used again, so this checks that Return hides the
                // dialog the pane shows.
                dialog.DialogMenu.GetButton("MainPanel", "btnReturn").PerformClick();
                Assert.False(dialog.Visible);

                // A second change made while the first is running waits for it; both run on the UI thread.
                var overlay = RecordingOverlay.Register();
                hosted.Pane.WeatherOverlayEnabled(WeatherOverlayEnum.Lightning, true);
                hosted.Pane.WeatherOverlayEnabled(WeatherOverlayEnum.Observation, true);
                // The recorder is named Observation, so its Enable is set by the second call. Its
                // thread id must match the test thread.
                HostedPane.Pump(() => overlay.Enable);
                Assert.True(hosted.Canvas.LightningOverlayEnable);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, overlay.EnableThread);
            }
        }

        [Fact]
        public void EnablingIsRefusedWhenTooManyOverlaysAreOn()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                // Four overlays are already on, so enabling WaveHeights is refused: the canvas
                // flag stays off and nothing is saved as on. Toggling the Storm row, which is on,
                // then turns it off.
                canvas.BarometricalOverlayEnable = canvas.LightningOverlayEnable = canvas.StormOverlayEnable = canvas.EchoTopsOverlayEnable = true;
                ToggleOverlay(hosted, "WaveHeights");
                Assert.False(canvas.WaveHeightsOverlayEnable);
                Assert.False(Saved(hosted).WaveHeightsOverlayEnable);

                ToggleOverlay(hosted, "Storm");
                HostedPane.Pump(() => !canvas.StormOverlayEnable);
            }
        }

        [Fact]
        public void EnablingTheFrontRowTurnsEveryOverlayOff()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                canvas.BarometricalOverlayEnable = canvas.StormOverlayEnable = true;
                // Toggling the Front row switches off both overlays that were on, and the status
                // falls back to "NONE->no overlay".
                ToggleOverlay(hosted, "Front");
                HostedPane.Pump(() => !canvas.BarometricalOverlayEnable && !canvas.StormOverlayEnable);
                HostedPane.Pump(() => hosted.OverlayStatus == "NONE->no overlay");
            }
        }

        [Fact]
        public void OverlaySettingsOpensThePanelOfTheSelectedRowAndReturns()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                var menu = hosted.Pane.ApplicationMenu;
                var settings = hosted.Button("MainPanel", "btnGoOverlaySettingsPanel");

                var dialog = OpenOverlays(hosted);
                SelectRow(dialog, "Barometrical");
                // With the Barometrical row selected, the settings button opens that overlay's
                // panel. Clicking front and pressure centre turns each off here and leaves isobars
                // on, and the front setting is saved.
                settings.PerformClick();
                Assert.Equal("BarometricalOverlaySettingsPanel", menu.CurrentPanel.Name);
                Assert.Equal(0, menu.GetButton("BarometricalOverlaySettingsPanel", "btnShowIsoBar").CurrentSelectedChildIndex);
                menu.GetButton("BarometricalOverlaySettingsPanel", "btnShowFront").PerformClick();
                menu.GetButton("BarometricalOverlaySettingsPanel", "btnShowPressureCentre").PerformClick();
                Assert.False(canvas.ShowFront);
                Assert.False(canvas.ShowPressureCentre);
                Assert.True(canvas.ShowIsoBar);
                Assert.False(Saved(hosted).ShowFront);
                menu.GetButton("BarometricalOverlaySettingsPanel", "btnReturn").PerformClick();
                Assert.Equal("MainPanel", menu.CurrentPanel.Name);

                SelectRow(dialog, "Storm");
                settings.PerformClick();
                Assert.Equal("StormAttributesOverlaySettingsPanel", menu.CurrentPanel.Name);
                menu.GetButton("StormAttributesOverlaySettingsPanel", "btnShowDetails").PerformClick();
                Assert.True(canvas.ShowStormDetails);
                Assert.True(Saved(hosted).ShowStormDetails);
                menu.GetButton("StormAttributesOverlaySettingsPanel", "btnReturn").PerformClick();

                SelectRow(dialog, "Lightning");
                // Lightning has no settings panel here, so the menu stays on MainPanel.
                settings.PerformClick();
                Assert.Equal("MainPanel", menu.CurrentPanel.Name);
            }
        }

        [Fact]
        public void OpacitySliderPreviewsKeepsOnOkRestoresOnCancelAndKeepsOnClose()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                canvas.StormOverlayEnable = true;
                var storm = SharedModuleManager.WeatherHandler.Observers.OfType<IWeatherOverlayProcessor>().Single(o => o.OverlayInfo.OverlayName == "Storm");
                var button = hosted.Button("MainPanel", "btnOpacity");
                Assert.Equal("75%", button.AdditionalButtonText);

                button.PerformClick();
                button.OpenSlider.Track.Value = 40;
                // The slider percentage maps to opacity as percent × 255 / 100, rounded: 40 gives
                // 102, 10 gives 25.5, so 26, and 60 gives 153. The overlay's Transparency is
                // opacity / 256.
                Assert.Equal(102, canvas.Opacity);
                Assert.Equal(102f / 256f, storm.Transparency);
                // OK keeps the preview, shows 40% and saves 102. Waiting until OpenSlider is null
                // shows the slider has closed.
                button.OpenSlider.OkButton.PerformClick();
                HostedPane.Pump(() => button.OpenSlider == null);
                Assert.Equal("40%", button.AdditionalButtonText);
                Assert.Equal(102, Saved(hosted).Opacity);

                button.PerformClick();
                button.OpenSlider.Track.Value = 10;
                Assert.Equal(26, canvas.Opacity);
                // Cancel puts back the 102 that was in force when the slider opened.
                button.OpenSlider.CancelSliderButton.PerformClick();
                HostedPane.Pump(() => button.OpenSlider == null);
                Assert.Equal(102, canvas.Opacity);

                button.PerformClick();
                button.OpenSlider.Track.Value = 60;
                // Closing the slider without OK or Cancel keeps the value previewed last.
                button.OpenSlider.Close();
                HostedPane.Pump(() => button.OpenSlider == null);
                Assert.Equal(153, canvas.Opacity);
                Assert.Equal("60%", button.AdditionalButtonText);

                ((WeatherController)hosted.Pane.Controller).UpdateMainPanelButtons();
                Assert.Equal("60%", button.AdditionalButtonText);
            }
        }

        [Fact]
        public void PaletteAndMapAreaButtonsSwitchAndSave()
        {
            using (var hosted = new HostedPane())
            {
                // One click each switches both displays off, and both are saved that way.
                hosted.Button("MainPanel", "btnShowPalette").PerformClick();
                hosted.Button("MainPanel", "btnShowMapArea").PerformClick();
                Assert.False(hosted.Canvas.IsOverlayPaletteVisible);
                Assert.False(hosted.Canvas.IsMapAreaVisible);
                var saved = Saved(hosted);
                Assert.False(saved.IsOverlayPaletteVisible);
                Assert.False(saved.IsMapAreaVisible);
            }
        }

        [Fact]
        public void QuickCombosEnableExactlyTheirOverlaysAndNoneTurnsAllOff()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                canvas.StormOverlayEnable = true;
                // Storm is on beforehand. Combo 1 enables exactly CRAD, ECHO and NRAD, turns Storm
                // off, and marks combo 1 as enabled in the saved settings.
                var button = ChooseQuickCombo(hosted, 1);
                Assert.Equal("CRAD, ECHO, NRAD", button.AdditionalButtonText);
                Assert.True(canvas.CanadianRadarOverlayEnable && canvas.EchoTopsOverlayEnable && canvas.NoradOverlayEnable);
                Assert.False(canvas.StormOverlayEnable);
                Assert.Equal("CRAD->Data available, ECHO->Data available, NRAD->Data available ", hosted.OverlayStatus);
                Assert.True(Saved(hosted).WeatherQuickCombos[1].Enabled);

                // In the shown menu, index 4 clears the combo text and turns every overlay off.
                ChooseQuickCombo(hosted, 4);
                Assert.Equal("", button.AdditionalButtonText);
                Assert.Equal("NONE->no overlay", hosted.OverlayStatus);
                Assert.False(canvas.CanadianRadarOverlayEnable);

                ChooseQuickCombo(hosted, 1);
                // AddChoice appends an "Off" entry, reached as index 5. Choosing it also disables
                // every combo and the combo's overlays.
                button.AddChoice("WeatherQuickComboOff", "Off");
                ChooseQuickCombo(hosted, 5);
                Assert.Equal("", button.AdditionalButtonText);
                Assert.DoesNotContain(canvas.WeatherQuickCombos, c => c.Enabled);
                Assert.False(canvas.CanadianRadarOverlayEnable);
            }
        }

        [Fact]
        public void QuickComboTextShowsAbbreviationsAndSkipsEmptyEntries()
        {
            using (var hosted = new HostedPane())
            {
                var combos = hosted.Canvas.WeatherQuickCombos;
                // Empty entries between commas are skipped. InitQuickCombosBtn rebuilds the button
                // from the combos, so the text lists only LTNG and STRM and child 0 is selected.
                combos[0].Value = ",Lightning,,Storm,";
                combos[0].Enabled = true;
                ((WeatherController)hosted.Pane.Controller).InitQuickCombosBtn();
                var button = hosted.Button("MainPanel", "btnWeatherQuickCombos");
                Assert.Equal("LTNG, STRM", button.AdditionalButtonText);
                Assert.Equal(0, button.CurrentSelectedChildIndex);

                ChooseQuickCombo(hosted, 0);
                Assert.True(hosted.Canvas.LightningOverlayEnable && hosted.Canvas.StormOverlayEnable);
            }
        }

        [Fact]
        public void SettingsComeBackWhenThePaneIsTakenAgain()
        {
            // Both panes share one folder: the first changes settings and is disposed, and the
            // second must read them back. Opacity 128 shows as 50% because 128 × 100 / 255 is
            // about 50.2.
            string folder = HostedPane.NewSettingsFolder();
            using (var hosted = new HostedPane(folder))
            {
                ChooseQuickCombo(hosted, 0);
                hosted.Canvas.Opacity = 128;
                hosted.Button("MainPanel", "btnShowMapArea").PerformClick();
                hosted.Canvas.ShowIsoBar = false;
                hosted.Canvas.ShowStormDetails = true;
            }
            using (var hosted = new HostedPane(folder))
            {
                var canvas = hosted.Canvas;
                Assert.True(canvas.BarometricalOverlayEnable && canvas.LightningOverlayEnable);
                Assert.Equal("BARO->Data available, LTNG->Data available ", hosted.OverlayStatus);
                Assert.Equal(128, canvas.Opacity);
                Assert.False(canvas.IsMapAreaVisible);
                Assert.True(canvas.IsOverlayPaletteVisible);
                Assert.False(canvas.ShowIsoBar);
                Assert.True(canvas.ShowStormDetails);
                var combos = hosted.Button("MainPanel", "btnWeatherQuickCombos");
                Assert.Equal(0, combos.CurrentSelectedChildIndex);
                Assert.Equal("BARO, LTNG", combos.AdditionalButtonText);
                Assert.Equal("50%", hosted.Button("MainPanel", "btnOpacity").AdditionalButtonText);
            }
        }
    }
}
