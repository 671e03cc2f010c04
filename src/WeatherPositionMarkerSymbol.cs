using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.SharedUI;

namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// just a copy of the chart position marker. - changed so it does not draw at 0,0.
    /// </summary>
    public class WeatherPositionMarkerSymbol : PositionMarker
    {
        public WeatherPositionMarkerSymbol(int crossPenIndex, int fillIndex, int circlePenIndex, GlobePoint pos)
            : base(crossPenIndex, fillIndex, circlePenIndex, pos)
        {
        }

        public override void Move(GlobePoint pos)
        {
            _Pos = pos;
        }

        /// <summary>
        /// A zero position counts as "no fix", so no marker is drawn at 0,0.
        /// </summary>
        public override void Draw(IGlobeContext g)
        {
            if (_Pos.IsZero) return;

            base.Draw(g);
        }
    }
}
