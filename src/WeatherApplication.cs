/*
 * Plugs the weather pane into the application framework by reporting whether the app can run and
 * by building its pane. Availability is checked in a fixed order (network, node online status,
 * then chart handler), so only the first failing condition is reported. Building the pane wires
 * canvas, controller and status controller in a set sequence.
 */
using Torrimex.Obdatra.Configuration;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Canvas;
using Torrimex.Obdatra.ServerStatusTracking;

namespace Torrimex.Obdatra.Applications.Weather
{
    public sealed class WeatherApplication : ApplicationBase
    {
        public WeatherApplication()
        {
        }

        public override void Initialise()
        {
        }

        /// <summary>
        /// We don't technically require a chart - but is probably of no
        /// great consequence
        /// </summary>
        public override AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs)
        {
            if (!NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
            {
                return AppUnavailableReason.NetworkUnavailable;
            }

            // Reached only with the network up, so a missing network is reported ahead of
            // licensing.
            if (!NodeStatusRegister.Instance.Online)
            {
                return AppUnavailableReason.LicensingData;
            }

            if (!SharedLocalModules.SharedModuleManager.ChartHandler.Available)
            {
                return AppUnavailableReason.MapData;
            }

            return AppUnavailableReason.None;
        }

        protected override PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs)
        {           
            WeatherPaneForm pane = new WeatherPaneForm(this);
            // The canvas is initialised and attached to the chart handler before the controller is
            // created and assigned.
            pane.InitiateCanvas();
            
            WeatherController weatherController = new WeatherController(pane, this);
            pane.Controller = weatherController;
            // Runs after Controller is set and creates the status controller only if none exists
            // yet.
            pane.InitiateStatusController();
            return pane;

        }

        protected override bool HasActiveX()
        {
            return true;
        }

        public override string ToString()
        {
            return "WeatherApp";
        }
    }

}
