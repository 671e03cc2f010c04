namespace Torrimex.Obdatra.Applications.Weather
{
    using System.Windows.Forms;
    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.Geo;
    using Torrimex.Obdatra.UICanvas;
    using Torrimex.Toolkit.ExceptionManagement;

    public class WeatherClickIH : InteractionHandler
    {
        private WeatherPaneForm _Pane;

        /// <summary>
        /// The handler is bound to the pane's canvas at construction.
        /// </summary>
        public WeatherClickIH(WeatherPaneForm pane) : base(false)
        {
            this._Pane = pane;

            this.SetCanvas(pane.Canvas);
        }

        /// <summary>
        /// Every click ends in true, so the click is always reported as handled; a failure is
        /// published.
        /// The finally block always restores the view cursor.
        /// </summary>
        public override bool MouseUp(object sender, MouseEventArgs ev)
        {
            try
            {
                GlobePoint pos = this.CursorPosition();
            	
                this._Pane._Canvas.UpdateCursorPosition(pos);
                // This cast assumes the pane's controller is a WeatherController. Any other type
                // throws and is published by the catch.
                WeatherController weatherController = (WeatherController)this._Pane.Controller;

				weatherController.DoWeatherForecastOnCursorPosition(pos);

                return true;
            }
            catch (System.Exception e)
            {
                ExceptionManager.Publish(e);
                return true;
            }
            finally
            {
                Canvas.SetCursor(CursorManager.Instance.ViewCursor);
            }
        }
    }
}
