using System;
using System.Drawing;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.UICanvas;

namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// Graphics with Chart and ZoomFactor
    /// </summary>
    class WeatherGlobeContext : GdiContext, IDisposable
    {
        /// <summary>
        /// Geo control used for coordinate converting.
        /// </summary>
        AxCMGeoCtlLib.AxCMapGeoControl _GeoControl;
        WeatherCanvas _WCanvas;
        Font _Font;



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canvas">WeatherView</param>
        /// <param name="geoControl">geo control used for coordinate converting.</param>
        public WeatherGlobeContext(Torrimex.Obdatra.UICanvas.Canvas canvas, AxCMGeoCtlLib.AxCMapGeoControl geoControl, Graphics graphics)
                : base(graphics)
        {
            this._Canvas = canvas;
            this._WCanvas = (WeatherCanvas)canvas;
            this._GeoControl = geoControl;
            _Font = new Font("Trebuchet MS", 10.0f);
            _Settings = new GraphicsSettings(Curve.Circuit, _Font, Pens.Black, Brushes.Black);
        }

        /// <summary>
        /// Positions are shifted to surface level before the geo control converts degrees to device
        /// pixels.
        /// </summary>
        public override Point ToDev(GlobePoint pos)
        {
            // Weavther is always at surface-Level
            pos = pos.Shifted();

            int x, y;
            _GeoControl.Geo2Dev(pos.LatDeg, pos.LonDeg, out x, out y);
            return new Point(x, y);
        }


        public override GlobePoint ToGlobe(Point pt)
        {
            double latDeg, lonDeg;
            // A device coordinate of -1 is reserved to mean the current cursor position (see
            // Cursor), so a real -1 is sent as -2. The result comes back in degrees and is
            // converted to radians, for example 90 degrees becomes pi/2.
            _GeoControl.Dev2Geo(
                (pt.X == -1) ? -2 : pt.X,
                (pt.Y == -1) ? -2 : pt.Y, out latDeg, out lonDeg);

            return (new GlobePoint(latDeg / 180 * Math.PI, lonDeg / 180 * Math.PI)).Unshifted();
        }


        public override GlobePoint Cursor()
        {
            double latDeg, lonDeg;
            _GeoControl.Dev2Geo(-1, -1, out latDeg, out lonDeg);

            return (new GlobePoint(latDeg / 180 * Math.PI, lonDeg / 180 * Math.PI)).Unshifted();
        }

        /// <summary>
        /// Always returns 0, so distances never turn into pixel extents in this context.
        /// </summary>
        public override int LatPixels(GlobePoint pos, Distance dist)
        {
            return 0;
        }

        public override int LonPixels(GlobePoint pos, Distance dist)
        {
            return 0;
        }

        #region IDisposable メンバ

        /// <summary>
        /// Disposes the font made for this context and clears references; the geo control itself
        /// is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this._Font != null) this._Font.Dispose();
            this._Font = null;
            this._Canvas = null;
            this._WCanvas = null;
            this._GeoControl = null;
            this._Settings = null;
        }

        #endregion
    }
}
