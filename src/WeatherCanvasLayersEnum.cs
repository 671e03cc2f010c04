/*
 * Names the weather canvas layers; as a byte enum their values run 0 to 3 in declared order.
 */
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedUI;
using Torrimex.Obdatra.Applications.Common;

namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// Canvas layer identifiers.
    /// </summary>
    public enum WeatherCanvasLayersEnum : byte
    {
        Vessel,
        CursorPosition,
        Barometrical,
        Base
    }
}
