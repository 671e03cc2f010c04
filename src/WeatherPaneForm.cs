/*
 * Hosts the weather chart canvas in a pane. The constructor builds and docks the canvas and
 * subscribes to the event mediator, InitiateCanvas initialises it and attaches it to the shared
 * chart handler, and Dispose reverses these steps. Overlay toggles go through
 * WeatherOverlayEnabled, which waits until the background worker is idle and then starts it; the
 * worker marshals onto the UI thread to set the canvas flag, and its completion refreshes the
 * status bar and the overlay settings button. The status controller is created lazily and shared
 * by cursor and overlay updates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.Configuration;
using Torrimex.Obdatra.UICanvas;
using Torrimex.Obdatra.SharedUI;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.SharedLocalModules.WeatherCommon;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Canvas;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.Location;
using Torrimex.Obdatra.Common.Settings;

namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// Summary description for WeatherPaneForm.
    /// </summary>
    public sealed class WeatherPaneForm : Torrimex.Obdatra.Applications.Common.PaneBaseControl
    {
        /// <summary>
        /// Packs an overlay and its on/off state into one object, because RunWorkerAsync takes a
        /// single argument that DoWork reads back from e.Argument.
        /// </summary>
        private class WeatherOverlayEnabledStruct
        {
            public WeatherOverlayEnum Overlay;
            public bool Enabled;

            public WeatherOverlayEnabledStruct(WeatherOverlayEnum overlay, bool enabled)
            {
                this.Overlay = overlay;
                this.Enabled = enabled;
            }

        }

        /// <summary>
        /// Created in the constructor; Dispose detaches it from the chart handler and then sets it
        /// to null.
        /// </summary>
        public CMapWeatherCanvas _Canvas;

        internal Torrimex.Obdatra.UICanvas.Canvas Canvas
        {
            get { return _Canvas; }
        }

        /// <summary>
        /// Needs the canvas built by the constructor; DeliverPaneChild calls it before the
        /// controller exists.
        /// </summary>
        public void InitiateCanvas()
        {
            _Canvas.Init();
            AttachCanvas();            
            // The canvas and the pane share the cursor manager's view cursor.
            this._Canvas.Cursor = this.Cursor = Torrimex.Obdatra.UICanvas.CursorManager.Instance.ViewCursor;
            // Switched off only after Init and attach, so the weather view starts without these
            // chart features.
            _Canvas.GMDSSAreas = false;
            _Canvas.SARStations = false;
            _Canvas.Terrain = false;                 
        }

        public StatusBarPanel pnlOverlayName;
        public StatusBarPanel pnlCursorPosition;
        InfoStatusBar _InfoBar;

        /// <summary>
        /// Creates the status controller on demand, so cursor updates work even if they arrive
        /// before InitiateStatusController has run.
        /// </summary>
        public void UpdateCursorPosition(GlobePoint pos)
        {
            if (_StatusController == null)
            {
                InitiateStatusController();
            }
            _StatusController.UpdateCursorPosition(pos);
        }

        public void UpdateOverlayStatusInfo()
        {
            if (_StatusController == null)
            {
                InitiateStatusController();
            }
            _StatusController.UpdateOverlayStatusBarInfo();
        }

        /// <summary>
        /// The tabbed controller for the information overlay on the chart.
        /// </summary>
        WeatherOverlayInfoController _StatusController;
        /// <summary>
        /// Later calls keep the existing controller. It uses _Canvas and _InfoBar, both set during
        /// construction.
        /// </summary>
        public void InitiateStatusController()
        {
            if (_StatusController == null)
            {
                _StatusController = new WeatherOverlayInfoController(_Canvas, _InfoBar);
                _StatusController.Init();
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Serialises overlay changes; its handlers are hooked in InitializeComponent and unhooked
        /// in Dispose.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private WeatherApplication _WeatherApp;

        public WeatherPaneForm(WeatherApplication app)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this._WeatherApp = app;
            _Canvas = new CMapWeatherCanvas("WV1", SharedModuleManager.ChartHandler.Implementation);
            _Canvas.Dock = DockStyle.Fill;
            pnlPane.Controls.Add(_Canvas);
            // Index 0 is the front of the z-order, which WinForms docks last, so the filled canvas
            // takes only the space left by the bars and borders.
            this.pnlPane.Controls.SetChildIndex(_Canvas, 0);
            _Canvas.PaneBaseForm = this;

            // Matched by the Unsubscribe call in Dispose.
            EventMediator.EventMediatorFacade.Subscribe(this, true);
        }

        #region attach, detach

        /// <summary>
        /// DetachCanvas undoes this registration with the shared chart handler.
        /// </summary>
        private void AttachCanvas()
        {
            //ensures the chart and app are in sync - outlines drawn too for instance
            SharedModuleManager.ChartHandler.Attach(_Canvas, string.Empty);
        }

        private void DetachCanvas()
        {
            // Skips the detach when the canvas is gone or reports itself invalid.
            if (_Canvas == null || !_Canvas.IsValid)
            {
                return;
            }
            SharedModuleManager.ChartHandler.Detach(_Canvas);
        }

        #endregion attach, detach

        #region methods

        /// <summary>
        /// Flips the flag on each call rather than setting it; BoatSymbolForWeather reads it on
        /// every draw.
        /// </summary>
        public override void ShowBoat()
        {
            _Canvas.ShowBoat = !_Canvas.ShowBoat;
        }

        #endregion methods

        protected override void RefreshTheme()
        {               
            base.RefreshTheme();

            // Bright is the fallback for any theme name not matched below, and Dim maps to the
            // Twilight palette.
            ChartPalette palette = ChartPalette.Bright;
            switch (this.CurrentTheme.Name)
            {
                case "Bright":
                    palette = ChartPalette.Bright;
                    break;

                case "Normal":
                    palette = ChartPalette.Normal;
                    break;

                case "Dim":
                    palette = ChartPalette.Twilight;
                    break;

                default:
                    break;
            }
            // The palette goes to the shared chart handler first, then SetPalette is called on the
            // canvas.
            SharedModuleManager.ChartHandler.ChartPalette = palette;         
            _Canvas.SetPalette();
            // Screens wider than 800 pixels get wider panels: a 1024-wide screen gives 425 and
            // 320, while an 800-wide one gets 340 and 246, the same as the initial layout.
            int[] widths = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > 800 ? new int[2] { 425, 320 } : new int[2] { 340, 246 };
            // This colours the menu panel and sizes the two status panels, and the next lines
            // colour the info bar itself.
            SetInfoBarAppearance(_currentTheme.GetColor("StatusBarForeColor"), _currentTheme.GetColor("StatusBarBackColor"), _currentTheme.GetFont("StatusBarFont"), widths);
            _InfoBar.ForeColor = _currentTheme.GetColor("StatusBarForeColor");
            _InfoBar.BackColor = _currentTheme.GetColor("StatusBarBackColor");
            _InfoBar.Font = _currentTheme.GetFont("StatusBarFont");

        }


        /// <summary>
        /// Expects at least two widths: the first for the overlay name panel and the second for the
        /// cursor position panel.
        /// </summary>
        public void SetInfoBarAppearance(Color foreColor, Color backColor, Font textFont, int[] widths)
        {
            pnlMenus.ForeColor = foreColor;
            pnlMenus.BackColor = backColor;
            pnlMenus.Font = textFont;
            pnlOverlayName.Width = widths[0];
            pnlCursorPosition.Width = widths[1];
        }

        /// <summary>
        /// Returns true when the base class handled the key; otherwise it zooms here and returns
        /// false. Subtract zooms by the reciprocal of ZoomFactor and Add by ZoomFactor itself, so a
        /// factor of 2 gives 0.5 and 2. Any other key keeps the factor at 1.0 and still calls Zoom.
        /// </summary>
        public override bool ZoomEvent(Keys keyCode)
        {
            if (!base.ZoomEvent(keyCode))
            {
                double zfactor = 1.0;
                switch (keyCode)
                {
                    case Keys.Subtract:
                        zfactor = 1 / _Canvas.ZoomFactor;
                        break;
                    case Keys.Add:
                        zfactor = _Canvas.ZoomFactor;
                        break;
                }

                Point p = System.Drawing.Point.Empty;

                // With the boat shown, the canvas picks a centre for the given factor; otherwise
                // the zoom keeps the canvas centre.
                if (_Canvas.ShowBoat)
                {
                    p = _Canvas.GetZoomCenter(zfactor);
                }
                else
                {
                    p = _Canvas.GetCanvasCenter();
                }
                _Canvas.Zoom(zfactor, p);
                return false;
            }
            return true;
        }

        public override bool CacheThisPane
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the base class handled the key. Arrow keys pan one step in their
        /// direction and redraw, and other keys return false without redrawing.
        /// </summary>
        public override bool PanEvent(Keys keyCode)
        {
            if (!base.PanEvent(keyCode))
            {
                switch (keyCode)
                {
                    case Keys.Up:
                        _Canvas.Pan(CanvasArea.N);
                        break;
                    case Keys.Down:
                        _Canvas.Pan(CanvasArea.S);
                        break;
                    case Keys.Left:
                        _Canvas.Pan(CanvasArea.W);
                        break;
                    case Keys.Right:
                        _Canvas.Pan(CanvasArea.E);
                        break;
                    default:
                        return false;
                }

                _Canvas.Redraw();
                return false;
            }
            return true;
        }

        private void RefreshZoom()
        {
        }

        private void RefreshPerspective()
        {

        }

        protected override void OnSizeChanged(EventArgs e)
        {            
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Releases in order: worker handlers, controller, mediator subscription, canvas, status
        /// controller, components, then the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (backgroundWorker1 != null)
                {
                    // Removing through a new delegate works because delegates compare equal by
                    // target and method.
                    backgroundWorker1.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
                    backgroundWorker1.DoWork -= new DoWorkEventHandler(this.backgroundWorker1_DoWork);
                }

                if (base.Controller != null)
                {
                    base.Controller.Dispose();
                }
                EventMediator.EventMediatorFacade.Unsubscribe(this);

                if (_Canvas != null)
                {
                    // Must run before the field is cleared, because DetachCanvas reads _Canvas.
                    DetachCanvas();
                    _Canvas = null; 
                }

                if (_StatusController != null)
                {
                    _StatusController.Dispose();
                    _StatusController = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this._InfoBar = new Torrimex.Obdatra.Common.UI.InfoStatusBar();
            this.pnlCursorPosition = new System.Windows.Forms.StatusBarPanel();
            this.pnlOverlayName = new System.Windows.Forms.StatusBarPanel();
            this.pnlPane.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCursorPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlOverlayName)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlPane
            // 
            this.pnlPane.Controls.Add(this._InfoBar);
            this.pnlPane.Name = "pnlPane";
            this.pnlPane.Size = new System.Drawing.Size(592, 624);
            this.pnlPane.Controls.SetChildIndex(this.pnlMenus, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderRight, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderTop, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderBottom, 0);
            this.pnlPane.Controls.SetChildIndex(this.pnlBorderLeft, 0);
            this.pnlPane.Controls.SetChildIndex(this._InfoBar, 0);
            // 
            // pnlBorderLeft
            // 
            this.pnlBorderLeft.Size = new System.Drawing.Size(4, 616);
            // 
            // pnlBorderRight
            // 
            this.pnlBorderRight.Location = new System.Drawing.Point(588, 0);
            this.pnlBorderRight.Size = new System.Drawing.Size(4, 624);
            // 
            // pnlBorderTop
            // 
            this.pnlBorderTop.Size = new System.Drawing.Size(588, 4);
            // 
            // pnlBorderBottom
            // 
            this.pnlBorderBottom.Location = new System.Drawing.Point(0, 620);
            this.pnlBorderBottom.Size = new System.Drawing.Size(588, 4);
            // 
            // _InfoBar
            // 
            this._InfoBar.BorderColor = System.Drawing.Color.White;
            this._InfoBar.Dock = System.Windows.Forms.DockStyle.Top;
            this._InfoBar.Font = new System.Drawing.Font("NewsGoth BT", 10F, System.Drawing.FontStyle.Bold);
            this._InfoBar.LineAlignment = System.Drawing.StringAlignment.Near;
            this._InfoBar.Location = new System.Drawing.Point(4, 4);
            this._InfoBar.Name = "_InfoBar";
            this._InfoBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.pnlOverlayName,
            this.pnlCursorPosition});
            this._InfoBar.ShowPanels = true;
            this._InfoBar.Size = new System.Drawing.Size(584, 26);
            this._InfoBar.SizingGrip = false;
            this._InfoBar.StringAlignment = System.Drawing.StringAlignment.Near;
            this._InfoBar.StringFormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            this._InfoBar.StringTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._InfoBar.TabIndex = 11;
            // 
            // pnlOverlayName
            // 
            this.pnlOverlayName.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;          
            this.pnlOverlayName.Width = 340;
            // 
            // pnlCursorPosition
            // 
            this.pnlCursorPosition.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.pnlCursorPosition.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;            
            this.pnlCursorPosition.Width = 246;
            // 
            // WeatherPaneForm
            // 
            this.Name = "WeatherPaneForm";
            this._HelpProvider.SetShowHelp(this, false);
            this.Size = new System.Drawing.Size(592, 624);
            this.pnlPane.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlOverlayName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCursorPosition)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Closes any open dialog and pumps pending messages before the change starts, until a
        /// change still running has completed, as RunWorkerAsync throws while the worker is busy.
        /// </summary>
        public void WeatherOverlayEnabled(WeatherOverlayEnum overlay, bool enabled)
        {
            CloseDialog();
            do
            {
                Application.DoEvents();
            } while (this.backgroundWorker1.IsBusy);

            WeatherOverlayEnabledStruct arg = new WeatherOverlayEnabledStruct(overlay, enabled);
            this.backgroundWorker1.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Runs on a worker thread and sets the canvas properties on the UI thread, which owns the
        /// canvas. Any overlay value not listed here turns off every overlay.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread. Invoke re-runs this handler synchronously on the UI
            // thread that owns the canvas, and the return stops the worker thread from running the
            // body again. Because Invoke blocks, the canvas flag is set before RunWorkerCompleted
            // is raised.
            if (this.InvokeRequired)
            {
                this.Invoke(new DoWorkEventHandler(backgroundWorker1_DoWork), sender, e);
                return;
            }

            WeatherOverlayEnabledStruct arg = e.Argument as WeatherOverlayEnabledStruct;

            if (arg == null)
            {
                // An exception here passes back through Invoke to the worker, which hands it to
                // RunWorkerCompleted in e.Error.
                throw new ArgumentException();
            }

            switch (arg.Overlay)
            {                
                case WeatherOverlayEnum.CanadianRadar:
                    this._Canvas.CanadianRadarOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.EchoTops:
                    this._Canvas.EchoTopsOverlayEnable = arg.Enabled;
                    break;                
                case WeatherOverlayEnum.NORAD:
                    this._Canvas.NoradOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.WaterTemp:
                    this._Canvas.WaterTempOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.WaveHeights:
                    this._Canvas.WaveHeightsOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.WindsForecasts:
                    this._Canvas.WindsForcastOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.Barometrical:
                    this._Canvas.BarometricalOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.Lightning:
                    this._Canvas.LightningOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.Storm:
                    this._Canvas.StormOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.CityForecasts:
                    this._Canvas.CityForecastsOverlayEnable = arg.Enabled;
                    break;
                case WeatherOverlayEnum.Observation:
                    this._Canvas.ObservationOverlayEnable = arg.Enabled;
                    break;
                default:
                    this._Canvas.DisableAll();
                    break;
            }  
        }

        /// <summary>
        /// Turns the main panel's overlay settings button on or off from the controller and then
        /// re-initialises the quick combos button. It returns quietly if the button is missing or
        /// the controller is not a WeatherController.
        /// </summary>
        public void UpdateOverlaySettingsButtonState()
        {
            MultiButton b = ApplicationMenu.GetButton("MainPanel", "btnGoOverlaySettingsPanel");
            if (b == null)
            {
                return;
            }
            WeatherController c = Controller as WeatherController;
            if (c == null)
            {
                return;
            }
            b.State = c.OverlaySettingsIsAvailable() ? ButtonState.On : ButtonState.Off;
            c.InitQuickCombosBtn();
        }

        /// <summary>
        /// Raised after each overlay change so the status bar and the settings button match the new
        /// overlay set.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unlike UpdateOverlayStatusInfo, this does not create the status controller, so
            // InitiateStatusController must already have run.
            this._StatusController.UpdateOverlayStatusBarInfo();
            UpdateOverlaySettingsButtonState();
        }

        public override void PaneHasResized()
        {
            // Passes pane resizes on to the canvas.
            _Canvas.HasResized();
        }

        public override void AppUIModeChanged(Torrimex.Obdatra.SharedLocalModules.UIMode newMode)
        {
            // Operation mode counts as menu mode, and focus goes back to the current menu panel's
            // last focused control. In any other mode the canvas control shape gets focus.
            bool menuMode = (UIMode.Operation == newMode);
            this.SetMenuMode(menuMode);

            if (menuMode)
            {
                _PaneFocusManager.SetFocus(_ApplicationMenu.CurrentPanel.LastFocus);
            }
            else
            {
                IFocusable frame = _Canvas.ControlShape as IFocusable;
                _PaneFocusManager.SetFocus(frame);
            }
        }

        /// <summary>
        /// Only acts when the cursor manager has the cursor-edging feature. Entering menu mode
        /// frees the cursor clip and removes the control shape from the top layer; leaving it clips
        /// the cursor to the canvas and adds the shape back.
        /// </summary>
        private void SetMenuMode(bool menuMode)
        {
            //NOTE: special code for Laptops for dismissing menus - swapping touch cursor
            if (CursorManager.Instance.HasFeature(CursorFeature.CursorEdging))
            {
                Cursor.Clip = menuMode ? Rectangle.Empty : _Canvas.ViewHandler.CursorClippingRectangle();

                IShape controlShape = _Canvas.ControlShape;

                if (controlShape != null)
                {
                    Layer l = _Canvas.TopLayer;

                    if (menuMode)
                    {
                        l.Remove(controlShape);
                    }
                    else
                    {
                        CanvasControl s = controlShape as CanvasControl;
                        // Re-centres the shape on the current cursor position before it is shown
                        // again.
                        s.FocusCenter = Cursor.Position;
                        l.Add(controlShape);
                    }
                    // With a control shape the system cursor stays hidden in both modes; without
                    // one, the cursor shows only outside menu mode.
                    CursorManager.Instance.CursorShowing(false);
                    _Canvas.Redraw();
                }
                else
                {
                    this.Cursor = CursorManager.Instance.ViewCursor;
                    CursorManager.Instance.CursorShowing(!menuMode);
                }
            }
        }

        public override Torrimex.Obdatra.UICanvas.Canvas GetCanvas()
        {
            return _Canvas;
        }

        protected override bool ShowsMainMenu()
        {
            // True only on the main panel with no subpanel open.
            return ApplicationMenu.CurrentPanel.Name == "MainPanel" && 
                !_ApplicationMenu.HasSubpanel;
        }
    }
}
