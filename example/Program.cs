// The host's part: sets up the stand-in suite (chart handler with its CM93 manager, voyage handler,
// weather handler reading the feed), asks the weather application whether it is available and shows
// the reason, or the pane when the reason is None.
using System;
using System.IO;
using System.Windows.Forms;
using CMGeoCtlLib;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Weather;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;

static class Program
{
    [STAThread]
    static void Main()
    {
        SharedModuleManager.ChartHandler = new ChartHandler(new CMapCM93Manager());
        SharedModuleManager.VoyageHandler = new VoyageHandler { Position = new GlobePoint(Angle.Deg(29.3), Angle.Deg(-94.8)) };
        SharedModuleManager.WeatherHandler = new WeatherHandler(WeatherFeed.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeatherFeed.txt")));

        WeatherApplication app = new WeatherApplication();
        app.Initialise();
        ChangePaneContentsEventArgs paneArgs = new ChangePaneContentsEventArgs();
        AppUnavailableReason reason = app.GetAppUnavailableReason(paneArgs);

        HostForm host = new HostForm("Weather");
        if (reason == AppUnavailableReason.None)
        {
            host.ShowPane(app.GetPane(paneArgs));
        }
        else
        {
            host.ShowReason(reason);
        }
        Application.Run(host);
    }
}
