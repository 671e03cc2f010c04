// Stand-in for the suite's canvas interaction handlers (Torrimex.Obdatra.UICanvas): the handler base
// bound to a canvas, the cascading handler, panning in the pan zones and zooming to a dragged frame.
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Geo;

namespace Torrimex.Obdatra.UICanvas
{
    /// <summary>Takes a canvas's mouse events; each returns true when it handled the event.</summary>
    public class InteractionHandler
    {
        readonly bool _SetsViewCursor;

        public InteractionHandler() : this(true) { }

        /// <param name="setsViewCursor">whether binding the handler puts the view cursor on the canvas</param>
        public InteractionHandler(bool setsViewCursor) { _SetsViewCursor = setsViewCursor; }

        public Canvas Canvas { get; private set; }

        public void SetCanvas(Canvas canvas)
        {
            Canvas = canvas;
            if (_SetsViewCursor) canvas.SetCursor(CursorManager.Instance.ViewCursor);
            Initialize();
        }

        /// <summary>Runs each time the handler is bound to a canvas.</summary>
        protected virtual void Initialize() { }

        public GlobePoint CursorPosition() { return Canvas.GetContext().Cursor(); }

        public virtual bool MouseDown(object sender, MouseEventArgs ev) { return false; }
        public virtual bool MouseMove(object sender, MouseEventArgs ev) { return false; }
        public virtual bool MouseUp(object sender, MouseEventArgs ev) { return false; }
    }

    /// <summary>Presses in a pan zone pan that way, repeating every PanRepeatInterval until release.</summary>
    public class PanIH : InteractionHandler
    {
        readonly Timer _Repeat = new Timer();
        CanvasArea _Area = CanvasArea.None;

        public PanIH()
        {
            _Repeat.Tick += delegate { PanOnce(); };
        }

        void PanOnce()
        {
            Canvas.Pan(_Area);
            Canvas.Redraw();
        }

        public override bool MouseDown(object sender, MouseEventArgs ev)
        {
            _Area = Canvas.GetPanArea(ev.Location);
            if (_Area == CanvasArea.None) return false;
            PanOnce();
            if (Canvas.PanRepeatInterval > 0)
            {
                _Repeat.Interval = Canvas.PanRepeatInterval;
                _Repeat.Start();
            }
            return true;
        }

        public override bool MouseMove(object sender, MouseEventArgs ev) { return _Area != CanvasArea.None; }

        public override bool MouseUp(object sender, MouseEventArgs ev)
        {
            _Repeat.Stop();
            bool panning = _Area != CanvasArea.None;
            _Area = CanvasArea.None;
            return panning;
        }
    }

    public enum FrameMode { Zoom }

    /// <summary>The rectangle dragged on the canvas, drawn with its palette pen and brush.</summary>
    public class ZoomFrame : IShape
    {
        readonly Canvas _Canvas;
        readonly bool _Filled;
        PenSet _PenSet;
        BrushSet _BrushSet;
        int _PenIndex, _BrushIndex;
        Point _Start, _End;

        public ZoomFrame(Canvas canvas, FrameMode mode, bool filled)
        {
            _Canvas = canvas;
            _Filled = filled;
        }

        /// <summary>Frames smaller than this many pixels each way are clicks, not frames.</summary>
        public int Minimum { get; set; }

        public bool Active { get; private set; }

        public Rectangle Bounds
        {
            get { return Rectangle.FromLTRB(Math.Min(_Start.X, _End.X), Math.Min(_Start.Y, _End.Y), Math.Max(_Start.X, _End.X), Math.Max(_Start.Y, _End.Y)); }
        }

        public void SetPalette(PenSet pens, int penIndex, BrushSet brushes, int brushIndex)
        {
            _PenSet = pens;
            _PenIndex = penIndex;
            _BrushSet = brushes;
            _BrushIndex = brushIndex;
        }

        public void Begin(Point p)
        {
            _Start = _End = p;
            Active = true;
            _Canvas.TopLayer.Add(this);
        }

        public void Extend(Point p) { _End = p; }

        public Rectangle End(Point p)
        {
            _End = p;
            Active = false;
            _Canvas.TopLayer.Remove(this);
            return Bounds;
        }

        public bool BelowMinimum { get { return Bounds.Width < Minimum && Bounds.Height < Minimum; } }

        public void Draw(IGlobeContext g)
        {
            if (_Filled && _BrushSet != null)
            {
                using (Brush b = new SolidBrush(Color.FromArgb(60, ((SolidBrush)_BrushSet[_BrushIndex]).Color)))
                    g.Graphics.FillRectangle(b, Bounds);
            }
            g.Graphics.DrawRectangle(_PenSet != null ? _PenSet[_PenIndex] : Pens.Black, Bounds);
        }
    }

    /// <summary>
    /// Dragging a frame zooms to it: on release, unless the frame is below Minimum, the map canvas's
    /// best fit gives centre and factor. A plain click is left to the next handler.
    /// </summary>
    public class ZoomIH : InteractionHandler
    {
        protected ZoomFrame _Frame;

        protected override void Initialize()
        {
            _Frame = new ZoomFrame(Canvas, FrameMode.Zoom, true);
            _Frame.SetPalette(Canvas.PenSet, 4, Canvas.BrushSet, 4);
        }

        public override bool MouseDown(object sender, MouseEventArgs ev)
        {
            _Frame.Begin(ev.Location);
            return false;
        }

        public override bool MouseMove(object sender, MouseEventArgs ev)
        {
            if (!_Frame.Active) return false;
            _Frame.Extend(ev.Location);
            Canvas.Redraw();
            return !_Frame.BelowMinimum;
        }

        public override bool MouseUp(object sender, MouseEventArgs ev)
        {
            if (!_Frame.Active) return false;
            Rectangle frame = _Frame.End(ev.Location);
            if (_Frame.BelowMinimum) return false;

            GlobePoint center;
            double factor;
            ((IMapCanvas)Canvas).GetBestFit(frame, out center, out factor);
            Canvas.Zoom(factor, Canvas.GetContext().ToDev(center));
            return true;
        }
    }
}

namespace Torrimex.Obdatra.UICanvas.InteractionHandlers
{
    /// <summary>Offers each mouse event to its handlers in order, until one handles it.</summary>
    public class CascadingIH : InteractionHandler
    {
        readonly InteractionHandler[] _Handlers;
        readonly bool _FirstHandlerOnly;

        /// <param name="firstHandlerOnly">stop at the first handler that handles an event</param>
        public CascadingIH(InteractionHandler[] handlers, bool firstHandlerOnly)
        {
            _Handlers = handlers;
            _FirstHandlerOnly = firstHandlerOnly;
        }

        protected override void Initialize()
        {
            foreach (InteractionHandler h in _Handlers) h.SetCanvas(Canvas);
        }

        bool Offer(Func<InteractionHandler, bool> handle)
        {
            bool handled = false;
            foreach (InteractionHandler h in _Handlers)
            {
                handled |= handle(h);
                if (handled && _FirstHandlerOnly) break;
            }
            return handled;
        }

        public override bool MouseDown(object sender, MouseEventArgs ev) { return Offer(h => h.MouseDown(sender, ev)); }
        public override bool MouseMove(object sender, MouseEventArgs ev) { return Offer(h => h.MouseMove(sender, ev)); }
        public override bool MouseUp(object sender, MouseEventArgs ev) { return Offer(h => h.MouseUp(sender, ev)); }
    }
}
