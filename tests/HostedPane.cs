/*
 * Builds a weather pane the way the host does and shows it in a real host window for UI tests.
 * SetUpSuite fills the static SharedModuleManager handlers: a chart handler, a voyage handler with
 * the vessel at Galveston, and a weather handler fed from WeatherFeed.txt with settings in the
 * given folder. It then creates and initialises the application. The constructor installs a
 * WindowsFormsSynchronizationContext first, takes the pane through GetPane, shows it in a HostForm
 * and pumps messages. Dispose restores the earlier context. Test parallelisation is off for the
 * assembly because every pane shares those static handlers.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxCMGeoCtlLib;
using CMGeoCtlLib;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Weather;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Weather.Tests
{
    /// <summary>
    /// The stand-in suite as the host sets it up, and a weather pane taken through GetPane (behind
    /// the licence check, as the host does once it has passed) and shown in the host window.
    /// </summary>
    sealed class HostedPane : IDisposable
    {
        /// <summary>
        /// The vessel position given to every suite; tests that centre on or zoom around the vessel
        /// compare against it.
        /// </summary>
        public static readonly GlobePoint Galveston = new GlobePoint(Angle.Deg(29.3), Angle.Deg(-94.8));

        public readonly HostForm Host;
        public readonly WeatherPaneForm Pane;
        public readonly string SettingsFolder;
        /// <summary>
        /// Captured by the field initialiser, before the constructor body replaces the current
        /// context, so Dispose can put it back.
        /// </summary>
        readonly SynchronizationContext _Previous = SynchronizationContext.Current;

        public static string NewSettingsFolder()
        {
            // The "N" GUID format gives 32 hex digits with no hyphens, so each call names a new
            // folder. Passing one folder to two panes in turn lets the second read what the first
            // saved.
            return Path.Combine(Path.GetTempPath(), "weather-tests-" + Guid.NewGuid().ToString("N"));
        }

        public static WeatherApplication SetUpSuite(string settingsFolder)
        {
            SharedModuleManager.ChartHandler = new ChartHandler(new CMapCM93Manager());
            SharedModuleManager.VoyageHandler = new VoyageHandler { Position = Galveston };
            // The feed is read from the test binaries' base directory; the weather handler must
            // exist before its SettingsManager folder is set.
            SharedModuleManager.WeatherHandler = new WeatherHandler(WeatherFeed.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeatherFeed.txt")));
            SharedModuleManager.WeatherHandler.SettingsManager.Folder = settingsFolder;
            WeatherApplication app = new WeatherApplication();
            app.Initialise();
            return app;
        }

        public HostedPane() : this(NewSettingsFolder()) { }

        public HostedPane(string settingsFolder)
        {
            SettingsFolder = settingsFolder;
            // Set before anything is built, so work posted through the current context runs on
            // this thread's message loop, which Pump drives.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            WeatherApplication app = SetUpSuite(settingsFolder);
            // The cast throws InvalidCastException if GetPane hands back any other pane type.
            Pane = (WeatherPaneForm)app.GetPane(new ChangePaneContentsEventArgs());
            Host = new HostForm("Weather tests");
            Host.ShowPane(Pane);
            Host.Show();
            // With no condition, Pump runs about 100 ms of messages so the shown window can lay
            // out and paint before a test starts.
            Pump();
        }

        public CMapWeatherCanvas Canvas { get { return Pane._Canvas; } }
        /// <summary>
        /// Single throws unless exactly one chart control sits directly in the canvas's Controls.
        /// </summary>
        public AxCMapGeoControl GeoControl { get { return Canvas.Controls.OfType<AxCMapGeoControl>().Single(); } }
        public string OverlayStatus { get { return Pane.pnlOverlayName.Text; } }

        public MultiButton Button(string panel, string name) { return Pane.ApplicationMenu.GetButton(panel, name); }

        public T Find<T>() where T : Control { return Find<T>(Pane); }

        /// <summary>
        /// Depth-first and pre-order: each child is tested before its own children are searched,
        /// and the first match in Controls order wins. Returns null when nothing matches.
        /// </summary>
        static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Runs the GUI's messages for a moment, or until the condition holds.</summary>
        public static void Pump(Func<bool> until = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Without a condition the loop runs until 100 ms have passed. With one it runs until
            // the condition holds, and the condition is checked before the first pump, so an
            // already true condition returns at once.
            while (until == null ? watch.ElapsedMilliseconds < 100 : !until())
            {
                // The 10-second limit only matters when a condition is given, because the untimed
                // loop ends at 100 ms.
                if (watch.ElapsedMilliseconds > 10000) throw new TimeoutException("the pane did not get there");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public Point ToDev(double lat, double lon)
        {
            return Canvas.GetContext().ToDev(new GlobePoint(Angle.Deg(lat), Angle.Deg(lon)));
        }

        /// <summary>What the mouse does on the chart control: "OnMouseDown", "OnMouseMove" or "OnMouseUp".</summary>
        public void Mouse(string what, Point p, MouseButtons buttons = MouseButtons.Left)
        {
            // Control's protected On* handlers are called by reflection. MethodInfo.Invoke
            // dispatches virtually, so the chart control's overrides run as for a real mouse event
            // with one click and no wheel delta. A name that is not a non-public instance method
            // of Control makes GetMethod return null, and Invoke then throws.
            typeof(Control).GetMethod(what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(GeoControl, new object[] { new MouseEventArgs(buttons, 1, p.X, p.Y, 0) });
        }

        public void Click(Point p)
        {
            Mouse("OnMouseDown", p);
            // Down and up at the same point, with no move in between.
            Mouse("OnMouseUp", p, MouseButtons.Left);
        }

        public void Dispose()
        {
            // The host is disposed first, and then the context that was current before
            // construction is restored.
            Host.Dispose();
            SynchronizationContext.SetSynchronizationContext(_Previous);
        }
    }
}
