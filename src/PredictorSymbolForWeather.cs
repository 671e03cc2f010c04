/*
 * Draws the inherited predictor symbol only when the canvas settings enable the predictor line;
 * otherwise that draw call does nothing.
 */
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.SharedUI;

namespace Torrimex.Obdatra.Applications.Weather
{
    public class PredictorSymbolForWeather : PredictorSymbol
    {
        WeatherCanvas _Canvas;
        // Predictor with 100% Symbon
        public PredictorSymbolForWeather(WeatherCanvas canvas)
            : base(canvas, 12, 13)
        {
            this._Canvas = canvas;
        }

        public override void DrawSymbol(Torrimex.Obdatra.Geo.IGlobeContext g, Torrimex.Obdatra.Geo.GlobePoint pos, Torrimex.Obdatra.Geo.Vector ground)
        {
            // Read on every draw, so a change to the setting takes effect at the next redraw
            // without rebuilding the symbol.
            if (_Canvas.Settings.PredictorLine)
            {
                base.DrawSymbol(g, pos, ground);
            }
        }
    }
}
