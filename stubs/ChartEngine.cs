// Stand-in for the chart engine's ActiveX control and its type library (AxCMGeoCtlLib, CMGeoCtlLib).
// There is no COM here: AxCMapGeoControl is a plain WinForms control with a Mercator projection at
// 1:scale (96 dpi) around its centre, a store for its properties and presentation parameters, mouse
// events and a SelfDraw event on a memory bitmap. It draws only a plain background, the graticule
// when the grid is on and the vessel mark; the charts themselves are not rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CMGeoCtlLib;

namespace CMGeoCtlLib
{
    public enum tagGC_PROPERTY
    {
        GC_RESOLUTION, GC_CURSOR_HANDLE, GC_VESSEL_ONOFF, GC_MESSAGES, GC_GRID, GC_NORMAL_SMOOTHING,
        GC_MAPSYM_THICKNESS, GC_CURSOR_TYPE, GC_CHART_OFFSET, GC_SOUNDING, GC_ENC_CELL_LINES
    }

    public enum tagGC_BOOL { GCB_FALSE, GCB_TRUE }
    public enum tagGC_GRID_CONTROL { GCG_OFF }
    public enum tagGC_CURSOR { GCC_VECTOR = 2 }
    public enum tagGC_CHART_OFFSET { GCCO_OFF }

    public enum tagGP_PARAMS
    {
        GP_TEXTFORMATTING, GP_ANTIALIASINGLEVEL, GP_SPOTSOUNDING, GP_EXCLUDENONESSELLIPSES,
        GP_EXCLUDENONSSELLIPSES_ATONMINIMAL, GP_NONEWITHUNDERTEXT, GP_NONESWITHUNDERTEXTATONMINIMAL,
        GP_SHALLOWCONTOURDEPTH, GP_SAFETYCONTOURDEPTH, GP_SAFETYDEPTH, GP_DEEPCONTOURDEPTH, GP_TWOSHADES,
        GP_SHALLOWPATTERN, GP_USEVIRTUALCONTOURS, GP_SHOWVIRTUALCONTOURONLY, GP_NOSHALLOWSOUNDING,
        GP_USEVIRTUALSOUNDING, GP_DRAWVIRTUALCONTOUR, GP_LIGHTARCSANDVECTORS, GP_LOW_LIGHT_OVERRIDE,
        GP_ONHIGH, GP_ONMEDIUM, GP_SUPPRESSTEXT, GP_ONLOW, GP_OVERSCALEINDICATOR,
        GP_OVERSCALEINDICATORUPPERLIMIT, GP_NONE_TEXT_EXCLUDED, GP_DONTSHOWMAPEXTEND
    }

    public enum tagGP_PARAM_BOOLVALUE { GP_FALSE, GP_TRUE }
    public enum tagGP_AA_LEVEL { GP_AA_NONE }
    public enum tagGP_SPOT_SOUNDING { GP_SPOT_FILLED = 1 }
    public enum tagGP_EXCLUDENONESSELLIPSES_PARAM { GP_EXCLUDENONESSELLIPSES_TURNON = 1 }
    public enum tagGP_EXCLUDENONSSELLIPSES_ATONMINIMAL_PARAM { GP_EXCLUDENONSSELLIPSES_ATONMINIMAL_TURNON = 1 }
    public enum tagGP_NONESWITH_UNDERLINED_TEXT { GP_NONESWITH_UNDERLINED_TEXT_TURNON = 1 }
    public enum tagGP_NONESWITH_UNDERLINED_TEXT_ATONMINIMAL { GP_NONESWITH_UNDERLINED_TEXT_ATONMINIMAL_TURNON = 1 }
    public enum tagGP_NONE_TEXT_EXCLUDED_PARAM { GP_NONE_TEXT_EXCLUDED_UP, GP_NONE_TEXT_EXCLUDED_DOWN }

    public interface ICMapGeoControl2
    {
        /// <summary>Takes the first list's section ids off the named list and puts the second's on.</summary>
        void ModifySupplementarySectionsList(string listName, int[] remove, int[] add);
    }

    /// <summary>The object behind the control's OCX; keeps the visible supplementary sections.</summary>
    public class CMapGeoControlClass : ICMapGeoControl2
    {
        readonly Dictionary<string, List<int>> _Sections = new Dictionary<string, List<int>>();

        public IList<int> GetSupplementarySections(string listName)
        {
            List<int> ids;
            return _Sections.TryGetValue(listName, out ids) ? ids.AsReadOnly() : new List<int>().AsReadOnly();
        }

        public void ModifySupplementarySectionsList(string listName, int[] remove, int[] add)
        {
            List<int> ids;
            if (!_Sections.TryGetValue(listName, out ids)) _Sections[listName] = ids = new List<int>();
            ids.RemoveAll(id => Array.IndexOf(remove, id) >= 0);
            foreach (int id in add)
            {
                if (!ids.Contains(id)) ids.Add(id);
            }
        }
    }

    /// <summary>Keeps the chart detail of each view.</summary>
    public class CMapCM93Manager
    {
        readonly Dictionary<string, int> _Details = new Dictionary<string, int>();

        public void GetDisplay(string viewName, out int detail, out string reserved)
        {
            _Details.TryGetValue(viewName, out detail);
            reserved = null;
        }

        public void PutDisplay(string viewName, int detail, string reserved)
        {
            _Details[viewName] = detail;
        }
    }
}

namespace AxCMGeoCtlLib
{
    public class _ICMapGeoControlEvents_MouseActionEvent
    {
        public int uMsg;
        public int nGeoPointFi;
        public int nGeoPointLa;
        public int nFlags;
        public int bHandled;
    }

    public delegate void _ICMapGeoControlEvents_MouseActionEventHandler(object sender, _ICMapGeoControlEvents_MouseActionEvent e);

    public class _ICMapGeoControlEvents_SelfDrawEvent
    {
        /// <summary>The memory DC; a long, since a pointer does not fit an int on 64-bit.</summary>
        public long hdcMem;
    }

    public delegate void _ICMapGeoControlEvents_SelfDrawEventHandler(object sender, _ICMapGeoControlEvents_SelfDrawEvent e);

    /// <summary>
    /// The chart control. Geographic values are in degrees of the engine's frame (longitude 0..360);
    /// the integer angles of GetParams and MouseAction are millionths of a degree.
    /// </summary>
    public class AxCMapGeoControl : Control, ISupportInitialize
    {
        const double EarthRadius = 6378137.0;
        const double MetresPerPixelAtScale1 = 0.0254 / 96;
        const double FineUnitsPerDegree = 1e6;
        const int WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, MK_LBUTTON = 0x1;
        const int GridLines = 0x04;

        readonly CMapGeoControlClass _Ocx = new CMapGeoControlClass();
        readonly Dictionary<tagGC_PROPERTY, int> _Properties = new Dictionary<tagGC_PROPERTY, int>();
        readonly Dictionary<tagGP_PARAMS, object> _Params = new Dictionary<tagGP_PARAMS, object>();
        static readonly tagGP_PARAMS[] _DoubleParams =
        {
            tagGP_PARAMS.GP_SHALLOWCONTOURDEPTH, tagGP_PARAMS.GP_SAFETYCONTOURDEPTH, tagGP_PARAMS.GP_SAFETYDEPTH,
            tagGP_PARAMS.GP_DEEPCONTOURDEPTH, tagGP_PARAMS.GP_OVERSCALEINDICATORUPPERLIMIT
        };
        double _Scale = 1000000, _LatDeg, _LonDeg, _AzimuthDeg;
        int _DataScale;
        Point _Mouse;
        double? _VesselLat, _VesselLon;

        public event _ICMapGeoControlEvents_MouseActionEventHandler MouseAction;
        public event _ICMapGeoControlEvents_SelfDrawEventHandler SelfDraw;

        public AxCMapGeoControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Both methods are empty in this stub. The real control's wrapper derives from AxHost,
        /// whose EndInit finishes initialisation and can create the ActiveX control.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        public object GetOcx() { return _Ocx; }

        static int Fine(double deg) { return (int)Math.Round(deg * FineUnitsPerDegree); }

        public void GetParams(out double scale, out int la, out int fi, out int azimuth, out int dataScale)
        {
            scale = _Scale;
            la = Fine(_LonDeg);
            fi = Fine(_LatDeg);
            azimuth = Fine(_AzimuthDeg);
            dataScale = _DataScale;
        }

        /// <summary>Scale and centre with the angles in the fine integer unit, as GetParams gives them.</summary>
        public void PutParams(double scale, int la, int fi, int azimuth, int dataScale)
        {
            PutParams(scale, la / FineUnitsPerDegree, fi / FineUnitsPerDegree, azimuth / FineUnitsPerDegree, dataScale);
        }

        /// <summary>Scale and centre with the angles in degrees.</summary>
        public void PutParams(double scale, double lon, double lat, double azimuth, int dataScale)
        {
            _Scale = scale;
            _LonDeg = ((lon % 360) + 360) % 360;
            _LatDeg = lat;
            _AzimuthDeg = azimuth;
            _DataScale = dataScale;
            Invalidate();
        }

        public void PutVesselCenter(double lon, double lat, double course, double speed)
        {
            _VesselLon = lon;
            _VesselLat = lat;
            Invalidate();
        }

        /// <summary>GC_RESOLUTION is the metres one pixel covers at the current scale.</summary>
        public int get_Property(tagGC_PROPERTY property)
        {
            if (property == tagGC_PROPERTY.GC_RESOLUTION) return (int)Math.Round(MetresPerPixel);
            int value;
            _Properties.TryGetValue(property, out value);
            return value;
        }

        public void set_Property(tagGC_PROPERTY property, int value)
        {
            _Properties[property] = value;
            Invalidate();
        }

        /// <summary>
        /// The stored value; a parameter never put reads as the engine's default: 0.0 for depths and
        /// limits, GP_FALSE for the others.
        /// </summary>
        public object GetPresentationParam(tagGP_PARAMS param)
        {
            object value;
            if (_Params.TryGetValue(param, out value)) return value;
            return Array.IndexOf(_DoubleParams, param) >= 0 ? (object)0.0 : (int)tagGP_PARAM_BOOLVALUE.GP_FALSE;
        }

        public void PutPresentationParam(tagGP_PARAMS param, object value)
        {
            _Params[param] = value;
            Invalidate();
        }

        double MetresPerPixel { get { return _Scale * MetresPerPixelAtScale1; } }

        static double MercatorY(double latDeg) { return Math.Log(Math.Tan(Math.PI / 4 + latDeg * Math.PI / 360)); }

        public void Geo2Dev(double lat, double lon, out int x, out int y)
        {
            double dLon = ((lon - _LonDeg) % 360 + 540) % 360 - 180;
            double pixelsPerRadian = EarthRadius / MetresPerPixel;
            x = (int)Math.Round(Width / 2.0 + dLon * Math.PI / 180 * pixelsPerRadian);
            y = (int)Math.Round(Height / 2.0 - (MercatorY(lat) - MercatorY(_LatDeg)) * pixelsPerRadian);
        }

        /// <summary>Device pixel to degrees; (-1, -1) gives the last mouse position.</summary>
        public void Dev2Geo(int x, int y, out double lat, out double lon)
        {
            if (x == -1 && y == -1)
            {
                x = _Mouse.X;
                y = _Mouse.Y;
            }
            double pixelsPerRadian = EarthRadius / MetresPerPixel;
            double mercY = MercatorY(_LatDeg) + (Height / 2.0 - y) / pixelsPerRadian;
            lat = (2 * Math.Atan(Math.Exp(mercY)) - Math.PI / 2) * 180 / Math.PI;
            lon = ((_LonDeg + (x - Width / 2.0) / pixelsPerRadian * 180 / Math.PI) % 360 + 360) % 360;
        }

        void RaiseMouseAction(int message, MouseEventArgs e)
        {
            _Mouse = e.Location;
            if (MouseAction == null) return;
            double lat, lon;
            Dev2Geo(e.X, e.Y, out lat, out lon);
            _ICMapGeoControlEvents_MouseActionEvent args = new _ICMapGeoControlEvents_MouseActionEvent
            {
                uMsg = message,
                nGeoPointFi = Fine(lat),
                nGeoPointLa = Fine(lon),
                nFlags = (e.Button & MouseButtons.Left) != 0 ? MK_LBUTTON : 0
            };
            MouseAction(this, args);
        }

        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); RaiseMouseAction(WM_MOUSEMOVE, e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) RaiseMouseAction(WM_LBUTTONDOWN, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left) RaiseMouseAction(WM_LBUTTONUP, e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap memory = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (Graphics g = Graphics.FromImage(memory))
                {
                    g.Clear(Color.FromArgb(200, 222, 240));
                    if ((get_Property(tagGC_PROPERTY.GC_GRID) & GridLines) != 0) DrawGraticule(g);
                    if (_VesselLat.HasValue && get_Property(tagGC_PROPERTY.GC_VESSEL_ONOFF) == (int)tagGC_BOOL.GCB_TRUE)
                    {
                        int vx, vy;
                        Geo2Dev(_VesselLat.Value, _VesselLon.Value, out vx, out vy);
                        g.FillEllipse(Brushes.Black, vx - 4, vy - 4, 8, 8);
                    }
                    if (SelfDraw != null)
                    {
                        IntPtr hdc = g.GetHdc();
                        try
                        {
                            SelfDraw(this, new _ICMapGeoControlEvents_SelfDrawEvent { hdcMem = hdc.ToInt64() });
                        }
                        finally
                        {
                            g.ReleaseHdc(hdc);
                        }
                    }
                }
                e.Graphics.DrawImage(memory, 0, 0);
            }
        }

        void DrawGraticule(Graphics g)
        {
            int x, y;
            for (int lat = -80; lat <= 80; lat += 10)
            {
                Geo2Dev(lat, _LonDeg, out x, out y);
                g.DrawLine(Pens.Gray, 0, y, Width, y);
            }
            for (int lon = 0; lon < 360; lon += 10)
            {
                Geo2Dev(_LatDeg, lon, out x, out y);
                g.DrawLine(Pens.Gray, x, 0, x, Height);
            }
        }
    }
}
