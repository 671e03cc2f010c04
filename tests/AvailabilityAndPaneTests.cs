/*
 * Tests the weather pane's unavailable reason, its first view on fresh settings and its start from
 * saved overlay settings. Each test works on its own new settings folder through HostedPane. The
 * first test changes the process-wide NetworkAvailabilityHandler singleton and puts the old value
 * back in finally, so later tests see the network as it was.
 */
using System.Linq;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.SharedLocalModules;
using Xunit;

namespace Weather.Tests
{
    public class AvailabilityAndPaneTests
    {
        [Fact]
        public void ReasonIsNetworkUnavailableWhenTheNetworkIsDownElseTheRefusedLicence()
        {
            var app = HostedPane.SetUpSuite(HostedPane.NewSettingsFolder());
            var args = new ChangePaneContentsEventArgs();
            // The singleton is shared by every test in the process, so its value is kept here and
            // restored even if an assertion fails.
            bool network = NetworkAvailabilityHandler.Instance.IsNetworkAvailable;
            try
            {
                NetworkAvailabilityHandler.Instance.IsNetworkAvailable = false;
                // With the network down, NetworkUnavailable is expected. Once it is up, the reason
                // falls through to LicensingData, the refused licence in this setup.
                Assert.Equal(AppUnavailableReason.NetworkUnavailable, app.GetAppUnavailableReason(args));
                NetworkAvailabilityHandler.Instance.IsNetworkAvailable = true;
                Assert.Equal(AppUnavailableReason.LicensingData, app.GetAppUnavailableReason(args));
            }
            finally
            {
                NetworkAvailabilityHandler.Instance.IsNetworkAvailable = network;
            }
        }

        // First run: default settings, nothing enabled
        [Fact]
        public void PaneOpensOnTheInitialViewWithItsLayersMenuAndTheNoneEntry()
        {
            using (var hosted = new HostedPane())
            {
                var canvas = hosted.Canvas;
                // The expected defaults on a fresh folder are a centre of 34.04, -95.57, checked
                // to two decimals, and a scale of 60000000.
                Assert.Equal(34.04, canvas.Center.LatDeg, 2);
                Assert.Equal(-95.57, canvas.Center.LonDeg, 2);
                Assert.Equal(60000000, canvas.MapScale);
                Assert.Equal(new[] { "Base", "Barometrical", "Vessel", "CursorPosition" }, canvas.Layers.Select(l => l.Name));
                Assert.Equal("MainPanel", hosted.Pane.ApplicationMenu.CurrentPanel.Name);
                // With nothing enabled, the status bar reads the NONE status followed by "no
                // overlay".
                Assert.Equal("NONE->no overlay", hosted.OverlayStatus);
            }
        }

        // Saved settings enabling overlays
        [Fact]
        public void PaneEnablesTheSavedOverlaysAndListsThemInTheStatusBar()
        {
            string folder = HostedPane.NewSettingsFolder();
            var saved = new LocalWeatherSettings();
            // SetToDefault runs first, so only the two enabled overlays differ from a fresh
            // folder. The file is written before the pane opens, so the pane starts from it.
            saved.SetToDefault();
            saved.BarometricalOverlayEnable = true;
            saved.LightningOverlayEnable = true;
            new WeatherSettingsManager { Folder = folder }.SaveSettings(saved);

            using (var hosted = new HostedPane(folder))
            {
                Assert.True(hosted.Canvas.BarometricalOverlayEnable);
                // Each enabled overlay is listed as short name -> status, in the order
                // barometrical then lightning, joined by ", " and ending in a space.
                Assert.Equal("BARO->Data available, LTNG->Data available ", hosted.OverlayStatus);
            }
        }
    }
}
