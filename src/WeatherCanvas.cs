/*
 * Runs the weather map view. It decides which weather overlay processors are on, how opaque they
 * are and which quick combo is applied, and keeps that state in a LocalWeatherSettings object that
 * is saved through the weather handler's settings manager. Pan, zoom, resize and recentre changes
 * are passed on to each observer that is an IWeatherOverlayProcessor. Init must run first: it
 * builds four layers, loads settings, applies the canvas parameters, creates the overlays from the
 * saved flags, builds statistics and then applies any saved quick combo. Most setters store a
 * value in _LocalSettings, push it to the processors with the matching product ID, save and
 * redraw.
 */
using Torrimex.Obdatra.UICanvas;

namespace Torrimex.Obdatra.Applications.Weather
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.Geo;
    using Torrimex.Obdatra.SharedLocalModules;
    using Torrimex.Obdatra.SharedUI;
    using Torrimex.Obdatra.Diag;
    using Torrimex.Obdatra.Applications.Theme;
    using Navsuite.Configuration;
    using TraceListenerUtilities;
    using Torrimex.Toolkit.Collections;
    using NavSdk;
    using Torrimex.Obdatra.UICanvas.Graphics;
    using Torrimex.Obdatra.SharedLocalModules.WeatherCommon;
    using WeatherCommon = Torrimex.Obdatra.SharedLocalModules.WeatherCommon;



    public class WeatherCanvas : UICanvas.Canvas, IWeatherSettings, IMapCanvas
    {
        /// <summary>
        /// Reusable search that matches shapes by the type PositionMarker. GetPositionMarker runs
        /// it over the CursorPosition layer and takes the first hit.
        /// </summary>
        private Layer.ISearch _SearchPositionMarker = new Layer.TypeSearch(typeof(PositionMarker));
        private string _SettingsID;
        /// <summary>
        /// The constructor replaces this value with its argument, and ViewName exposes the result.
        /// </summary>
        private string _ViewName = "View1"; // Is used for custom colours in graphical cache

        /// <summary>
        /// True while the view follows the own vessel. Pan clears it, and setting it to true
        /// recentres through Vessel.
        /// </summary>
        private bool _ShowBoat;
        /// <summary>
        /// Holds the per-user overlay flags, opacity, display switches and quick-combo list.
        /// LoadSettings fills it in place through a ref call, and SaveSettings writes the whole
        /// object back.
        /// </summary>
        private LocalWeatherSettings _LocalSettings = new LocalWeatherSettings();

        /// <summary>
        /// These three fields only record the last value given to GMDSSAreas, SARStations and
        /// Terrain. The visible change itself goes through SetLayerVisibility.
        /// </summary>
        private bool _GMDSSAreas;
        private bool _SARStations;
        private bool _Terrain;

        /// <summary>
        /// Starts true and is not changed in this class. It is protected, so subclasses can clear
        /// it.
        /// </summary>
        protected bool _IsValid = true;

        /// <summary>
        /// Init dereferences this without a null check, so it must be assigned before Init is
        /// called.
        /// </summary>
        protected WeatherSettings _Settings;
        /// <summary>
        /// Created by CreateStatistics during Init and disposed by CleanUp. Calling CleanUp before
        /// Init dereferences null unless a subclass has set it.
        /// </summary>
        protected Torrimex.Obdatra.SharedLocalModules.WeatherStatistics _Statistics;

        /// <summary>
        /// Forty palette entries, one for each index from 0 to 39, and each value is 1000 plus its
        /// index. InitToolSets builds both the pen set and the brush set from this array and then
        /// adjusts pens by these same indexes, so reordering entries changes which pen each
        /// adjustment hits.
        /// </summary>
        private int[] _colors = new int[40] {
                                            1000, //WorkingBackground = 0
                                            1001, //MapFrame = 1
                                            1002, //RoutePlanLegs = 2
                                            1003, //RoutePlanText = 3
                                            1004, //AISTarget = 4
                                            1005, //RPTADotted = 5
                                            1006, //RPTALinedWidth3 = 6
                                            1007, //PositionReportVectors = 7
                                            1008, //PositionReportPlotLines = 8
                                            1009, //PositionReport15MinMarkers = 9
                                            1010, //PositionReport10MinMarkers = 10
                                            1011, //PositionReport5MinMarkers = 11
                                            1012, //PositionReport1MinMarkers = 12
                                            1013, //PositionReportPredictor = 13
                                            1014, //NoChartDataMessage = 14
                                            1015, //VesselSymbol = 15
                                            1016, //MapReferences = 16
                                            1017, //BlackStrong = 17
                                            1018, //WhiteStrong = 18
                                            1019, //RedBrushStrong = 19
                                            1020, //SelectedShadowBorder = 20
                                            1021, //RouteLine = 21
                                            1022, //Ruler = 22
                                            1023, //CPAVector = 23
                                            1024, //WayPoint = 24
                                            1025, //MapUnderline = 25
                                            1026, //VesselVectors = 26
                                            1027, //OnlineRP = 27
                                            1028, //OnlineStar = 28
                                            1029, //MapZoomHandles = 29
                                            1030, //SimControl = 30
                                            1031, //SimSlider = 31
                                            1032, //SimCurrentPosTarget = 32
                                            1033, //OverlayBlue = 33
                                            1034, //OverlayBrown = 34
                                            1035, //OverlayBlack = 35
                                            1036, //OverlayBlueLine = 36
                                            1037, //OverlayBrownLine = 37
                                            1038, //OverlayRedTransp = 38
                                            1039}; //BlackTransp = 39

        /// <summary>
        /// Converts the weather handler's MapTop and MapBottom corners to device points through the
        /// drawing context and spans a rectangle between them. For example, corners that map to
        /// (10, 20) and (310, 220) give Rectangle(10, 20, 300, 200).
        /// </summary>
        protected System.Drawing.Rectangle GetActiveMapView()
        {
            Point upperLeft = this.GetContext().ToDev(SharedModuleManager.WeatherHandler.MapTop);
            Point bottomRight = this.GetContext().ToDev(SharedModuleManager.WeatherHandler.MapBottom);

            int width = bottomRight.X - upperLeft.X;
            int height = bottomRight.Y - upperLeft.Y;

            return new Rectangle(upperLeft.X, upperLeft.Y, width, height);
        }

        /// <summary>
        /// Computed afresh on each read; nothing is cached.
        /// </summary>
        public Rectangle ActiveMapView
        {
            get
            {
                return GetActiveMapView();
            }
        }


        #region Constructor
        /// <summary>
        /// Stores the view name and sets a starting size of 100 by 100. Layers, settings and
        /// overlays are not built until Init runs.
        /// </summary>
        public WeatherCanvas(String view)
        {
            _ViewName = view;
            this.Size = new Size(100, 100);
        }
        #endregion Constructor


        public bool IsValid
        {
            get
            {
                //Has this chart got any hope to get some data?
                return _IsValid;
            }
        }

        /// <summary>
        /// The factory creates every overlay for this canvas. Then each WeatherOverlayEnum value
        /// enables or disables the processors for its product ID from the loaded flags, so
        /// LoadSettings must have run. Front maps to ID 0 and always reports active, so processors
        /// with ID 0 start enabled. Each EnableOverlay call also refreshes the pane status and
        /// redraws.
        /// </summary>
        private void CreateWeatherOverlays()
        {
            WeatherOverlaysFactory.CreateAll(this);
            foreach (WeatherCommon.WeatherOverlayEnum type in Enum.GetValues(typeof(WeatherCommon.WeatherOverlayEnum)))
            {
                EnableOverlay(GetNavPIDFromEnum(type), GetOverlayActiveState(type));
            }
        }

        /// <summary>
        /// Returns null when the CursorPosition layer is missing. The layer is looked up by the
        /// same enum name that SetUpLayers gave it, so the two must stay in step.
        /// </summary>
        private IShape GetPositionMarker()
        {
            Layer posLayer = GetLayer(WeatherCanvasLayersEnum.CursorPosition.ToString());
            if (posLayer != null)
            {
                return posLayer.FindFirst(_SearchPositionMarker);
            }
            return null;
        }

        /// <summary>
        /// The update interval and the Enabled flag are cleared before the statistics are disposed
        /// and the processors are destroyed.
        /// </summary>
        public virtual void CleanUp()
        {
            UpdateInterval = 0;
            Enabled = false;
            _Statistics.Dispose();
            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {
                // The predicate accepts every observer. Observers that are not overlay processors
                // fail the as-cast in the action and are left alone.
                DoActionPerItems<IWeatherObserver>.Execute(observers,
                    delegate(IWeatherObserver o) { return true; },
                    delegate(IWeatherObserver o)
                    {
                        IWeatherOverlayProcessor wop = o as IWeatherOverlayProcessor;
                        if (wop != null) WeatherOverlaysFactory.Destroy(wop);
                    }
                );
            }
        }

        /// <summary>
        /// Builds a product ID array in step with the observer list: slot i holds observer i's
        /// WeatherProductID. Slots for observers that are not processors keep the enum default 0,
        /// so [processor A, plain observer, processor B] gives [A's ID, 0, B's ID]. A missing
        /// observer list throws ApplicationException, which stops Init before the quick combos are
        /// applied.
        /// </summary>
        void CreateStatistics()
        {
            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers == null) throw new ApplicationException("No weather observers are created");
            NavSdk.NavPID[] wop_ids = new NavSdk.NavPID[observers.Count];
            for (int i = 0; i < observers.Count; i++)
            {
                IWeatherOverlayProcessor proc = observers[i] as IWeatherOverlayProcessor;
                if (proc != null)
                {
                    wop_ids[i] = proc.WeatherProductID;
                }
            }
            _Statistics = new WeatherStatistics(wop_ids);
        }

        #region Vessel
        /// <summary>
        /// Sets the centre to the voyage handler's position and tells each overlay processor to
        /// recenter. In this class the Center setter has no lasting effect, because CenterChart
        /// ignores assignments; a subclass override of CenterChart makes the move stick.
        /// </summary>
        private void Vessel()
        {
            this.Center = SharedModuleManager.VoyageHandler.Position;

            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {


                foreach (IWeatherObserver ow in observers)
                {
                    IWeatherOverlayProcessor wop = ow as IWeatherOverlayProcessor;
                    if (wop != null)
                    {
                        wop.Recenter();
                    }
                }
            }
        }
        #endregion

        // Helper function starts here --

        #region ApplyOpacity (helper)
        private void ApplyOpacity(IWeatherOverlayProcessor wop, float opacity)
        {
            // Disabled processors keep their old transparency. EnableOverlay re-applies the
            // current opacity when they are switched on.
            if (wop != null && wop.Enable)
            {
                wop.Transparency = opacity;
            }
        }
        #endregion

        #region EnableOverlay (helper)
        /// <summary>
        /// Switches every processor whose WeatherProductID equals id, so processors that share an
        /// ID change together and an id with no match changes nothing. Enabling also re-applies
        /// opacity, which disabled processors did not receive. UpdateOverlayStatus runs even when
        /// nothing matched, so every call redraws.
        /// </summary>
        private void EnableOverlay(NavPID id, bool enabled)
        {
            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {
                foreach (IWeatherObserver ow in observers)
                {
                    IWeatherOverlayProcessor wop = ow as IWeatherOverlayProcessor;
                    if (wop != null && wop.WeatherProductID == id)
                    {
                        wop.Enable = enabled;

                        if (enabled)
                        {
                            ApplyOverlaySettings(wop);
                        }

                    }
                }
            }
            UpdateOverlayStatus();
        }
        #endregion



        #region ApplyOverlaySettings (helper)
        /// <summary>
        /// The divisor is 255 + 255 / 255.0f = 256.0f, so opacity 0 gives 0, 128 gives 0.5 and 255
        /// gives 0.99609375. The transparency never reaches 1.
        /// </summary>
        private void ApplyOverlaySettings(IWeatherOverlayProcessor wop)
        {
            // Apply opacity ..

            float opacity = _LocalSettings.Opacity / (byte.MaxValue + byte.MaxValue / 255.0f);
            ApplyOpacity(wop, opacity);
        }
        #endregion

        #region TransparencyChanged (helper)
        /// <summary>
        /// Recomputes the same opacity / 256 value and offers it to every observer. ApplyOpacity
        /// ignores the null from a non-processor and skips disabled processors.
        /// </summary>
        private void TransparencyChanged()
        {
            // Apply opacity ..
            float opacity = _LocalSettings.Opacity / (byte.MaxValue + byte.MaxValue / 255.0f);
            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {
                foreach (IWeatherObserver w in observers)
                {
                    IWeatherOverlayProcessor wop = w as IWeatherOverlayProcessor;

                    ApplyOpacity(wop, opacity);
                }
            }
        }
        #endregion

        #region ColorsChanged (helper)
        /// <summary>
        /// Each 0–255 channel is divided by the same 256, so 255 becomes 0.99609375. The values are
        /// passed to enabled processors in A, R, G, B order, while the parameters arrive as a1, r1,
        /// g1, b1.
        /// </summary>
        private void ColorsChanged(int a1, int r1, int g1, int b1)
        {

            float R = r1 / (byte.MaxValue + byte.MaxValue / 255.0f);
            float A = a1 / (byte.MaxValue + byte.MaxValue / 255.0f);
            float B = b1 / (byte.MaxValue + byte.MaxValue / 255.0f);
            float G = g1 / (byte.MaxValue + byte.MaxValue / 255.0f);

            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {
                foreach (IWeatherObserver w in observers)
                {

                    IWeatherOverlayProcessor wop = w as IWeatherOverlayProcessor;
                    if (wop != null)
                    {
                        if (wop.Enable)
                        {

                            wop.SetARGBScaling(A, R, G, B);
                        }
                    }
                }
            }
        }
        #endregion

        #region SetUpLayers
        /// <summary>
        /// Adds four named layers in this order: Base with a pan zone, an empty Barometrical layer,
        /// Vessel with the boat symbol and its minute-marked predictor, and CursorPosition with a
        /// marker starting at GlobePoint.Zero. Other methods find layers by these enum names.
        /// </summary>
        private void SetUpLayers()
        {
            Layer basicLayer = new Layer(WeatherCanvasLayersEnum.Base.ToString());
            basicLayer.Add(new PanZone(this, 3));

            this.Add(basicLayer);

            Layer barometricalOverlayLayer = new Layer(WeatherCanvasLayersEnum.Barometrical.ToString());
            this.Add(barometricalOverlayLayer);

            Layer vesselLayer = new Layer(WeatherCanvasLayersEnum.Vessel.ToString());
            PredictorSymbol boatPredictor = new PredictorSymbolForWeather(this);
            boatPredictor.MinuteMarks = true;

            vesselLayer.Add(new BoatSymbolForWeather(this, boatPredictor));
            this.Add(vesselLayer);

            Layer positionLayer = new Layer(WeatherCanvasLayersEnum.CursorPosition.ToString());
            WeatherPositionMarkerSymbol posMarker = new WeatherPositionMarkerSymbol(1, 0, 2, GlobePoint.Zero);
            positionLayer.Add(posMarker);
            this.Add(positionLayer);
        }
        #endregion

        // Helper functions end here --

        protected override void InitToolSets()
        {
            // Builds pens and brushes from the 40-entry table and applies the base palette before
            // any tweak, so the tweaks act on the pens as they stand after SetPalette. The indexes
            // follow the labels in _colors: 1 MapFrame, 18 WhiteStrong, 19 RedBrushStrong, 22
            // Ruler, 20 SelectedShadowBorder and 21 RouteLine.
            this._PenSet = new UICanvas.PenSet(_colors);
            this._BrushSet = new UICanvas.BrushSet(_colors);



            base.SetPalette();

            // Avoid ugly fishing lines
            this._PenSet[1].Width = 3;
            Pen pen = _PenSet[18];
            pen.Width = 3f;
            pen.LineJoin = LineJoin.Round;
            pen = _PenSet[19];
            pen.Width = 3f;
            pen.LineJoin = LineJoin.Bevel;
            pen = _PenSet[22];
            pen.Width = 4f;
            pen.LineJoin = LineJoin.Bevel;
            pen = _PenSet[20];
            pen.Width = 3f;
            pen = _PenSet[21];
            pen.Width = 3f;

            //Current position
            pen = PenSet[31];
            pen.Width = 1.0f;


            // Index 39 is labelled BlackTransp and index 32 SimCurrentPosTarget in _colors. Their
            // start caps differ, round here and square below.
            pen = PenSet[39];
            pen.Width = 1.0f;
            pen.StartCap = LineCap.Round;

            pen = PenSet[32];
            pen.Width = 2.0f;
            pen.StartCap = LineCap.Square;

        }
        #region UpdateOverlayStatus (helper)
        /// <summary>
        /// Refreshes the overlay status on the host pane when the canvas sits in a WeatherPaneForm,
        /// then redraws in either case. EnableOverlay, UpdateCanvas and UpdateCursorPosition all
        /// end here.
        /// </summary>
        private void UpdateOverlayStatus()
        {
            WeatherPaneForm wpf = this.PaneBaseForm as WeatherPaneForm;
            if (wpf != null)
            {
                wpf.UpdateOverlayStatusInfo();
            }
            Redraw();
        }
        #endregion
        /// <summary>
        /// Canvas update hook. Every canvas update also refreshes the pane's overlay status and
        /// redraws.
        /// </summary>
        protected override void UpdateCanvas()
        {
            UpdateOverlayStatus();
        }

        /// <summary>
        /// In this class the centre is always GlobePoint.Zero and assignments are dropped. Center,
        /// Pan and Vessel all depend on this property, so a subclass overrides it to hold a real
        /// centre.
        /// </summary>
        protected virtual GlobePoint CenterChart
        {
            get
            {
                return GlobePoint.Zero;
            }
            set
            {
            }
        }

        protected virtual void SetVessel(GlobePoint pos, Vector vec)
        {
        }

        /// <summary>
        /// Receives the fixed layer IDs that GMDSSAreas, SARStations and Terrain pass in. The body
        /// is empty here.
        /// </summary>
        protected virtual void SetLayerVisibility(int layerID, bool enable)
        {
        }

        /// <summary>
        /// Empty here. Pan ignores the returned size and judges movement only by comparing Center.
        /// </summary>
        protected virtual Size PanChart(CanvasArea direction)
        {
            return Size.Empty;
        }

        /// <summary>
        /// Does its work only when hosted by a WeatherPaneForm: it moves the marker, passes the
        /// position to the pane and refreshes. Anywhere else even the marker stays put. A missing
        /// marker only skips the move.
        /// </summary>
        protected internal void UpdateCursorPosition(GlobePoint pos)
        {
            WeatherPaneForm weatherPaneForm = this.PaneBaseForm as WeatherPaneForm;
            if (weatherPaneForm != null)
            {
                WeatherPositionMarkerSymbol positionMarker = this.GetPositionMarker() as WeatherPositionMarkerSymbol;
                if (positionMarker != null)
                {
                    positionMarker.Move(pos);
                }
                weatherPaneForm.UpdateCursorPosition(pos);
                this.UpdateCanvas();
            }
        }

        #region Public methods and properties

        #region WeatherSetting
        public WeatherSettings WeatherSetting
        {
            get
            {
                return _Settings;
            }
        }

        /// <summary>
        /// Loads saved values into _LocalSettings by reference. If the manager reports failure, the
        /// object is reset to defaults.
        /// </summary>
        void LoadSettings()
        {
            if (!SharedModuleManager.WeatherHandler.SettingsManager.LoadSettings(ref _LocalSettings))
            {
                _LocalSettings.SetToDefault();
            }
        }

        /// <summary>
        /// Writes the whole _LocalSettings object, not only the changed field. The overlay and
        /// display setters call this after storing their value.
        /// </summary>
        private void SaveSettings()
        {
            SharedModuleManager.WeatherHandler.SettingsManager.SaveSettings(_LocalSettings);
        }
        #endregion

        #region Init (inherited from IWeatherCanvas)
        /// <summary>
        /// The order matters. Layers must exist before anything draws, and settings must be loaded
        /// before the overlays read their flags and opacity. Observers must exist before the
        /// statistics are built, and quick combos run last so a saved combo overrides the
        /// per-overlay flags just applied.
        /// </summary>
        public void Init()
        {
            SetUpLayers();

            LoadSettings();

            // Timing, pan and zoom parameters come from application settings and are set before
            // the map scale and centre are initialised.
            UpdateInterval = AppSettingsHelper.WeatherRedrawParameter;
            PanFactor = AppSettingsHelper.PanFactor;
            PanRepeatInterval = AppSettingsHelper.PanRepeatInterval;
            PanZoneSize = AppSettingsHelper.PanZoneSize;
            ZoomFactor = AppSettingsHelper.ZoomFactor;

            _Settings.ApplyFixedSettings();
            _Settings.InitMapScaleAndCentre();

            CreateWeatherOverlays();
            CreateStatistics();
            CreateQuickCombos();
        }
        #endregion
        #endregion

        #region Overidden methods from Canvas

        /// <summary>
        /// Anchored at the origin and 6 smaller than the control in each direction, so a 100 by 100
        /// canvas gives Rectangle(0, 0, 94, 94).
        /// </summary>
        public override Rectangle VisibleRectangle
        {
            get
            {
                return new Rectangle(0, 0, Width - 6, Height - 6);
            }
        }

        /// <summary>
        /// Both accessors go through CenterChart. The setter returns early when the point is
        /// exactly equal, so an override is not called to store the same centre again.
        /// </summary>
        public override GlobePoint Center
        {
            get
            {
                return CenterChart;
            }
            set
            {
                if( CenterChart.ExactlyEquals( value)) return;
                CenterChart = value;
            }
        }

        /// <summary>
        /// Any pan stops following the vessel. The centre is sampled before and after PanChart, and
        /// processors get Pan() only if it moved. In this class CenterChart is always Zero and
        /// PanChart does nothing, so no processor is notified unless a subclass overrides both.
        /// </summary>
        public override void Pan(CanvasArea direction)
        {
            if (this.ShowBoat)
            {
                this.ShowBoat = false;
            }
            // Do this cause its' not ok to call overlayProcessor.Pan() right after panning.
            GlobePoint old_center = Center;
            PanChart(direction);
            GlobePoint new_center = Center;

            if (!GlobePoint.Equals(old_center, new_center))
            {
                List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
                if (observers != null)
                {
                    foreach (IWeatherObserver ow in observers)
                    {
                        IWeatherOverlayProcessor wop = ow as IWeatherOverlayProcessor;
                        if (wop != null)
                        {
                            wop.Pan();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MapScale is compared exactly before and after the base zoom. Processors get Zoom() only
        /// when the scale changed, so a zoom that leaves the scale as it was sends nothing.
        /// </summary>
        public override void Zoom(double factor, Point zoomCenter)
        {
            double old_scale = MapScale;
            base.Zoom(factor, zoomCenter);
            double new_scale = MapScale;

            if (!old_scale.Equals(new_scale))
            {
                List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
                if (observers != null)
                {
                    foreach (IWeatherObserver ow in observers)
                    {
                        IWeatherOverlayProcessor wop = ow as IWeatherOverlayProcessor;
                        if (wop != null)
                        {
                            wop.Zoom();
                        }
                    }
                }
            }
        }

        #region GMDSS Areas properties
        /// <summary>
        /// Passes a fixed layer ID to SetLayerVisibility before recording the value. The getter
        /// returns the recorded value whether or not an override changed anything.
        /// </summary>
        public bool GMDSSAreas
        {
            get
            {
                return _GMDSSAreas;
            }
            set
            {
                SetLayerVisibility(185, value);
                _GMDSSAreas = value;
            }
        }
        #endregion

        #region SAR Stations properties
        /// <summary>
        /// Same pattern as GMDSSAreas, with its own fixed layer ID.
        /// </summary>
        public bool SARStations
        {
            get
            {
                return _SARStations;
            }
            set
            {
                SetLayerVisibility(186, value);
                _SARStations = value;
            }
        }
        #endregion

        #region 3D Terrain properties
        /// <summary>
        /// Same pattern as GMDSSAreas, with its own fixed layer ID.
        /// </summary>
        public bool Terrain
        {
            get
            {
                return _Terrain;
            }
            set
            {
                SetLayerVisibility(193, value);
                _Terrain = value;
            }
        }
        #endregion

        #region ShowBoat property
        /// <summary>
        /// Setting true recentres on the vessel at once. Setting false only clears the flag and
        /// leaves the view where it is.
        /// </summary>
        public bool ShowBoat
        {
            get
            {
                return _ShowBoat;
            }
            set
            {
                _ShowBoat = value;
                if (value)
                {
                    Vessel();
                }
            }
        }
        #endregion

        #region Azimuth
        /// <summary>
        /// Fixed at zero; assignments are ignored.
        /// </summary>
        public override Angle Azimuth
        {
            get
            {
                return Angle.Zero;
            }
            set
            {
            }
        }
        #endregion

        /// <summary>
        /// Each side of the frame is raised to at least 10 pixels. The factor is the smaller of the
        /// width and height ratios, so the whole frame fits, and the centre is the midpoint of the
        /// enlarged frame converted to globe coordinates. For example, an 800 by 600 canvas with
        /// frame (100, 50, 200, 100) gives factor min(4, 6) = 4 and centre pixel (200, 100). A
        /// zero-size frame at (5, 5) is treated as 10 by 10, giving factor 60 and centre (10, 10).
        /// </summary>
        public void GetBestFit(Rectangle zoomFrame, out GlobePoint center, out double factor)
        {
            const int MinimumSizeinPixels = 10;
            int zoomFrameWidth = Math.Max(zoomFrame.Width, MinimumSizeinPixels);
            int zoomFrameHeight = Math.Max(zoomFrame.Height, MinimumSizeinPixels);
            factor = Math.Min((double)Width / zoomFrameWidth, (double)Height / zoomFrameHeight);
            Point pt = new Point(zoomFrame.X + zoomFrameWidth / 2, zoomFrame.Y + zoomFrameHeight / 2);
            center = GetContext().ToGlobe(pt);
        }

        #endregion

        /// <summary>
        /// Empty hooks for subclasses; this class registers no events, and Implementation reads
        /// null.
        /// </summary>
        public virtual void RegisterEvents()
        {
        }

        public virtual object Implementation
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public virtual void UnregisterEvents()
        {
        }

        public string ViewName
        {
            get
            {
                return _ViewName;
            }
        }

        /// <summary>
        /// The depth, contour, angle and radius setters accept their values and ignore them in this
        /// class.
        /// </summary>
        public virtual void SetShallowContour(Depth depth)
        {
        }

        public virtual void SetSafetyContour(Depth depth)
        {
        }

        public virtual void SetDeepContour(Depth depth)
        {
        }

        public virtual void SetDepthUnits(DepthUnits units)
        {
        }

        public virtual void SetAngleDelay(Angle angle)
        {
        }

        public virtual void SetCenterRadius(double pct)
        {
        }

        public virtual void SetLookAheadRadius(double pct)
        {
        }

        /// <summary>
        /// Not assigned in this class, so DepthUnitLabel reads null unless a subclass sets it.
        /// </summary>
        protected string _DepthUnitLabel;
        public string DepthUnitLabel
        {
            get
            {
                return _DepthUnitLabel;
            }
        }

        /// <summary>
        /// Fixed defaults: the scale state is Absolute, and Settings returns no chart settings
        /// object.
        /// </summary>
        public virtual ScaleState ScaleState
        {
            get
            {
                return ScaleState.Absolute;
            }
        }

        public virtual IChartSettings Settings
        {
            get
            {
                return null;
            }
        }

        #region SettingsID
        public string SettingsID
        {
            get
            {
                return _SettingsID;
            }
            set
            {
                _SettingsID = value;
            }
        }
        #endregion

        /// <summary>
        /// Fixed at DetailAlways; assignments are ignored.
        /// </summary>
        public virtual ChartDetail Detail
        {
            get
            {
                return ChartDetail.DetailAlways;
            }
            set
            {
            }
        }

        #region IWeatherSettings Members
        public void ClearNavObjects()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ShowTrackPoints
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public WeatherCommon.WeatherOverlayEnum ActiveOverlay
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }


        public CoverageEnum Coverage
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public LoopSpeedEnum LoopSpeed
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public DisplayLoopEnum DisplayLoop
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public virtual void SetToDefault()
        {
        }

        virtual public void CopyTo(IWeatherSettings settings)
        {
        }

        /// <summary>
        /// Fixed at SpeedLoopEnumNone; assignments are ignored.
        /// </summary>
        public virtual SpeedLoopEnum SpeedLoop
        {
            get
            {
                return SpeedLoopEnum.SpeedLoopEnumNone;
            }
            set
            {
            }
        }
        #region WeatherQuickCombos
        /// <summary>
        /// WeatherQuickCombos
        /// </summary>
        public virtual List<WeatherQuickCombo> WeatherQuickCombos
        {
            get
            {
                return _LocalSettings.WeatherQuickCombos;
            }
            // Replaces the combo list, re-applies the overlays from the combo value the settings
            // now report, then saves. The getter returns the live list, so changes made to it do
            // not reach the overlays until this setter runs.
            set
            {
                _LocalSettings.WeatherQuickCombos = value;
                InitQuickCombos();
                SaveSettings();

            }
        }
        /// <summary>
        /// SetOverlay calls this, so switching a single overlay by hand leaves no combo marked as
        /// enabled.
        /// </summary>
        void ResetQuickCombos()
        {
            foreach (Torrimex.Obdatra.SharedLocalModules.WeatherQuickCombo wq in _LocalSettings.WeatherQuickCombos)
            {
                wq.Enabled = false;
            }
        }

        /// <summary>
        /// Called by Init. When the settings report no combo value it returns without touching
        /// anything, and the flags restored by CreateWeatherOverlays stay in force. Otherwise it
        /// turns everything off and enables only the listed overlays, updating the local flags
        /// without saving them. For example, "Lightning,Storm," disables all, enables Lightning and
        /// then Storm, and skips the empty entry after the comma.
        /// </summary>
        void CreateQuickCombos()
        {

            string quickComboString = _LocalSettings.GetQuickComboValue();
            if (!string.IsNullOrEmpty(quickComboString))
            {
                DisableAll();

                // The value is a comma-separated list of WeatherOverlayEnum names. Empty entries,
                // such as one left by a trailing comma, are skipped; Enum.Parse throws on any other
                // name that does not match, and that stops the loop part way through.
                string[] Overlays = quickComboString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in Overlays)
                {
                    // Enabling applies opacity and redraws for each name in turn, and the local
                    // flag is set afterwards.
                    WeatherOverlayEnum we = (WeatherOverlayEnum)Enum.Parse(typeof(WeatherOverlayEnum), str);
                    EnableOverlay(GetNavPIDFromEnum(we), true);
                    SetLocalSettingsForOverlay(we, true);
                }


            }
        }

        /// <summary>
        /// Unlike CreateQuickCombos, this calls DisableAll before the empty check, so an empty
        /// combo value switches every overlay off. If Enum.Parse rejects a name, it throws after
        /// the earlier names were already enabled.
        /// </summary>
        private void InitQuickCombos()
        {
            string quickComboString = _LocalSettings.GetQuickComboValue();
            DisableAll();
            if (!string.IsNullOrEmpty(quickComboString))
            {

                string[] Overlays = quickComboString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in Overlays)
                {
                    WeatherOverlayEnum we = (WeatherOverlayEnum)Enum.Parse(typeof(WeatherOverlayEnum), str);
                    EnableOverlay(GetNavPIDFromEnum(we), true);
                    SetLocalSettingsForOverlay(we, true);
                }

            }
        }
        #endregion


        #region Observation - Enable
        /// <summary>
        /// An unchanged value returns at once, with no redraw or save. Otherwise the flag is stored
        /// before SetOverlay, so the save inside SetOverlay includes it. Every overlay enable
        /// property in this class follows this pattern.
        /// </summary>
        public virtual bool ObservationOverlayEnable
        {
            get
            {
                return _LocalSettings.ObservationOverlayEnable;
            }
            set
            {
                if (_LocalSettings.ObservationOverlayEnable == value) return;
                _LocalSettings.ObservationOverlayEnable = value;
                SetOverlay(NavSdk.NavPID.NavPID_Observation, value);

            }
        }
        #endregion

        #region WaterTemp - Enable
        public virtual bool WaterTempOverlayEnable
        {
            get
            {
                return _LocalSettings.WaterTempOverlayEnable;
            }
            set
            {
                if (_LocalSettings.WaterTempOverlayEnable == value) return;
                _LocalSettings.WaterTempOverlayEnable = value;
                SetOverlay(NavPID.NavPID_WaterTemperature, value);

            }
        }
        #endregion

        #region WaveHeights - Enable
        public virtual bool WaveHeightsOverlayEnable
        {
            get
            {
                return _LocalSettings.WaveHeightsOverlayEnable;
            }
            set
            {

                if (_LocalSettings.WaveHeightsOverlayEnable == value) return;
                _LocalSettings.WaveHeightsOverlayEnable = value;
                SetOverlay(NavPID.NavPID_WaveHeights, value);

            }
        }
        #endregion

        /// <summary>
        /// Shared tail of the overlay enable setters. It switches the matching processors (which
        /// redraws), clears every quick combo because the overlay set was changed by hand, and then
        /// saves.
        /// </summary>
        private void SetOverlay(NavPID pid, bool enable)
        {

            EnableOverlay(pid, enable);
            ResetQuickCombos();
            SaveSettings();
        }

        #region WindsForcast - Enable
        public virtual bool WindsForcastOverlayEnable
        {
            get
            {
                return _LocalSettings.WindsForcastOverlayEnable;
            }
            set
            {
                if (_LocalSettings.WindsForcastOverlayEnable == value) return;
                _LocalSettings.WindsForcastOverlayEnable = value;
                SetOverlay(NavPID.NavPID_WindsForecast, value);

            }
        }
        #endregion

        /// <summary>
        /// Turns every overlay type off on both the processors and the local flags, then redraws
        /// once more after the per-type redraws. For Front only processors with ID 0 are affected,
        /// because it has no local flag. Nothing is saved here.
        /// </summary>
        public void DisableAll()
        {
            foreach (WeatherCommon.WeatherOverlayEnum type in Enum.GetValues(typeof(WeatherCommon.WeatherOverlayEnum)))
            {
                EnableOverlay(GetNavPIDFromEnum(type), false);
                SetLocalSettingsForOverlay(type, false);
            }
            Redraw();
        }


        #region Opacity
        /// <summary>
        /// There is no equality check, so every assignment re-applies opacity to enabled
        /// processors, saves and redraws. Disabled processors get the new value when EnableOverlay
        /// next enables them.
        /// </summary>
        public byte Opacity
        {
            get
            {
                return _LocalSettings.Opacity;
            }
            set
            {
                _LocalSettings.Opacity = value;
                this.TransparencyChanged();
                SaveSettings();
                Redraw();
            }
        }
        #endregion

        #region OverlayPaletteVisible
        /// <summary>
        /// This property, IsMapAreaVisible and the front, isobar, pressure-centre and storm display
        /// switches change no processor. Each one stores, saves and redraws, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsOverlayPaletteVisible
        {
            get
            {
                return _LocalSettings.IsOverlayPaletteVisible;
            }
            set
            {
                _LocalSettings.IsOverlayPaletteVisible = value;
                SaveSettings();
                Redraw();
            }
        }
        #endregion

        #region MapFrameVisible
        public bool IsMapAreaVisible
        {
            get
            {
                return _LocalSettings.IsMapAreaVisible;
            }
            set
            {
                _LocalSettings.IsMapAreaVisible = value;
                SaveSettings();
                Redraw();
            }
        }
        #endregion

        #region NoradOverlay - Enable
        public virtual bool NoradOverlayEnable
        {
            get
            {
                return _LocalSettings.NoradOverlayEnable;
            }
            set
            {
                if (_LocalSettings.NoradOverlayEnable == value) return;
                _LocalSettings.NoradOverlayEnable = value;
                SetOverlay(NavPID.NavPID_NOAA, value);
            }
        }
        #endregion

        #region EchoTopsOverlay - Enable
        public virtual bool EchoTopsOverlayEnable
        {
            get
            {
                return _LocalSettings.EchoTopsOverlayEnable;
            }
            set
            {
                if (_LocalSettings.EchoTopsOverlayEnable == value) return;
                _LocalSettings.EchoTopsOverlayEnable = value;
                SetOverlay(NavPID.NavPID_EchoTops, value);
            }
        }
        #endregion

        #region Canadian Radar - Enable
        public bool CanadianRadarOverlayEnable
        {
            get
            {
                return _LocalSettings.CanadianRadarOverlayEnable;
            }
            set
            {
                if (_LocalSettings.CanadianRadarOverlayEnable == value) return;
                _LocalSettings.CanadianRadarOverlayEnable = value;
                SetOverlay(NavPID.NavPID_CanadianRadar, value);
            }
        }
        #endregion

        #region Lightning - Enable

        public bool LightningOverlayEnable
        {
            get
            {
                return _LocalSettings.LightningOverlayEnable;
            }
            set
            {
                if (_LocalSettings.LightningOverlayEnable == value) return;
                _LocalSettings.LightningOverlayEnable = value;
                SetOverlay(NavPID.NavPID_Lightning, value);
            }
        }
        #endregion

        #region Barometrical - Enable

        public bool BarometricalOverlayEnable
        {
            get
            {
                return _LocalSettings.BarometricalOverlayEnable;
            }
            set
            {
                if (_LocalSettings.BarometricalOverlayEnable == value) return;
                _LocalSettings.BarometricalOverlayEnable = value;
                SetOverlay(NavPID.NavPID_Pressure, value);
            }
        }
        #endregion

        #region Front Settings
        /// <summary>
        /// ShowFront
        /// </summary>
        public bool ShowFront
        {
            get
            {
                return _LocalSettings.ShowFront;
            }
            set
            {
                _LocalSettings.ShowFront = value;
                SaveSettings();

                Redraw();
            }
        }
        #endregion

        #region IsoBar Settings
        /// <summary>
        /// IsoBar
        /// </summary>
        public bool ShowIsoBar
        {
            get
            {
                return _LocalSettings.ShowIsoBar;
            }
            set
            {
                _LocalSettings.ShowIsoBar = value;
                SaveSettings();
                Redraw();

            }
        }
        #endregion

        #region ShowPressureCentre Settings
        /// <summary>
        /// ShowPressureCentre
        /// </summary>
        public bool ShowPressureCentre
        {
            get
            {
                return _LocalSettings.ShowPressureCentre;
            }
            set
            {
                _LocalSettings.ShowPressureCentre = value;
                SaveSettings();

                Redraw();
            }
        }
        #endregion

        #region ShowStorm Settings
        /// <summary>
        /// ShowStorm
        /// </summary>
        public bool ShowStorm
        {
            get
            {
                return _LocalSettings.ShowStorm;
            }
            set
            {
                _LocalSettings.ShowStorm = value;
                SaveSettings();

                Redraw();
            }
        }
        #endregion

        /// <summary>
        /// Each overlay processor is told to recenter after a size change, and then the canvas
        /// redraws.
        /// </summary>
        public override void HasResized()
        {
            List<IWeatherObserver> observers = SharedModuleManager.WeatherHandler.Observers;
            if (observers != null)
            {
                foreach (IWeatherObserver ow in observers)
                {
                    IWeatherOverlayProcessor wop = ow as IWeatherOverlayProcessor;
                    if (wop != null)
                    {
                        wop.Recenter();
                    }
                }
            }
            Redraw();
        }

        #region CityForecast - Enable
        public bool CityForecastsOverlayEnable
        {
            get
            {
                return _LocalSettings.CityForecastsOverlayEnable;
            }
            set
            {
                if (_LocalSettings.CityForecastsOverlayEnable == value) return;
                _LocalSettings.CityForecastsOverlayEnable = value;
                SetOverlay(NavPID.NavPID_CityForecasts, value);
            }
        }
        #endregion

        #region Storm - Enable
        public bool StormOverlayEnable
        {
            get
            {
                return _LocalSettings.StormOverlayEnable;
            }
            set
            {
                if (_LocalSettings.StormOverlayEnable == value) return;
                _LocalSettings.StormOverlayEnable = value;
                SetOverlay(NavPID.NavPID_Storm, value);
            }
        }
        #endregion

        public bool ShowStormDetails
        {
            get
            {
                return _LocalSettings.ShowStormDetails;
            }
            set
            {
                _LocalSettings.ShowStormDetails = value;
                SaveSettings();
                Redraw();
            }
        }

        #endregion

        #region WeatherResources
        /// <summary>
        /// Maps an overlay type to the product ID its processors carry. Front and any value not
        /// listed both give 0, so EnableOverlay for them targets processors whose ID is 0.
        /// </summary>
        private NavPID GetNavPIDFromEnum(WeatherCommon.WeatherOverlayEnum type)
        {
            switch (type)
            {
                case WeatherOverlayEnum.Barometrical:
                    return NavPID.NavPID_Pressure;
                case WeatherOverlayEnum.Front:
                    return 0;
                case WeatherOverlayEnum.CanadianRadar:
                    return NavPID.NavPID_CanadianRadar;
                case WeatherOverlayEnum.EchoTops:
                    return NavPID.NavPID_EchoTops;
                case WeatherOverlayEnum.Lightning:
                    return NavPID.NavPID_Lightning;
                case WeatherOverlayEnum.NORAD:
                    return NavPID.NavPID_NOAA;
                case WeatherOverlayEnum.WaterTemp:
                    return NavPID.NavPID_WaterTemperature;
                case WeatherOverlayEnum.Storm:
                    return NavPID.NavPID_Storm;
                case WeatherOverlayEnum.WaveHeights:
                    return NavPID.NavPID_WaveHeights;
                case WeatherOverlayEnum.WindsForecasts:
                    return NavPID.NavPID_WindsForecast;
                case WeatherOverlayEnum.Observation:
                    return NavPID.NavPID_Observation;
                case WeatherOverlayEnum.CityForecasts:
                    return NavPID.NavPID_CityForecasts;
            }
            return 0;
        }
        #endregion

        #region helperStuff
        /// <summary>
        /// Reads the saved on/off flag for a type; only CreateWeatherOverlays calls it. Front has
        /// no flag and always reports active, and values not listed report inactive.
        /// </summary>
        private bool GetOverlayActiveState(WeatherCommon.WeatherOverlayEnum type)
        {
            switch (type)
            {
                case WeatherOverlayEnum.Barometrical:
                    return _LocalSettings.BarometricalOverlayEnable;
                case WeatherOverlayEnum.Front:
                    return true;
                case WeatherOverlayEnum.CanadianRadar:
                    return _LocalSettings.CanadianRadarOverlayEnable;
                case WeatherOverlayEnum.EchoTops:
                    return _LocalSettings.EchoTopsOverlayEnable;
                case WeatherOverlayEnum.Lightning:
                    return _LocalSettings.LightningOverlayEnable;
                case WeatherOverlayEnum.NORAD:
                    return _LocalSettings.NoradOverlayEnable;
                case WeatherOverlayEnum.WaterTemp:
                    return _LocalSettings.WaterTempOverlayEnable;
                case WeatherOverlayEnum.Storm:
                    return _LocalSettings.StormOverlayEnable;
                case WeatherOverlayEnum.WaveHeights:
                    return _LocalSettings.WaveHeightsOverlayEnable;
                case WeatherOverlayEnum.WindsForecasts:
                    return _LocalSettings.WindsForcastOverlayEnable;
                case WeatherOverlayEnum.Observation:
                    return _LocalSettings.ObservationOverlayEnable;
                case WeatherOverlayEnum.CityForecasts:
                    return _LocalSettings.CityForecastsOverlayEnable;
            }
            return false;
        }

        /// <summary>
        /// Sets a flag without saving. Front has no case, so switching it off leaves no trace in
        /// the settings, and GetOverlayActiveState still reports it active at the next start.
        /// </summary>
        private void SetLocalSettingsForOverlay(WeatherCommon.WeatherOverlayEnum type, bool enable)
        {
            switch (type)
            {
                case WeatherOverlayEnum.Barometrical:
                    _LocalSettings.BarometricalOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.CanadianRadar:
                    _LocalSettings.CanadianRadarOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.EchoTops:
                    _LocalSettings.EchoTopsOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.Lightning:
                    _LocalSettings.LightningOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.NORAD:
                    _LocalSettings.NoradOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.WaterTemp:
                    _LocalSettings.WaterTempOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.Storm:
                    _LocalSettings.StormOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.WaveHeights:
                    _LocalSettings.WaveHeightsOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.WindsForecasts:
                    _LocalSettings.WindsForcastOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.Observation:
                    _LocalSettings.ObservationOverlayEnable = enable;
                    break;
                case WeatherOverlayEnum.CityForecasts:
                    _LocalSettings.CityForecastsOverlayEnable = enable;
                    break;
            }
        }
        #endregion

        #region IViewHandler Members

        /// <summary>
        /// Explicit interface member that returns the inherited ViewHandler.
        /// </summary>
        UICanvas.IViewHandler IMapCanvas.ViewHandler
        {
            get { return ViewHandler; }
        }

        #endregion
    }
}
