/*
 * Draws the inherited boat symbol only while the weather canvas has ShowBoat set, so the pane's
 * ShowBoat toggle hides or shows the vessel.
 */
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.SharedUI;

namespace Torrimex.Obdatra.Applications.Weather
{
    public class BoatSymbolForWeather : BoatSymbol
    {
        /// <summary>
        /// Kept as the derived canvas type so ShowBoat can be read; the base receives the same
        /// canvas.
        /// </summary>
        WeatherCanvas _WeatherCanvas;
        public BoatSymbolForWeather(WeatherCanvas canvas, PredictorSymbol predictor)
            : base(canvas, predictor)
        {
            this._WeatherCanvas = canvas;
        }

        public override void DrawSymbol(IGlobeContext g, GlobePoint pos, Vector? ground, Vector? water)
        {
            if (this._WeatherCanvas.ShowBoat)
            {
                base.DrawSymbol(g, pos, ground, water);
            }
        }
    }
}
