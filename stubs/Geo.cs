// Stand-in for the suite's geodesy library (Torrimex.Obdatra.Geo): positions, angles, vectors,
// speeds, distances and depths with real maths, and the drawing context the symbols draw through.
using System;
using System.Drawing;

namespace Torrimex.Obdatra.Geo
{
    /// <summary>An angle in radians. The chart engine's integer angles are millionths of a degree.</summary>
    public struct Angle
    {
        public const double FineUnitsPerDegree = 1e6;
        readonly double _Rad;

        Angle(double rad) { _Rad = rad; }

        public static readonly Angle Zero = new Angle(0);
        public static Angle Deg(double deg) { return new Angle(deg * Math.PI / 180); }
        /// <summary>An angle from the chart engine's fine integer unit.</summary>
        public static Angle Nrm(int fineUnits) { return Deg(fineUnits / FineUnitsPerDegree); }

        public double InRad { get { return _Rad; } }
        public double InDeg { get { return _Rad * 180 / Math.PI; } }
    }

    public struct Speed
    {
        readonly double _Knots;
        Speed(double knots) { _Knots = knots; }
        public static Speed Knots(double knots) { return new Speed(knots); }
        public double InKnots { get { return _Knots; } }
        public double InMetresPerSecond { get { return _Knots * 1852.0 / 3600.0; } }
    }

    /// <summary>Course and speed over ground or through water.</summary>
    public struct Vector
    {
        public Vector(Angle course, Speed speed) { Course = course; Speed = speed; }
        public Angle Course { get; }
        public Speed Speed { get; }
    }

    /// <summary>A distance; the weather pane only passes it on.</summary>
    public struct Distance { }

    /// <summary>A depth; the weather pane only passes it on.</summary>
    public struct Depth { }

    /// <summary>
    /// A position in radians. Geographic longitudes run -pi..pi; the chart engine's frame runs
    /// 0..2pi, and Shifted / Unshifted convert between the two.
    /// </summary>
    public struct GlobePoint
    {
        const double EarthRadius = 6371000.0;
        const double Tolerance = 1e-9;
        readonly double _Lat, _Lon;

        public GlobePoint(double latRad, double lonRad) { _Lat = latRad; _Lon = lonRad; }
        public GlobePoint(Angle lat, Angle lon) : this(lat.InRad, lon.InRad) { }

        public static readonly GlobePoint Zero = new GlobePoint(0, 0);

        public double LatDeg { get { return _Lat * 180 / Math.PI; } }
        public double LonDeg { get { return _Lon * 180 / Math.PI; } }
        public bool IsZero { get { return _Lat == 0 && _Lon == 0; } }

        public GlobePoint Shifted() { return _Lon < 0 ? new GlobePoint(_Lat, _Lon + 2 * Math.PI) : this; }
        public GlobePoint Unshifted() { return _Lon > Math.PI ? new GlobePoint(_Lat, _Lon - 2 * Math.PI) : this; }

        /// <summary>The point reached after the given metres along a rhumb line of the course.</summary>
        public GlobePoint Moved(Angle course, double metres)
        {
            double dLat = metres * Math.Cos(course.InRad) / EarthRadius;
            double lat = _Lat + dLat;
            double dPsi = Math.Log(Math.Tan(Math.PI / 4 + lat / 2) / Math.Tan(Math.PI / 4 + _Lat / 2));
            double q = Math.Abs(dPsi) > 1e-12 ? dLat / dPsi : Math.Cos(_Lat);
            return new GlobePoint(lat, _Lon + metres * Math.Sin(course.InRad) / (EarthRadius * q));
        }

        public bool ExactlyEquals(GlobePoint other) { return _Lat == other._Lat && _Lon == other._Lon; }

        public override bool Equals(object obj)
        {
            if (!(obj is GlobePoint)) return false;
            GlobePoint other = (GlobePoint)obj;
            return Math.Abs(_Lat - other._Lat) < Tolerance && Math.Abs(_Lon - other._Lon) < Tolerance;
        }

        public override int GetHashCode() { return Math.Round(_Lat, 6).GetHashCode() ^ Math.Round(_Lon, 6).GetHashCode(); }
    }

    public enum Curve { Circuit }

    /// <summary>The pen, brush and font a context draws with; saved and restored around drawing.</summary>
    public interface IGraphicsSettings
    {
        Pen Pen { get; set; }
        Brush Brush { get; set; }
        Font Font { get; set; }
        IGraphicsSettings Clone();
    }

    public class GraphicsSettings : IGraphicsSettings
    {
        readonly Curve _Curve;

        public GraphicsSettings(Curve curve, Font font, Pen pen, Brush brush)
        {
            _Curve = curve;
            Font = font;
            Pen = pen;
            Brush = brush;
        }

        public Pen Pen { get; set; }
        public Brush Brush { get; set; }
        public Font Font { get; set; }

        public IGraphicsSettings Clone() { return new GraphicsSettings(_Curve, Font, Pen, Brush); }
    }

    /// <summary>A drawing surface with the projection between positions and device pixels.</summary>
    public interface IGlobeContext
    {
        Graphics Graphics { get; set; }
        Pen Pen { get; set; }
        Brush Brush { get; set; }
        Pen GetSharedPen(int index);
        Brush GetSharedBrush(int index);
        IGraphicsSettings Save();
        void Restore(IGraphicsSettings settings);
        Point ToDev(GlobePoint pos);
        GlobePoint ToGlobe(Point pt);
        GlobePoint Cursor();
    }
}
