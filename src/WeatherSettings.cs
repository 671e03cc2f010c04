/*
 * Adapts a weather chart canvas and its geo control to the chart and weather settings interfaces.
 * Most properties read and write one presentation parameter or control property on the geo
 * control. They map bools to the control's own true and false constants, and several store the
 * negation. The rest forward straight to the canvas. ApplyFixedSettings pushes a set display
 * profile through both routes, and InitMapScaleAndCentre sets the starting view. After Dispose, or
 * with the parameterless constructor, the null-checked setters do nothing, while the getters and
 * the canvas-forwarding members throw.
 */
namespace Torrimex.Obdatra.Applications.Weather
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using AxCMGeoCtlLib;
    using CMGeoCtlLib;

    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.Geo;
    using Torrimex.Obdatra.SharedLocalModules;

    public class WeatherSettings : AbstractWeatherSettings, IWeatherSettings, IChartSettings, IDisposable
    {
        #region Inner classes

        /// <summary>
        /// Bit values for the control's grid property. On is 0x05, ScaleBar (0x01) combined with
        /// Lines (0x04), so it leaves out the Margins bit.
        /// </summary>
        private enum Grid
        {
            Off     = 0x00,
            ScaleBar = 0x01,
            Margins = 0x02,
            Lines   = 0x04,
            On      = 0x05
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set by the first Dispose so that a repeated call does nothing; no other member reads it.
        /// </summary>
        private bool            _Disposed = false;
        private CMapWeatherCanvas   _Canvas = null;
        private AxCMapGeoControl   _GeoControl = null;
        
        /// <summary>
        /// Default view centre built from two angles in degrees, applied together with
        /// _InitialScale only by InitMapScaleAndCentre.
        /// </summary>
        private GlobePoint _CentrePoint = new GlobePoint(Angle.Deg(34.037938),  Angle.Deg(-95.568026));
        /// <summary>
        /// Starting map scale handed to the canvas by InitMapScaleAndCentre; no other member reads
        /// it.
        /// </summary>
        private double _InitialScale = 60000000; 

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both the canvas and the geo control null. After that, only the null-checked
        /// setters and the members returning constants run without a NullReferenceException.
        /// </summary>
        public WeatherSettings(){}

        public WeatherSettings(CMapWeatherCanvas canvas, AxCMapGeoControl geoControl)
        {
            _Canvas     = canvas;
            _GeoControl = geoControl;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Needs _Canvas set, as nothing here checks for null. It assigns the centre first, then
        /// the scale.
        /// </summary>
        public void InitMapScaleAndCentre()
        {
            _Canvas.Center   = _CentrePoint;
            _Canvas.MapScale = _InitialScale;
        }

        /// <summary>
        /// Does nothing when no geo control is attached. Otherwise it writes control properties and
        /// presentation parameters directly, then assigns several settings properties. Each of
        /// those goes through its own mapping, inversions included, just as if a caller had set it.
        /// </summary>
        public void ApplyFixedSettings()
        {

            if (_GeoControl != null)
            {
                // Switches the vessel display on through the bool-mapping helper, which writes
                // GCB_TRUE.
                SetBoolGCP(tagGC_PROPERTY.GC_VESSEL_ONOFF, true);                
                
                // --No Messages
                _GeoControl.set_Property(tagGC_PROPERTY.GC_MESSAGES, 0);
                
                // --Grid Off
                _GeoControl.set_Property(tagGC_PROPERTY.GC_GRID, (int)tagGC_GRID_CONTROL.GCG_OFF);

                // --Line smoothing Level 1                
                _GeoControl.set_Property(tagGC_PROPERTY.GC_NORMAL_SMOOTHING, 0);
                
                // --LineWeight 0.5 mm (mapwise)
                _GeoControl.set_Property(tagGC_PROPERTY.GC_MAPSYM_THICKNESS, 500);
                
                // --VectorCursor
                _GeoControl.set_Property(tagGC_PROPERTY.GC_CURSOR_TYPE, (int) tagGC_CURSOR.GCC_VECTOR);

                // --Off because its screws up the screen (CPMWIN-1920)
                _GeoControl.set_Property(tagGC_PROPERTY.GC_CHART_OFFSET, (int)tagGC_CHART_OFFSET.GCCO_OFF);

                // plain text display mode
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_TEXTFORMATTING, 0);

                // Antialiasing = None
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_ANTIALIASINGLEVEL, (int)tagGP_AA_LEVEL.GP_AA_NONE);

                // Filled soundings
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_SPOTSOUNDING, (int)tagGP_SPOT_SOUNDING.GP_SPOT_FILLED);

                // disable some things not necessary for Navigation mode
                TextOther = true;
                // TextGeneric is inverted, so true here writes GP_FALSE to GP_SUPPRESSTEXT.
                TextGeneric = true;
                TextNational = false;
                // The one value in this profile taken from application settings instead of being
                // fixed here.
                TextImportant = AppSettingsHelper.ShowNavigationText;
                // The Soundings setter also reassigns the canvas centre, so this line needs
                // _Canvas set even though the block only checked the geo control.
                Soundings = true;
                SafeContourOnly = false;
                // Overscale indicator off, and its upper limit set to 1.0 through the
                // double-parameter helper.
                OverscaleIndicator = false;
                OverscaleFactor = 1.0;

                // Inverted, so true writes GP_FALSE to GP_NOSHALLOWSOUNDING.
                ShallowSoundings = true;
                // Writes GP_FALSE to GP_DRAWVIRTUALCONTOUR.
                PlainDepthContour = false;

                //Anti Clutter
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_EXCLUDENONESSELLIPSES, (int)tagGP_EXCLUDENONESSELLIPSES_PARAM.GP_EXCLUDENONESSELLIPSES_TURNON);
                // These are the same two parameters the AntiClutter setter writes, but here they
                // get the TURNON constants instead of a boxed bool.
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_EXCLUDENONSSELLIPSES_ATONMINIMAL, (int)tagGP_EXCLUDENONSSELLIPSES_ATONMINIMAL_PARAM.GP_EXCLUDENONSSELLIPSES_ATONMINIMAL_TURNON);

                // The underlined-text counterparts of the two exclusions above, each set to its
                // TURNON constant.
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_NONEWITHUNDERTEXT, (int)tagGP_NONESWITH_UNDERLINED_TEXT.GP_NONESWITH_UNDERLINED_TEXT_TURNON);
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_NONESWITHUNDERTEXTATONMINIMAL, (int)tagGP_NONESWITH_UNDERLINED_TEXT_ATONMINIMAL.GP_NONESWITH_UNDERLINED_TEXT_ATONMINIMAL_TURNON);
            }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Dereferences _Canvas, so it throws after Dispose or with the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return _Canvas.ToString()+ " settings";
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only clears the references and does not dispose the canvas or the geo control. Any later
        /// getter that reads them throws.
        /// </summary>
        public void Dispose()
        {
            if (!_Disposed)
            {
                _Disposed = true;
                _GeoControl = null;
                _Canvas = null;
            }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Unboxes the returned object as double, which works only if the control boxed a double; a
        /// boxed int throws InvalidCastException. There is no null check here.
        /// </summary>
        private double GetDoubleParam(tagGP_PARAMS p)
        {
            return (double) _GeoControl.GetPresentationParam(p);
        }

        /// <summary>
        /// Skips the write without any signal when no geo control is attached, unlike
        /// GetDoubleParam.
        /// </summary>
        private void SetDoubleParam(tagGP_PARAMS p, double val)
        {
            if (_GeoControl != null)
            {
                _GeoControl.PutPresentationParam(p, val);
            }
        }

        /// <summary>
        /// Maps the bool to the control's GP_TRUE or GP_FALSE constant rather than passing a bool.
        /// </summary>
        private void SetBoolParam(tagGP_PARAMS p, bool val)
        {
            if (_GeoControl != null)
            {
                _GeoControl.PutPresentationParam(p, val ? (int)tagGP_PARAM_BOOLVALUE.GP_TRUE : (int)tagGP_PARAM_BOOLVALUE.GP_FALSE);
            }
        }

        /// <summary>
        /// Any value other than GP_FALSE reads as true, so a third value still counts as set. The
        /// returned object must unbox as int.
        /// </summary>
        private bool GetBoolParam(tagGP_PARAMS p)
        {
            int val = (int)_GeoControl.GetPresentationParam(p);
            return val != (int)tagGP_PARAM_BOOLVALUE.GP_FALSE;
        }

        /// <summary>
        /// The same mapping as SetBoolParam, but for control properties through set_Property and
        /// the GCB constants.
        /// </summary>
        private void SetBoolGCP(tagGC_PROPERTY p, bool val)
        {
            if (_GeoControl != null)
            {
                _GeoControl.set_Property(p, val ? (int) tagGC_BOOL.GCB_TRUE : (int) tagGC_BOOL.GCB_FALSE);
            }
        }

        /// <summary>
        /// Reads true for anything but GCB_FALSE; no null check.
        /// </summary>
        private bool GetBoolGCP(tagGC_PROPERTY p)
        {
            int val = _GeoControl.get_Property(p);
            return val != (int) tagGC_BOOL.GCB_FALSE;
        }

        #endregion

        #region IWeatherSettings Members

        public bool AntiClutter
        {
            // The value reads as a bool: the setter's bool, or the TURNON constant written in
            // ApplyFixedSettings.
            get { return Convert.ToBoolean(_GeoControl.GetPresentationParam(tagGP_PARAMS.GP_EXCLUDENONESSELLIPSES)); }
            // Writes the raw bool to both exclusion parameters, while the getter reads only the
            // first. Neither accessor checks for a missing geo control.
            set
            {
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_EXCLUDENONESSELLIPSES, value);
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_EXCLUDENONSSELLIPSES_ATONMINIMAL, value);
            }
        }
        
        public double ShallowContourDepth
        {
            get { return GetDoubleParam(tagGP_PARAMS.GP_SHALLOWCONTOURDEPTH); }
            set { SetDoubleParam(tagGP_PARAMS.GP_SHALLOWCONTOURDEPTH, value); }
        }
        
        public double SafetyContourDepth
        {
            get { return GetDoubleParam(tagGP_PARAMS.GP_SAFETYCONTOURDEPTH); }
            // One value feeds both the safety contour depth and the safety depth; the getter
            // returns only the contour parameter.
            set { SetDoubleParam(tagGP_PARAMS.GP_SAFETYCONTOURDEPTH, value); SetDoubleParam(tagGP_PARAMS.GP_SAFETYDEPTH, value);}
        }
        
        public double DeepContourDepth
        {
            get { return GetDoubleParam(tagGP_PARAMS.GP_DEEPCONTOURDEPTH); }
            set { SetDoubleParam(tagGP_PARAMS.GP_DEEPCONTOURDEPTH, value); }
        }

        public bool TwoShades
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_TWOSHADES); }
            set { SetBoolParam(tagGP_PARAMS.GP_TWOSHADES, value); }
        }
        
        public bool ShallowPattern
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_SHALLOWPATTERN); }
            set { SetBoolParam(tagGP_PARAMS.GP_SHALLOWPATTERN, value); }
        }

        /// <summary>
        /// Inverted: true writes GP_FALSE to GP_USEVIRTUALCONTOURS, and reads true when that
        /// parameter holds GP_FALSE.
        /// </summary>
        public bool SafeContour
        {
            get { return !GetBoolParam(tagGP_PARAMS.GP_USEVIRTUALCONTOURS); }
            set { SetBoolParam(tagGP_PARAMS.GP_USEVIRTUALCONTOURS, !value); }
        }
        
        public bool SafeContourOnly
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_SHOWVIRTUALCONTOURONLY); }
            set { SetBoolParam(tagGP_PARAMS.GP_SHOWVIRTUALCONTOURONLY, value); }
        }

        /// <summary>
        /// Like SafeContour, this property and SafeSoundings, TextGeneric and ShowMapBoundaries
        /// store the negation of their parameter.
        /// </summary>
        public bool ShallowSoundings
        {
            get { return !GetBoolParam(tagGP_PARAMS.GP_NOSHALLOWSOUNDING); }
            set { SetBoolParam(tagGP_PARAMS.GP_NOSHALLOWSOUNDING, !value); }
        }

        public bool SafeSoundings
        {
            get { return !GetBoolParam(tagGP_PARAMS.GP_USEVIRTUALSOUNDING); }
            set { SetBoolParam(tagGP_PARAMS.GP_USEVIRTUALSOUNDING, !value); }
        }
        
        public bool PlainDepthContour
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_DRAWVIRTUALCONTOUR); }
            set { SetBoolParam(tagGP_PARAMS.GP_DRAWVIRTUALCONTOUR, value); }
        }

        public bool LightsInfo
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_LIGHTARCSANDVECTORS); }
            set { SetBoolParam(tagGP_PARAMS.GP_LIGHTARCSANDVECTORS, value); }
        }

        /// <summary>
        /// Derived from LightSectors. Setting true selects LightSector.All and false selects Off,
        /// but any value other than Off reads back as true.
        /// </summary>
        public bool LightSectorsOn
        {
            get { return LightSectors != LightSector.Off; }
            set { LightSectors = value ? LightSector.All : LightSector.Off; }
        }
        
        public LightSector LightSectors
        {
            // The getter casts the control's object straight to the enum with no null check, while
            // the setter has one.
            get { return (LightSector) _GeoControl.GetPresentationParam(tagGP_PARAMS.GP_LOW_LIGHT_OVERRIDE); }
            set { if (_GeoControl != null){ _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_LOW_LIGHT_OVERRIDE, (int)value); }}
        }
        
        public bool TextImportant
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_ONHIGH); }
            set { SetBoolParam(tagGP_PARAMS.GP_ONHIGH, value); }
        }

        public bool TextOther
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_ONMEDIUM); }
            set { SetBoolParam(tagGP_PARAMS.GP_ONMEDIUM, value); }
        }

        public bool TextGeneric
        {
            get { return !GetBoolParam(tagGP_PARAMS.GP_SUPPRESSTEXT); }
            set { SetBoolParam(tagGP_PARAMS.GP_SUPPRESSTEXT, !value); }
        }

        public bool TextNational
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_ONLOW); }
            set { SetBoolParam(tagGP_PARAMS.GP_ONLOW, value); }
        }

        public bool OverscaleIndicator
        {
            get { return GetBoolParam(tagGP_PARAMS.GP_OVERSCALEINDICATOR); }
            set { SetBoolParam(tagGP_PARAMS.GP_OVERSCALEINDICATOR, value); }
        }

        public double OverscaleFactor
        {
            get { return GetDoubleParam(tagGP_PARAMS.GP_OVERSCALEINDICATORUPPERLIMIT); }
            set { SetDoubleParam(tagGP_PARAMS.GP_OVERSCALEINDICATORUPPERLIMIT, value); }
        }

        public bool ShowIsolatedDangers
        {
            get 
            {
                object val =  _GeoControl.GetPresentationParam(tagGP_PARAMS.GP_NONE_TEXT_EXCLUDED);
                // Only the DOWN value, which the setter writes for true, reads as true.
                return  val != null && Convert.ToInt32(val) == (int)tagGP_NONE_TEXT_EXCLUDED_PARAM.GP_NONE_TEXT_EXCLUDED_DOWN;
            }
            // Writes UP for false. Unlike the getter, which treats a null result as false, this
            // setter has no null check.
            set 
            {
                _GeoControl.PutPresentationParam(tagGP_PARAMS.GP_NONE_TEXT_EXCLUDED, value ? (int)tagGP_NONE_TEXT_EXCLUDED_PARAM.GP_NONE_TEXT_EXCLUDED_DOWN : (int)tagGP_NONE_TEXT_EXCLUDED_PARAM.GP_NONE_TEXT_EXCLUDED_UP);
            }
        }

        /// <summary>
        /// Reads true for any nonzero grid value, so a grid holding only the scale bar or margins
        /// bit also counts as on. Setting true writes Grid.On.
        /// </summary>
        public bool LatLonGrid
        {
            get {  return _GeoControl.get_Property(tagGC_PROPERTY.GC_GRID) != (int)Grid.Off; }
            set { if (_GeoControl != null){_GeoControl.set_Property(tagGC_PROPERTY.GC_GRID, value ? (int)Grid.On : (int)Grid.Off);}}
        }

        public bool Soundings
        {
            get { return GetBoolGCP(tagGC_PROPERTY.GC_SOUNDING); }
            // After the guarded write, the canvas is handed back its own current centre. That step
            // needs _Canvas set.
            set { SetBoolGCP(tagGC_PROPERTY.GC_SOUNDING, value);  _Canvas.Center = _Canvas.Center; } 
        }

        public bool ShowMapBoundaries
        {
            get { return !GetBoolParam(tagGP_PARAMS.GP_DONTSHOWMAPEXTEND); }
            // Writes false to the ENC cell lines property regardless of the value passed, after
            // the map extent parameter.
            set { SetBoolParam(tagGP_PARAMS.GP_DONTSHOWMAPEXTEND, !value); SetBoolGCP(tagGC_PROPERTY.GC_ENC_CELL_LINES, false); }
        }

        /// <summary>
        /// MapScale, Center and ShowBoat keep no state here and go straight to the canvas.
        /// </summary>
        public double MapScale
        {
            get { return _Canvas.MapScale; }
            set { _Canvas.MapScale = value; }
        }

        public GlobePoint Center
        {
            get { return _Canvas.Center; }
            set { _Canvas.Center = value; }    
        }

        public bool ShowBoat
        {
            get { return _Canvas.ShowBoat; }
            set { _Canvas.ShowBoat = value; }
        }

        /// <summary>
        /// Passes this object as source to ChartSettings.CopyTo and returns the same target
        /// instance it was given.
        /// </summary>
        public IChartSettings CopyTo(IChartSettings settings)
        {
            ChartSettings.CopyTo(this, settings);
            return settings;
        }

        public bool PhotoOverlay
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ShowMarpaTargets
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ShowMarpaTargetData
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ShowTargetHistory
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public int RadarOpacity
        {
            get
            {
                return 0; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ShowCPA
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public Orientation Orientation
        {
            get
            {
                return Orientation.HeadsUp; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public VesselOffsetEnum VesselOffset
        {
            get
            {
                return VesselOffsetEnum.NoOffset; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }
        public bool GuardZone
        {
            get { return false; }
            set { ; }
        }

        public bool PredictorLine
        {
            get { return false; }
            set { ; }
        }
        public bool ShowTrack
        {
            get { return false; }
            set { ; }
        }

        public VesselGraphics VesselGraphics
        {
            get
            {
                return VesselGraphics.Simple; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Forwarded to the canvas, as are GMDSSAreas and SARStations further down.
        /// </summary>
        public ChartDetail Detail
        {
            get
            {
                return _Canvas.Detail;
            }
            set
            {
                _Canvas.Detail = value;
            }
        }

        public bool TideInfo 
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ChartText
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool RadarOverlay
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool ObjectInfo
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool Terrain
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool PortsMarinas
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool TidesCurrents
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool RoadsPOI
        {
            get
            {
                return false; // not Implemented for Weather Settings 
            }
            set
            {
                ;
            }
        }

        public bool GMDSSAreas
        {
            get
            {
                return _Canvas.GMDSSAreas;
            }
            set
            {
                _Canvas.GMDSSAreas = value;
            }
        }

        public bool SARStations
        {
            get
            {
                return _Canvas.SARStations;
            }
            set
            {
                _Canvas.SARStations = value;
            }
        }

        #endregion

        #region IWeather Members

        /// <summary>
        /// Every weather override from here on reads and writes the canvas property of the same
        /// name. These settings hold no state of their own, and all of them need _Canvas set.
        /// </summary>
        public override List<WeatherQuickCombo> WeatherQuickCombos 
        {
            get
            {
                return _Canvas.WeatherQuickCombos;
            }
            set
            {
                _Canvas.WeatherQuickCombos = value;
            }
        }

        public override bool CityForecastsOverlayEnable
        {
            get
            {
                return _Canvas.CityForecastsOverlayEnable;
            }
            set
            {
                _Canvas.CityForecastsOverlayEnable = value;
            }
        }

        public override bool ObservationOverlayEnable
        {
            get
            {
                return _Canvas.ObservationOverlayEnable;
            }
            set
            {
                _Canvas.ObservationOverlayEnable = value;
            }
        }

        public override bool StormOverlayEnable
        {
            get
            {
                return _Canvas.StormOverlayEnable;
            }
            set
            {
                _Canvas.StormOverlayEnable = value;
            }
        }

        public override bool WaterTempOverlayEnable
        {
            get
            {
                return _Canvas.WaterTempOverlayEnable;
            }
            set
            {
                _Canvas.WaterTempOverlayEnable = value;
            }
        }

        public override bool WaveHeightsOverlayEnable
        {
            get
            {
                return _Canvas.WaveHeightsOverlayEnable;
            }
            set
            {
                _Canvas.WaveHeightsOverlayEnable = value;
            }
        }

        public override bool WindsForcastOverlayEnable
        {
            get
            {
                return _Canvas.WindsForcastOverlayEnable;
            }
            set
            {
                _Canvas.WindsForcastOverlayEnable = value;
            }
        }

        public override bool NoradOverlayEnable
        {
            get
            {
                return _Canvas.NoradOverlayEnable;
            }
            set
            {
                _Canvas.NoradOverlayEnable = value;
            }
        }

        public override bool EchoTopsOverlayEnable
        {
            get
            {
                return _Canvas.EchoTopsOverlayEnable;
            }
            set
            {
                _Canvas.EchoTopsOverlayEnable = value;
            }
        }

        public override bool CanadianRadarOverlayEnable
        {
            get
            {
                return _Canvas.CanadianRadarOverlayEnable;
            }
            set
            {
                _Canvas.CanadianRadarOverlayEnable = value;
            }
        }

        /// <summary>
        /// Being a byte, the opacity handed to the canvas is limited to 0 through 255.
        /// </summary>
        public override byte Opacity
        {
            get
            {
                return _Canvas.Opacity;
            }
            set
            {
                _Canvas.Opacity = value;
            }
        }
       
        public override bool IsOverlayPaletteVisible
        {
            get
            {
                return _Canvas.IsOverlayPaletteVisible;
            }
            set
            {
                _Canvas.IsOverlayPaletteVisible = value;
            }
        }

        public override bool IsMapAreaVisible
        {
            get
            {
                return _Canvas.IsMapAreaVisible;
            }
            set
            {
                _Canvas.IsMapAreaVisible = value;
            }
        }

        public override bool BarometricalOverlayEnable
        {
            get
            {
                return _Canvas.BarometricalOverlayEnable;
            }
            set
            {
                _Canvas.BarometricalOverlayEnable = value;
            }
        }

        public  override bool LightningOverlayEnable
        {
            get
            {
                return _Canvas.LightningOverlayEnable;
            }
            set
            {
                _Canvas.LightningOverlayEnable = value;
            }
        }

        /// <summary>
        /// Read-only: the map rectangle comes from the canvas and cannot be set through these
        /// settings.
        /// </summary>
        public  override Rectangle ActiveMapView 
        {
            get
            {
                return _Canvas.ActiveMapView;
            }
        }
 
        public override bool ShowFront
        {
            get
            {
                return _Canvas.ShowFront;
            }
            set
            {
                _Canvas.ShowFront = value;
            }
        }
        
        public override bool ShowIsoBar
        {
            get
            {
                return _Canvas.ShowIsoBar;
            }
            set
            {
                _Canvas.ShowIsoBar = value;
            }
        }

        public override bool ShowPressureCentre
        {
            get
            {
                return _Canvas.ShowPressureCentre;
            }
            set
            {
                _Canvas.ShowPressureCentre = value;
            }    
        }

        /// <summary>
        /// ShowStorm and ShowStormDetails are canvas flags of their own, apart from
        /// StormOverlayEnable above.
        /// </summary>
        public override bool ShowStorm
        {
            get
            {
                return _Canvas.ShowStorm;
            }
            set
            {
                _Canvas.ShowStorm = value;
            }
        }
        
        public override bool ShowStormDetails
        {
            get
            {
                return _Canvas.ShowStormDetails;
            }
            set
            {
                _Canvas.ShowStormDetails = value;
            }
        }
        #endregion
    }
}
