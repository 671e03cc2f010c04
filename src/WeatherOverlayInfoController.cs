/*
 * Writes weather-pane status text into two panels of an InfoStatusBar. The Detail panel shows the
 * cursor's latitude and longitude, and the Default panel lists each enabled weather overlay with
 * its status. The public update methods hand a delegate for the matching private method to
 * SingletonApplicationContext.Invoke. Those private methods return early while either reference is
 * null, which is the state Dispose leaves. Init writes the Detail panel without that guard, so it
 * needs the status bar set.
 */
namespace Torrimex.Obdatra.Applications.Weather
{
    #region Using.
    using System;
    
    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.Common.UI;
    using Torrimex.Obdatra.Common.UnitConversion;
    using Torrimex.Obdatra.Geo;
    using Torrimex.Obdatra.SharedLocalModules;
    using Torrimex.Obdatra.SharedLocalModules.WeatherCommon;
    using Torrimex.Toolkit.LanguageTranslation;
    using System.Windows.Forms;
    #endregion

    public class WeatherOverlayInfoController : IDisposable
    {
        #region Attribute.
        WeatherCanvas _Canvas = null;
        InfoStatusBar _StatusBar = null;
        #endregion

        #region Private method.

        /// <summary>
        /// Translated once, when the type is first initialized, and reused by every later cursor
        /// update.
        /// </summary>
        private static readonly string _CursorLabel = LT.Get("Cursor");

        private delegate void UpdateCursorPositionDel(GlobePoint pos);
        
        private delegate void UpdateOverlayInfoDel();

        private void UpdateCursorPositionOnGui(GlobePoint pos)
        {
            if (_Canvas == null)
            {
                return;
            }

            if (_StatusBar == null)
            {
                return;
            }

            StatusBarPanel panel = _StatusBar.Panels[(int)InfoStatusBar.StatusBarIndex.Detail];
            // Produces label, colon, latitude and longitude, with NauticalFormatProvider applying
            // the ns.Latitude and ns.Longitude specifiers.
            panel.Text = string.Format(NauticalFormatProvider.Instance, "{0}: {1:ns.Latitude} {2:ns.Longitude}", _CursorLabel, pos.LatDeg, pos.LonDeg);
           
        }

        private void UpdateOverlayStatusBarInfoOnGui()
        {
            if (_Canvas == null)
            {
                return;
            }

            if (_StatusBar == null)
            {
                return;
            }
            
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Collections.Generic.List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            foreach (IWeatherObserver observer in observers)
            {
                // Only overlay processors with Enable set add an entry: translated name
                // abbreviation, arrow, translated status with underscores turned into spaces, then
                // a newline.
                if (observer is IWeatherOverlayProcessor)
                {
                    IWeatherOverlayProcessor weatherOverlay = (IWeatherOverlayProcessor)observer;
                    if (weatherOverlay.Enable)
                    {
                        sb.AppendFormat("{0}->{1}{2}", LT.Get(weatherOverlay.OverlayInfo.OverlayName + ".Abbr"), LT.Get(weatherOverlay.OverlayInfo.OverlayStatus.ToString()).Replace("_", " "), Environment.NewLine);
                    }
                }
            }

            if (string.IsNullOrEmpty(sb.ToString()))
            {

                // With no enabled overlay, a single None entry is written without a trailing
                // newline.
                sb.AppendFormat("{0}->{1}", LT.Get(WeatherOverlayEnum.None.ToString() + ".Abbr"), LT.Get(WeatherOverlayStatus.NONE.ToString()));
            }

            // Newlines become ", " and the last comma is removed. Example: entries A->X and B->Y
            // give "A->X, B->Y, ", which ends as "A->X, B->Y " with a trailing space. With no
            // comma, LastIndexOf gives -1 and the text is kept.
            string overlayInfo = sb.ToString().Replace(Environment.NewLine, ", ");
            int lastPos = overlayInfo.LastIndexOf(",");
            _StatusBar.Panels[(int)InfoStatusBar.StatusBarIndex.Default].Text = lastPos > 0 ? overlayInfo.Remove(lastPos, 1) : overlayInfo;

        }
        #endregion

        #region Public method.
      
        public void Init()
        {
            this.UpdateOverlayStatusBarInfoOnGui();

            // Runs directly rather than through Invoke, and blanks the Detail panel to one space
            // until the first cursor update.
            _StatusBar.Panels[(int)InfoStatusBar.StatusBarIndex.Detail].Text = " ";

        }

        public void UpdateOverlayStatusBarInfo()
        {
            SingletonApplicationContext.Invoke(new UpdateOverlayInfoDel(this.UpdateOverlayStatusBarInfoOnGui), true);
        }

        public void UpdateCursorPosition(GlobePoint pos)
        {
            SingletonApplicationContext.Invoke(new UpdateCursorPositionDel(this.UpdateCursorPositionOnGui), true, pos);
        }

        public WeatherOverlayInfoController(WeatherCanvas canvas, InfoStatusBar statusBar)
        {
            _Canvas = canvas;
            _StatusBar = statusBar;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            _Canvas = null;
            _StatusBar = null;
        }

        #endregion
    }
}
