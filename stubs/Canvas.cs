// Stand-in for the suite's chart canvas library (Torrimex.Obdatra.UICanvas): the canvas with its
// layers, pens and brushes from the chart palette, update timer and view handler; shapes, the GDI
// context, the cursor manager and the interface the host and the interaction handlers call on a map
// canvas. Inside this namespace System.Drawing.Graphics is written in full, because the namespace
// Torrimex.Obdatra.UICanvas.Graphics exists.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;

namespace Torrimex.Obdatra.UICanvas.Graphics
{
    internal static class NamespaceMarker { }
}

namespace Torrimex.Obdatra.UICanvas
{
    /// <summary>Areas of the canvas; N/S/W/E are the same bits as North/South/West/East.</summary>
    [Flags]
    public enum CanvasArea
    {
        None = 0,
        North = 1, N = North,
        South = 2, S = South,
        West = 4, W = West,
        East = 8, E = East,
        Center = 16
    }

    public interface IShape
    {
        void Draw(IGlobeContext g);
    }

    /// <summary>A named list of shapes, drawn in the order they were added.</summary>
    public class Layer
    {
        public interface ISearch
        {
            bool Matches(IShape shape);
        }

        public class TypeSearch : ISearch
        {
            readonly Type _Type;
            public TypeSearch(Type type) { _Type = type; }
            public bool Matches(IShape shape) { return _Type.IsInstanceOfType(shape); }
        }

        readonly List<IShape> _Shapes = new List<IShape>();

        public Layer(string name) { Name = name; }

        public string Name { get; }

        public void Add(IShape shape) { _Shapes.Add(shape); }
        public void Remove(IShape shape) { _Shapes.Remove(shape); }

        public IShape FindFirst(ISearch search)
        {
            return _Shapes.Find(search.Matches);
        }

        public void Draw(IGlobeContext g)
        {
            foreach (IShape shape in _Shapes.ToArray())
            {
                shape.Draw(g);
            }
        }
    }

    /// <summary>
    /// The chart palette's colours for Bright; Normal and Twilight darken them. Colour ids from 1000
    /// up (the suite's custom-colour ids) name the same entries as the indices 0 up.
    /// </summary>
    public static class Palette
    {
        static readonly uint[] _Bright =
        {
            0xFFFFFFFF, 0xFF000000, 0xFFFF0000, 0xFF000000, 0xFF00A000, 0xFF808080, 0xFF606060, 0xFF0000FF,
            0xFF0000C0, 0xFF2020FF, 0xFF4040FF, 0xFF6060FF, 0xFF8080FF, 0xFFFF8C00, 0xFF808080, 0xFF000000,
            0xFF006400, 0xFF000000, 0xFFFFFFFF, 0xFFFF0000, 0xFF696969, 0xFFFF0000, 0xFFFF00FF, 0xFFFFA500,
            0xFFFF0000, 0xFF000080, 0xFF000000, 0xFF00A000, 0xFFFFD700, 0xFF000080, 0x3C4682B4, 0xFF808080,
            0xFFFF0000, 0xFF0000FF, 0xFFA52A2A, 0xFF000000, 0xFF0000FF, 0xFFA52A2A, 0x64FF0000, 0x64000000
        };

        public static Color GetColor(int id)
        {
            Color c = Color.FromArgb(unchecked((int)_Bright[(id % 1000) % _Bright.Length]));
            switch (SharedModuleManager.ChartHandler.ChartPalette)
            {
                case ChartPalette.Normal: return Scale(c, 0.8);
                case ChartPalette.Twilight: return Scale(c, 0.45);
                default: return c;
            }
        }

        static Color Scale(Color c, double f)
        {
            return Color.FromArgb(c.A, (int)(c.R * f), (int)(c.G * f), (int)(c.B * f));
        }
    }

    /// <summary>One pen per colour id; SetPalette recolours them and keeps their widths.</summary>
    public class PenSet
    {
        readonly int[] _ColorIds;
        readonly Pen[] _Pens;

        public PenSet(int[] colorIds)
        {
            _ColorIds = colorIds;
            _Pens = new Pen[colorIds.Length];
            for (int i = 0; i < _Pens.Length; i++) _Pens[i] = new Pen(Palette.GetColor(colorIds[i]));
        }

        public Pen this[int index] { get { return _Pens[index]; } }

        public void SetPalette()
        {
            for (int i = 0; i < _Pens.Length; i++) _Pens[i].Color = Palette.GetColor(_ColorIds[i]);
        }
    }

    public class BrushSet
    {
        readonly int[] _ColorIds;
        readonly SolidBrush[] _Brushes;

        public BrushSet(int[] colorIds)
        {
            _ColorIds = colorIds;
            _Brushes = new SolidBrush[colorIds.Length];
            for (int i = 0; i < _Brushes.Length; i++) _Brushes[i] = new SolidBrush(Palette.GetColor(colorIds[i]));
        }

        public Brush this[int index] { get { return _Brushes[index]; } }

        public void SetPalette()
        {
            for (int i = 0; i < _Brushes.Length; i++) _Brushes[i].Color = Palette.GetColor(_ColorIds[i]);
        }
    }

    /// <summary>A drawing context on a GDI+ surface; the projection comes from the derived class.</summary>
    public abstract class GdiContext : IGlobeContext
    {
        protected Canvas _Canvas;
        protected IGraphicsSettings _Settings;

        protected GdiContext(System.Drawing.Graphics graphics) { Graphics = graphics; }

        public System.Drawing.Graphics Graphics { get; set; }
        public Size Size { get; set; }

        public Pen Pen { get { return _Settings.Pen; } set { _Settings.Pen = value; } }
        public Brush Brush { get { return _Settings.Brush; } set { _Settings.Brush = value; } }

        public Pen GetSharedPen(int index) { return _Canvas.PenSet[index]; }
        public Brush GetSharedBrush(int index) { return _Canvas.BrushSet[index]; }

        public IGraphicsSettings Save() { return _Settings.Clone(); }
        public void Restore(IGraphicsSettings settings) { _Settings = settings; }

        public abstract Point ToDev(GlobePoint pos);
        public abstract GlobePoint ToGlobe(Point pt);
        public abstract GlobePoint Cursor();
        public abstract int LatPixels(GlobePoint pos, Distance dist);
        public abstract int LonPixels(GlobePoint pos, Distance dist);
    }

    /// <summary>Marks the pan zones along the canvas edges with the given pen.</summary>
    public class PanZone : IShape
    {
        readonly Canvas _Canvas;
        readonly int _PenIndex;

        public PanZone(Canvas canvas, int penIndex)
        {
            _Canvas = canvas;
            _PenIndex = penIndex;
        }

        public void Draw(IGlobeContext g)
        {
            int size = _Canvas.PanZoneSize;
            Rectangle inner = Rectangle.Inflate(_Canvas.ClientRectangle, -size, -size);
            if (inner.Width > 0 && inner.Height > 0) g.Graphics.DrawRectangle(g.GetSharedPen(_PenIndex), inner);
        }
    }

    /// <summary>The focus frame that stands for the canvas while the chart has the focus.</summary>
    public class CanvasControl : IShape, IFocusable
    {
        readonly Canvas _Canvas;

        public CanvasControl(Canvas canvas) { _Canvas = canvas; }

        /// <summary>Screen position the focus frame is drawn around.</summary>
        public Point FocusCenter { get; set; }

        public void SetFocus() { _Canvas.Focus(); }

        public void Draw(IGlobeContext g)
        {
            Point p = _Canvas.PointToClient(FocusCenter);
            g.Graphics.DrawRectangle(g.GetSharedPen(1), p.X - 10, p.Y - 10, 20, 20);
        }
    }

    [Flags]
    public enum CursorFeature
    {
        None = 0,
        CursorEdging = 1
    }

    /// <summary>The suite's cursors and the features of the pointing device the host reports.</summary>
    public class CursorManager
    {
        public static CursorManager Instance { get; } = new CursorManager();

        public Cursor ViewCursor { get { return Cursors.Cross; } }

        public CursorFeature Features { get; set; }

        public bool HasFeature(CursorFeature feature) { return (Features & feature) == feature; }

        public void CursorShowing(bool show)
        {
            if (show) Cursor.Show(); else Cursor.Hide();
        }
    }

    public interface IViewHandler
    {
        bool MouseMove(object sender, MouseEventArgs e);
        bool MouseDown(object sender, MouseEventArgs e);
        bool MouseUp(object sender, MouseEventArgs e);
        Rectangle CursorClippingRectangle();
    }

    /// <summary>A named view with the interaction handler that takes its mouse events.</summary>
    public class AppView
    {
        public AppView(string name) { Name = name; }
        public string Name { get; }
        public InteractionHandler InteractionHandler { get; set; }
    }

    /// <summary>A stack of views on a canvas; mouse events go to the top view's handler.</summary>
    public class ViewHandler : IViewHandler
    {
        readonly Canvas _Canvas;
        readonly Stack<AppView> _Views = new Stack<AppView>();

        public ViewHandler(Canvas canvas) { _Canvas = canvas; }

        public InteractionHandler CurrentInteractionHandler
        {
            get { return _Views.Count > 0 ? _Views.Peek().InteractionHandler : null; }
        }

        public void Push(AppView view)
        {
            _Views.Push(view);
            if (view.InteractionHandler != null) view.InteractionHandler.SetCanvas(_Canvas);
        }

        public AppView Pop() { return _Views.Pop(); }

        public bool MouseMove(object sender, MouseEventArgs e) { InteractionHandler h = CurrentInteractionHandler; return h != null && h.MouseMove(sender, e); }
        public bool MouseDown(object sender, MouseEventArgs e) { InteractionHandler h = CurrentInteractionHandler; return h != null && h.MouseDown(sender, e); }
        public bool MouseUp(object sender, MouseEventArgs e) { InteractionHandler h = CurrentInteractionHandler; return h != null && h.MouseUp(sender, e); }

        public Rectangle CursorClippingRectangle() { return _Canvas.RectangleToScreen(_Canvas.ClientRectangle); }
    }

    /// <summary>What the host and the interaction handlers call on a map canvas.</summary>
    public interface IMapCanvas
    {
        IViewHandler ViewHandler { get; }
        string SettingsID { get; set; }
        void RegisterEvents();
        void UnregisterEvents();
        void CleanUp();
        void GetBestFit(Rectangle zoomFrame, out GlobePoint center, out double factor);
        object Implementation { get; set; }
        ChartDetail Detail { get; set; }
        IChartSettings Settings { get; }
        void SetDepthUnits(DepthUnits units);
        string DepthUnitLabel { get; }
        double Resolution { get; }
        void SetCursor(Cursor cursor);
        void SetView(double scale, GlobePoint center, Angle azimuth);
        bool GMDSSAreas { get; set; }
        bool SARStations { get; set; }
        bool Terrain { get; set; }
    }

    /// <summary>
    /// A chart canvas: layers drawn in order, pens and brushes from the chart palette, pan and zoom
    /// parameters, an update timer and the view handler that takes its mouse events.
    /// </summary>
    public abstract class Canvas : UserControl
    {
        public const double MinimumScale = 5000;
        public const double MaximumScale = 200000000;

        readonly List<Layer> _Layers = new List<Layer>();
        readonly Timer _UpdateTimer = new Timer();
        ViewHandler _ViewHandler;
        double _MapScale = 1000000;

        protected PenSet _PenSet;
        protected BrushSet _BrushSet;

        protected Canvas()
        {
            InitToolSets();
            ControlShape = new CanvasControl(this);
            _UpdateTimer.Tick += delegate { UpdateCanvas(); };
        }

        public PenSet PenSet { get { return _PenSet; } }
        public BrushSet BrushSet { get { return _BrushSet; } }

        /// <summary>The pane that hosts the canvas.</summary>
        public PaneBaseControl PaneBaseForm { get; set; }

        public double PanFactor { get; set; }
        public int PanRepeatInterval { get; set; }
        public int PanZoneSize { get; set; }
        public double ZoomFactor { get; set; }

        /// <summary>Milliseconds between UpdateCanvas calls; 0 stops the timer.</summary>
        public int UpdateInterval
        {
            get { return _UpdateTimer.Enabled ? _UpdateTimer.Interval : 0; }
            set
            {
                _UpdateTimer.Enabled = false;
                if (value > 0)
                {
                    _UpdateTimer.Interval = value;
                    _UpdateTimer.Enabled = true;
                }
            }
        }

        public ViewHandler ViewHandler { get { return _ViewHandler; } }
        public void SetViewHandler(ViewHandler viewHandler) { _ViewHandler = viewHandler; }

        public IShape ControlShape { get; }

        public IList<Layer> Layers { get { return _Layers.AsReadOnly(); } }
        public Layer TopLayer { get { return _Layers.Count > 0 ? _Layers[_Layers.Count - 1] : null; } }

        public void Add(Layer layer) { _Layers.Add(layer); }
        public Layer GetLayer(string name) { return _Layers.Find(l => l.Name == name); }

        protected void DrawLayers(IGlobeContext g)
        {
            foreach (Layer layer in _Layers.ToArray()) layer.Draw(g);
        }

        protected virtual void InitToolSets() { }

        /// <summary>Recolours the pens and brushes from the current chart palette, then redraws.</summary>
        public void SetPalette()
        {
            _PenSet.SetPalette();
            _BrushSet.SetPalette();
            Redraw();
        }

        protected virtual void UpdateCanvas() { }

        public abstract GlobePoint Center { get; set; }
        public abstract Angle Azimuth { get; set; }
        public abstract Rectangle VisibleRectangle { get; }
        public abstract void Pan(CanvasArea direction);

        public virtual double MapScale { get { return _MapScale; } set { _MapScale = value; } }

        /// <summary>A canvas without a chart engine has no projection.</summary>
        public virtual IGlobeContext GetContext() { return null; }

        public virtual double Resolution { get { return 0; } }

        public virtual void Redraw() { Invalidate(); }

        public virtual void HasResized() { Redraw(); }

        public virtual void SetCursor(Cursor cursor) { Cursor = cursor; }

        public virtual void SetView(double scale, GlobePoint center, Angle azimuth)
        {
            MapScale = scale;
            Center = center;
            Azimuth = azimuth;
        }

        public Point GetCanvasCenter() { return new Point(Width / 2, Height / 2); }

        /// <summary>The pan zones the point lies in: within PanZoneSize of an edge.</summary>
        public CanvasArea GetPanArea(Point p)
        {
            CanvasArea area = CanvasArea.None;
            if (p.Y < PanZoneSize) area |= CanvasArea.North;
            else if (p.Y >= Height - PanZoneSize) area |= CanvasArea.South;
            if (p.X < PanZoneSize) area |= CanvasArea.West;
            else if (p.X >= Width - PanZoneSize) area |= CanvasArea.East;
            return area;
        }

        /// <summary>Centres on the point, then divides the scale by the factor within the limits.</summary>
        public virtual void Zoom(double factor, Point zoomCenter)
        {
            Center = GetContext().ToGlobe(zoomCenter);
            MapScale = Math.Max(MinimumScale, Math.Min(MaximumScale, MapScale / factor));
            Redraw();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _UpdateTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
