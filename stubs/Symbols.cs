// Stand-in for the suite's shared chart symbols (Torrimex.Obdatra.SharedUI): the boat, its predictor
// line and the position marker, drawn at the context's device position.
using System;
using System.Drawing;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.UICanvas;

namespace Torrimex.Obdatra.SharedUI
{
    /// <summary>A cross in a filled circle at a position.</summary>
    public class PositionMarker : IShape
    {
        readonly int _CrossPenIndex, _FillIndex, _CirclePenIndex;
        protected GlobePoint _Pos;

        public PositionMarker(int crossPenIndex, int fillIndex, int circlePenIndex, GlobePoint pos)
        {
            _CrossPenIndex = crossPenIndex;
            _FillIndex = fillIndex;
            _CirclePenIndex = circlePenIndex;
            _Pos = pos;
        }

        public GlobePoint Position { get { return _Pos; } }

        public virtual void Move(GlobePoint pos) { _Pos = pos; }

        public virtual void Draw(IGlobeContext g)
        {
            Point p = g.ToDev(_Pos);
            Rectangle circle = new Rectangle(p.X - 6, p.Y - 6, 12, 12);
            g.Graphics.FillEllipse(g.GetSharedBrush(_FillIndex), circle);
            g.Graphics.DrawEllipse(g.GetSharedPen(_CirclePenIndex), circle);
            Pen cross = g.GetSharedPen(_CrossPenIndex);
            g.Graphics.DrawLine(cross, p.X - 9, p.Y, p.X + 9, p.Y);
            g.Graphics.DrawLine(cross, p.X, p.Y - 9, p.X, p.Y + 9);
        }
    }

    /// <summary>The line the vessel covers in the next six minutes, with a mark for each minute.</summary>
    public class PredictorSymbol
    {
        const int Minutes = 6;
        readonly int _LinePenIndex, _MarkPenIndex;

        public PredictorSymbol(Canvas canvas, int linePenIndex, int markPenIndex)
        {
            _LinePenIndex = linePenIndex;
            _MarkPenIndex = markPenIndex;
        }

        public bool MinuteMarks { get; set; }

        public virtual void DrawSymbol(IGlobeContext g, GlobePoint pos, Vector ground)
        {
            double metresPerMinute = ground.Speed.InMetresPerSecond * 60;
            Point start = g.ToDev(pos);
            Point end = g.ToDev(pos.Moved(ground.Course, metresPerMinute * Minutes));
            g.Graphics.DrawLine(g.GetSharedPen(_LinePenIndex), start, end);
            if (!MinuteMarks) return;
            for (int i = 1; i < Minutes; i++)
            {
                Point m = g.ToDev(pos.Moved(ground.Course, metresPerMinute * i));
                g.Graphics.DrawEllipse(g.GetSharedPen(_MarkPenIndex), m.X - 2, m.Y - 2, 4, 4);
            }
        }
    }

    /// <summary>The vessel at the voyage position, pointing along its course over ground.</summary>
    public class BoatSymbol : IShape
    {
        readonly PredictorSymbol _Predictor;

        public BoatSymbol(Canvas canvas, PredictorSymbol predictor) { _Predictor = predictor; }

        public void Draw(IGlobeContext g)
        {
            VoyageHandler voyage = SharedModuleManager.VoyageHandler;
            DrawSymbol(g, voyage.Position, voyage.GroundVector, voyage.WaterVector);
        }

        public virtual void DrawSymbol(IGlobeContext g, GlobePoint pos, Vector? ground, Vector? water)
        {
            Point p = g.ToDev(pos);
            double course = ground.HasValue ? ground.Value.Course.InRad : 0;
            PointF[] hull = { new PointF(0, -14), new PointF(6, 8), new PointF(-6, 8) };
            for (int i = 0; i < hull.Length; i++)
            {
                double x = hull[i].X, y = hull[i].Y;
                hull[i] = new PointF((float)(p.X + x * Math.Cos(course) - y * Math.Sin(course)), (float)(p.Y + x * Math.Sin(course) + y * Math.Cos(course)));
            }
            g.Graphics.FillPolygon(g.GetSharedBrush(15), hull);
            if (ground.HasValue) _Predictor.DrawSymbol(g, pos, ground.Value);
        }
    }
}
