/*
 * Shows weather data on a chart map hosted in an ActiveX geo control, which owns navigation and
 * drawing while this canvas adds weather overlays on top. When the control raises SelfDraw, the
 * map area, each weather overlay, the palettes and the layers are drawn into an offscreen bitmap,
 * which is then copied onto the control's device context. Mouse events from the control are turned
 * from geographic positions into device points and passed to the view handler. Scale, center and
 * vessel go to the control through a read-modify-write of its parameter block, so values a call
 * does not set are kept.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.Applications.Weather
{
	public class CMapWeatherCanvas : WeatherCanvas
	{
		WeatherGlobeContext _GdiCMap;
		AxCMGeoCtlLib.AxCMapGeoControl axGeoCtl;
		CMGeoCtlLib.ICMapGeoControl2 axGeoCtl2;
		CMGeoCtlLib.CMapCM93Manager _CM93Manager;
		System.ComponentModel.Container components = null;
		bool _Disposed = false;
		System.Globalization.CultureInfo Language = new System.Globalization.CultureInfo("en", false);
		Point _PaletteLocation;

		/// <summary>
		/// implementation must be a CMapCM93Manager or the cast throws; InitializeComponent has to
		/// run first, because axGeoCtl is created there and the COM interface, context and settings
		/// are all taken from it.
		/// </summary>
		public CMapWeatherCanvas(string viewName, object implementation) : base(viewName)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_CM93Manager = (CMGeoCtlLib.CMapCM93Manager)implementation;
			axGeoCtl2 = (CMGeoCtlLib.ICMapGeoControl2)axGeoCtl.GetOcx();

			_GdiCMap = new WeatherGlobeContext(this, axGeoCtl, null);
			_Settings = new WeatherSettings(this, axGeoCtl);
		}

        public override void CleanUp()
        {
            base.CleanUp();
        }

		#region implementation of IChart
		public override Torrimex.Obdatra.SharedLocalModules.IChartSettings Settings
		{
			get {return _Settings;}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            // The flag makes a second Dispose call do nothing, and the event handlers check it so
            // that drawing and mouse input stop once teardown has begun.
            if (!_Disposed)
            {
                _Disposed = true;
                _IsValid = false;
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                _CM93Manager = null;

                if (_Settings != null)
                {
                    _Settings.Dispose();
                    _Settings = null;
                }
                if (_GdiCMap != null)
                {
                    _GdiCMap.Dispose();
                    _GdiCMap = null;
                }
                // The COM interface is released before the ActiveX host is disposed, since it was
                // obtained from that host's OCX; an OCX that is no COM object has nothing to release.
                if (axGeoCtl2 != null)
                {
                    if (Marshal.IsComObject(axGeoCtl2)) Marshal.ReleaseComObject(axGeoCtl2);
                    axGeoCtl2 = null;
                }
                if (axGeoCtl != null)
                {
                    if (!axGeoCtl.IsDisposed)
                    {
                        axGeoCtl.Dispose();
                    }
                    axGeoCtl = null;
                }
                base.Dispose(disposing);
            }
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			axGeoCtl = new AxCMGeoCtlLib.AxCMapGeoControl();
			((System.ComponentModel.ISupportInitialize)(axGeoCtl)).BeginInit();
			this.SuspendLayout();
			// 
			// axGeoCtl
			// 
			axGeoCtl.Dock = System.Windows.Forms.DockStyle.Fill;
			axGeoCtl.Enabled = true;
			axGeoCtl.Location = new System.Drawing.Point(0, 0);
			axGeoCtl.Name = "axGeoCtl";
			axGeoCtl.Size = new System.Drawing.Size(496, 352);
			axGeoCtl.TabIndex = 1;
            axGeoCtl.Padding = new Padding(0);
            axGeoCtl.Margin = new Padding(0);
			// 
			// CMapWeatherCanvas
			// 
			this.BackColor =  Color.FromArgb(224, 224, 224);
			this.Controls.Add(axGeoCtl);
			this.Name = "CMapWeatherCanvas";
			this.Size = new System.Drawing.Size(496, 352);
			((System.ComponentModel.ISupportInitialize)(axGeoCtl)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            // Any failure to subscribe is swallowed, so the canvas still works without mouse or
            // self-draw events.
            try
            {
                axGeoCtl.MouseAction += new AxCMGeoCtlLib._ICMapGeoControlEvents_MouseActionEventHandler(this.axGeoCtl_MouseAction);
                axGeoCtl.SelfDraw += new AxCMGeoCtlLib._ICMapGeoControlEvents_SelfDrawEventHandler(this.axGeoCtl_SelfDraw);
            }
            catch (Exception) { };
        }

        public override void UnregisterEvents()
        {
            base.UnregisterEvents();
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            axGeoCtl.MouseAction -= new AxCMGeoCtlLib._ICMapGeoControlEvents_MouseActionEventHandler(this.axGeoCtl_MouseAction);
            axGeoCtl.SelfDraw -= new AxCMGeoCtlLib._ICMapGeoControlEvents_SelfDrawEventHandler(this.axGeoCtl_SelfDraw);
        }

		private void axGeoCtl_MouseAction(object sender, AxCMGeoCtlLib._ICMapGeoControlEvents_MouseActionEvent e)
		{
            if (_Disposed)
            {
                return;
            }

			// The position comes from the control's geographic point, not from window pixels, and
			// is mapped back to device coordinates through the shared context, so the view handler
			// gets the same coordinates that ToDev gives for drawing.
			GlobePoint g = new GlobePoint(Angle.Nrm(e.nGeoPointFi), Angle.Nrm(e.nGeoPointLa)).Unshifted();

			Point p = GetContext().ToDev(g);

			int flags = ((e.nFlags & 0x00000011)==0)? 0: 1;

			MouseEventArgs args = new MouseEventArgs(MouseButtons, flags, p.X, p.Y, 0);

			// The event is marked handled before dispatch, even for messages the switch below
			// ignores.
			e.bHandled = 1;

			switch (e.uMsg)
			{
				case 0x0200: ViewHandler.MouseMove(this, args); break;  // WM_MOUSEMOVE
				case 0x0201: ViewHandler.MouseDown(this, args); break;  // WM_LBUTTONDOWN
				case 0x0202: ViewHandler.MouseUp(this, args); break; // WM_LBUTTONUP
			}
		}

		private void DrawMapArea(Graphics graphics, IGlobeContext g, Rectangle rec)
		{
			if (!IsMapAreaVisible)
				return;

			// The context's pen and brush are saved and restored, so later drawing through the
			// same context is unaffected; drawing errors here are swallowed.
			IGraphicsSettings state = g.Save();
			try
			{
				g.Pen = g.GetSharedPen(29);
				g.Brush = g.GetSharedBrush(30);

				graphics.DrawRectangle(g.Pen, rec);
				graphics.FillRectangle(g.Brush, rec);

			}
			catch
			{
			}
			finally
			{
				g.Restore(state);
			}
		}

		private Point GetPaletteLocation()
		{
			return new Point();
		}

		private void axGeoCtl_SelfDraw(object sender, AxCMGeoCtlLib._ICMapGeoControlEvents_SelfDrawEvent e)
		{
			// A zero memory DC means there is nothing to draw into.
			if (e.hdcMem != 0 && !_Disposed)
			{
				Bitmap bitmap = new Bitmap(Width, Height);
				Graphics bitGraphics = Graphics.FromImage(bitmap);

				Rectangle bitRect = new Rectangle(0, 0, Width, Height);
				// The negative height makes DrawImage flip the bitmap vertically. For a 496x352
				// canvas the rectangle starts at (-246, 174) and spans down to y = -178, so the
				// image sits around the device origin.
				Rectangle windowRect = new Rectangle(2 - Width / 2, Height / 2 - 2, Width, -Height);

				lock(this)
				{
					try
					{
						IGlobeContext context = GetContext();
						bitGraphics.SmoothingMode = SmoothingMode.AntiAlias;
						context.Graphics = bitGraphics;

						Rectangle rect = GetActiveMapView();
						rect.Intersect(ClientRectangle);
						// Palettes are stacked from this point near the bottom-left corner; each
						// overlay gets it by ref and may move it on for the next one.
						_PaletteLocation = new System.Drawing.Point(15, this.ClientRectangle.Height - 10);

                        DrawMapArea(bitGraphics, context, rect);

						List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
						if (observers != null)
						{
							foreach (IWeatherObserver observer in observers)
							{
								IWeatherOverlayProcessor overlay = observer as IWeatherOverlayProcessor;

								if (overlay != null)
									overlay.Draw(bitGraphics);
							}
						}
						// Palettes are drawn in a second pass, after every overlay, so no
						// overlay's data covers a palette.
						if (observers != null)
						{
							foreach(IWeatherObserver observer in observers)
							{
								IWeatherOverlayProcessor overlay = observer as IWeatherOverlayProcessor;

								if (overlay != null)
									overlay.DrawPalette(bitGraphics, ref _PaletteLocation);
							}
						}

						DrawLayers(context);
					}
					finally
					{
						// The finally block copies the bitmap even when drawing throws, and
						// disposes both Graphics objects and the bitmap.
						Graphics g = Graphics.FromHdc((IntPtr)e.hdcMem);
						g.DrawImage(bitmap, windowRect, bitRect, GraphicsUnit.Pixel);
						g.Dispose();
						bitGraphics.Dispose();
						bitmap.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// If the vessel is on screen, the result lies between the vessel and the canvas center, at
		/// vessel + (center - vessel) / factor. With center (248,176), vessel (100,76) and factor 2
		/// that is (174,126). If the vessel is off screen, the canvas center is returned.
		/// </summary>
		public Point GetZoomCenter(double factor)
		{
			Point p0 = GetCanvasCenter();
			Point p1 = GetContext().ToDev(SharedModuleManager.VoyageHandler.Position);

			if (ClientRectangle.Contains(p1))
			{
				double xOffset = (p0.X - p1.X);
				double yOffset = (p0.Y - p1.Y);

				return new Point(p1.X + Convert.ToInt32(xOffset/factor), p1.Y + Convert.ToInt32(yOffset/factor));
			}

			return p0;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// when clearing invalid regions we do not want to paint over anything.
		}

		#region IChart Members

		/// <summary>
		/// The hosted control is invalidated instead of this canvas, because OnPaint here draws
		/// nothing.
		/// </summary>
		public override void Redraw()
		{
			if (axGeoCtl != null) axGeoCtl.Invalidate();	
		}

		public object GetOcx()
		{
			return axGeoCtl.GetOcx();
		}

		public override IGlobeContext GetContext()
        {
            // The size is refreshed on every call, so ToDev and ToGlobe always use the current
            // canvas size.
            _GdiCMap.Size = Size;
            return _GdiCMap;
        }

        public override double Resolution
        {
            get
            {
                // The control's resolution property is divided by the current scale, read fresh
                // from the control.
                return axGeoCtl.get_Property(CMGeoCtlLib.tagGC_PROPERTY.GC_RESOLUTION) / MapScale;
            }
        }

		public override void SetCursor(Cursor cursor)
		{
			base.SetCursor(cursor);

			axGeoCtl.set_Property(CMGeoCtlLib.tagGC_PROPERTY.GC_CURSOR_HANDLE, cursor.Handle.ToInt32());
		}

        /// <summary>
        /// Reads all five values in one call; callers change one or two and write the block back
        /// whole.
        /// </summary>
        CMapWeatherCanvas.Params GetParameters()
        {
            CMapWeatherCanvas.Params p;
            
            axGeoCtl.GetParams(out p.Scale, out p.La, out p.Fi, out p.Azimuth, out p.DataScale);
            return p;
        }

		protected override System.Drawing.Size PanChart(CanvasArea direction)
		{
			if (direction == CanvasArea.Center || direction == CanvasArea.None)
				return System.Drawing.Size.Empty;

			// Each step moves the center by a fraction of the half-size. With PanFactor 0.25 on a
			// 496x352 canvas, a north-east pan gives dy = -88 and dx = 124, a new center of
			// (370,86) after the 1.5 offset and truncation, and a return value of Size(124,-88).
			double factor = PanFactor * 2; /* Increase factor due to non-accurate coords returned from CMap */
			double cx = Width / 2.0;
			double cy = Height / 2.0;
			double dx = 0, dy = 0;

			// North is tested before South, and West before East, so if both flags of a pair are
			// set, North or West wins.
			if ((direction & CanvasArea.North) != 0)
			{
				dy = factor * -cy;
			}
			else if ((direction & CanvasArea.South) != 0)
			{
				dy = factor * +cy;
			}
			cy += dy;

			if ((direction & CanvasArea.West) != 0)
			{
				dx = factor * -cx;
			}
			else if ((direction & CanvasArea.East) != 0)
			{
				dx = factor * +cx;
			}
			cx += dx;
			
			Point newCenter = new Point((int)(cx - 1.5), (int)(cy - 1.5));

			Center = GetContext().ToGlobe(newCenter);
			return new System.Drawing.Size(Convert.ToInt32(dx), Convert.ToInt32(dy));
		}

        public override void SetView(double scale, GlobePoint center, Angle azimuth)
        {
            if (axGeoCtl != null)
            {
                // The center is shifted into the control's convention before it is written; scale
                // and azimuth come from the caller, and only DataScale is kept from the control.
                center = center.Shifted();
                CMapWeatherCanvas.Params p = GetParameters();
                axGeoCtl.PutParams(scale, center.LonDeg, center.LatDeg, azimuth.InDeg, p.DataScale);
            }
        }

        protected override GlobePoint CenterChart
		{
			get
			{
				CMapWeatherCanvas.Params p = GetParameters();
                // Unshifted reverses the Shifted conversion applied when writing, so a value read
                // here matches what SetView and the setter were given.
                return new GlobePoint(Angle.Nrm(p.Fi), Angle.Nrm(p.La)).Unshifted();
			}
			set
			{
                if (axGeoCtl != null)
                {
                    GlobePoint c = value.Shifted();
                    CMapWeatherCanvas.Params p = GetParameters();
					// Setting the center also resets the control's azimuth to zero, which matches
					// the fixed Azimuth below.
					axGeoCtl.PutParams(p.Scale, c.LonDeg, c.LatDeg, 0, p.DataScale);
				}
			}
		}

		[System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
		public override Angle Azimuth
		{
			// The azimuth is always zero and assigning one has no effect.
			get {return Angle.Zero;}
			set
			{
			}
		}

		[System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
		public override double MapScale
		{
			get {return GetParameters().Scale;}
			set
			{
				if (axGeoCtl != null)
				{
					CMapWeatherCanvas.Params p = GetParameters();
					// Only the scale changes; position, azimuth and DataScale are written back as
					// read.
					axGeoCtl.PutParams(value, p.La, p.Fi, p.Azimuth, p.DataScale);
				}
			}
		}

		public override object Implementation
		{
			get {return GetOcx();}
			set
			{
				// The old control is only removed from Controls, not disposed. The new one takes
				// its place, and the COM interface, context and settings follow it.
				Controls.Remove(axGeoCtl);
				axGeoCtl = (AxCMGeoCtlLib.AxCMapGeoControl)value;
				Controls.Add(axGeoCtl);
				axGeoCtl2 = (CMGeoCtlLib.ICMapGeoControl2)axGeoCtl.GetOcx();
				_GdiCMap = new WeatherGlobeContext(this, axGeoCtl, null);
				_Settings = new WeatherSettings(this, axGeoCtl);
			}
		}

		public override void SetDepthUnits(DepthUnits units)
		{
			switch (units)
			{
				case DepthUnits.Feet:
					_DepthUnitLabel = LT.Get("depth_ft");
					break;
				case DepthUnits.Meters:
				// Meters and any unlisted unit both get the meters label.
				default:
					_DepthUnitLabel = LT.Get("depth_mtr");
					break;
				case DepthUnits.Fathoms:
					_DepthUnitLabel = LT.Get("depth_fa");
					break;
			}
		}

		public override ChartDetail Detail
		{
			get
			{
				int detail;
				string reserved;
				// The display level is stored per view name in the CM93 manager; the reserved
				// output is discarded, and the setter passes null for it.
				_CM93Manager.GetDisplay(ViewName, out detail, out reserved);
				return (ChartDetail)detail;
			}
			set
			{
				_CM93Manager.PutDisplay(ViewName, (int)value, null);
			}
		}

		protected override void SetVessel(GlobePoint pos, Vector vec)
		{
			axGeoCtl.PutVesselCenter(pos.LonDeg, pos.LatDeg, vec.Course.InDeg, vec.Speed.InKnots);
		}

		protected override void SetLayerVisibility(int layerID, bool enable)
		{
			try
			{
				string layerName = "MAX Pro";
				// Enabling passes the layer id in the last array with an empty array before it;
				// disabling swaps the two. A failure is only logged as a warning, and the layer's
				// visibility stays as it was.
				if (enable)
					axGeoCtl2.ModifySupplementarySectionsList(layerName, new int[0], new int[] { layerID });
				else
					axGeoCtl2.ModifySupplementarySectionsList(layerName, new int[] { layerID }, new int[0]);
			}
			catch
			{
				Torrimex.Obdatra.Logging.TraceLogFilter.Default.WriteLine(System.Diagnostics.TraceLevel.Warning, "ModifySupplementarySectionsList failed");
			}
		}
		#endregion

		public override string ToString()
		{
			return "Weather("+ViewName+")";
		}

        /// <summary>
        /// The field order follows the out parameters of GetParams.
        /// </summary>
        struct Params
        {
            public double Scale;
            public int La;
            public int Fi;
            public int Azimuth;
            public int DataScale;
        }
    }
}
