/*
 * Zoom input handler for the weather canvas that builds its zoom frame at initialisation, taking
 * the frame's pens and brushes from the canvas sets and its minimum size from the application
 * settings.
 */
using System.Drawing;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedUI;
using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.Applications.Weather
{
    //////////////////////////////////////////////////////////////////////
    // WeatherZoomIH
	/////////////////////////////////////////////////////////////////////
    public class WeatherZoomIH : ZoomIH
    {     
        public WeatherZoomIH()
        {
        }

        public string TypeName { get { return "WeatherZoomIH"; } }

        protected override void Initialize()
        {
            _Frame = new ZoomFrame(this.Canvas, FrameMode.Zoom, true);            
            _Frame.SetPalette(this.Canvas.PenSet, 4,
                              this.Canvas.BrushSet, 4);
            // Sets the smallest size the zoom frame may take.
            _Frame.Minimum = AppSettingsHelper.MinZoomFrame;
        }      
    }
}
