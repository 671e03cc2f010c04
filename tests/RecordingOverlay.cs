/*
 * A test double that is both a weather overlay processor and a layer shape. Register adds it to
 * the weather handler's observers under the Observation product and name. Each notification it
 * receives is appended to Calls in the order received, and each DrawPalette also records the
 * palette point it was given. Enable stores the id of the thread that last set it, so tests can
 * check which thread enabled the overlay.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using NavSdk;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.UICanvas;

namespace Weather.Tests
{
    /// <summary>An overlay processor and a layer shape that note what the canvas asks of them.</summary>
    sealed class RecordingOverlay : IWeatherOverlayProcessor, IShape
    {
        public readonly List<string> Calls = new List<string>();
        public readonly List<Point> PaletteLocations = new List<Point>();

        public static RecordingOverlay Register()
        {
            var overlay = new RecordingOverlay();
            SharedModuleManager.WeatherHandler.Observers.Add(overlay);
            return overlay;
        }

        public NavPID WeatherProductID { get { return NavPID.NavPID_Observation; } }
        public WeatherOverlayInfo OverlayInfo { get; } = new WeatherOverlayInfo { OverlayName = "Observation" };
        public int EnableThread;
        bool _Enable;
        /// <summary>
        /// The thread id is stored on every set, whether the value changes or not.
        /// </summary>
        public bool Enable { get { return _Enable; } set { _Enable = value; EnableThread = Thread.CurrentThread.ManagedThreadId; } }
        public float Transparency { get; set; }
        public void SetARGBScaling(float a, float r, float g, float b) { }
        public void Recenter() { Calls.Add("Recenter"); }
        public void Pan() { Calls.Add("Pan"); }
        public void Zoom() { Calls.Add("Zoom"); }
        public void Draw(Graphics g) { Calls.Add("Draw"); }

        public void DrawPalette(Graphics g, ref Point location)
        {
            Calls.Add("DrawPalette");
            // The point is recorded as passed in, before any later overlay moves it; the method
            // leaves it unchanged.
            PaletteLocations.Add(location);
        }

        public void Draw(IGlobeContext g) { Calls.Add("Layer"); }
    }
}
