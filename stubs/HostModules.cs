// Stand-in for the host suite's shared local modules (Torrimex.Obdatra.SharedLocalModules): the module
// manager with its chart, voyage (a GPS stand-in: the host sets position and vectors) and weather
// handlers, the weather settings file, the chart settings interface and the enums they share.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NavSdk;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.UICanvas;

namespace Torrimex.Obdatra.SharedLocalModules
{
    public enum ChartDetail { DetailBase, DetailStandard, DetailAlways }
    public enum DepthUnits { Meters, Feet, Fathoms }
    public enum LightSector { Off, Important, All }
    public enum Orientation { HeadsUp }
    public enum VesselOffsetEnum { NoOffset }
    public enum VesselGraphics { Simple }
    public enum ScaleState { Absolute }
    public enum SpeedLoopEnum { SpeedLoopEnumNone }
    public enum ChartPalette { Bright, Normal, Twilight }
    public enum UIMode { Operation, Chart }

    /// <summary>The chart options the host reads and copies between charts.</summary>
    public interface IChartSettings
    {
        bool TextImportant { get; set; }
        bool TextOther { get; set; }
        bool TextGeneric { get; set; }
        bool TextNational { get; set; }
        bool Soundings { get; set; }
        bool ShallowSoundings { get; set; }
        bool SafeSoundings { get; set; }
        bool SafeContour { get; set; }
        bool SafeContourOnly { get; set; }
        bool PlainDepthContour { get; set; }
        bool TwoShades { get; set; }
        bool ShallowPattern { get; set; }
        double ShallowContourDepth { get; set; }
        double SafetyContourDepth { get; set; }
        double DeepContourDepth { get; set; }
        bool LightsInfo { get; set; }
        LightSector LightSectors { get; set; }
        bool LatLonGrid { get; set; }
        bool ShowMapBoundaries { get; set; }
        bool OverscaleIndicator { get; set; }
        double OverscaleFactor { get; set; }
        bool AntiClutter { get; set; }
        bool ShowIsolatedDangers { get; set; }
        ChartDetail Detail { get; set; }
        bool PredictorLine { get; set; }
        IChartSettings CopyTo(IChartSettings settings);
    }

    public static class ChartSettings
    {
        /// <summary>Copies every settable chart option from one chart's settings to another's.</summary>
        public static void CopyTo(IChartSettings from, IChartSettings to)
        {
            to.TextImportant = from.TextImportant;
            to.TextOther = from.TextOther;
            to.TextGeneric = from.TextGeneric;
            to.TextNational = from.TextNational;
            to.Soundings = from.Soundings;
            to.ShallowSoundings = from.ShallowSoundings;
            to.SafeSoundings = from.SafeSoundings;
            to.SafeContour = from.SafeContour;
            to.SafeContourOnly = from.SafeContourOnly;
            to.PlainDepthContour = from.PlainDepthContour;
            to.TwoShades = from.TwoShades;
            to.ShallowPattern = from.ShallowPattern;
            to.ShallowContourDepth = from.ShallowContourDepth;
            to.SafetyContourDepth = from.SafetyContourDepth;
            to.DeepContourDepth = from.DeepContourDepth;
            to.LightsInfo = from.LightsInfo;
            to.LightSectors = from.LightSectors;
            to.LatLonGrid = from.LatLonGrid;
            to.ShowMapBoundaries = from.ShowMapBoundaries;
            to.OverscaleIndicator = from.OverscaleIndicator;
            to.OverscaleFactor = from.OverscaleFactor;
            to.AntiClutter = from.AntiClutter;
            to.ShowIsolatedDangers = from.ShowIsolatedDangers;
            to.Detail = from.Detail;
        }
    }

    /// <summary>The display flags the weather overlay processors read from the canvas.</summary>
    public interface IWeatherSettings
    {
        bool ShowFront { get; }
        bool ShowIsoBar { get; }
        bool ShowPressureCentre { get; }
        bool ShowStormDetails { get; }
        bool IsOverlayPaletteVisible { get; }
    }

    /// <summary>The weather options a weather chart's settings pass on to its canvas.</summary>
    public abstract class AbstractWeatherSettings
    {
        public abstract List<WeatherQuickCombo> WeatherQuickCombos { get; set; }
        public abstract bool CityForecastsOverlayEnable { get; set; }
        public abstract bool ObservationOverlayEnable { get; set; }
        public abstract bool StormOverlayEnable { get; set; }
        public abstract bool WaterTempOverlayEnable { get; set; }
        public abstract bool WaveHeightsOverlayEnable { get; set; }
        public abstract bool WindsForcastOverlayEnable { get; set; }
        public abstract bool NoradOverlayEnable { get; set; }
        public abstract bool EchoTopsOverlayEnable { get; set; }
        public abstract bool CanadianRadarOverlayEnable { get; set; }
        public abstract byte Opacity { get; set; }
        public abstract bool IsOverlayPaletteVisible { get; set; }
        public abstract bool IsMapAreaVisible { get; set; }
        public abstract bool BarometricalOverlayEnable { get; set; }
        public abstract bool LightningOverlayEnable { get; set; }
        public abstract Rectangle ActiveMapView { get; }
        public abstract bool ShowFront { get; set; }
        public abstract bool ShowIsoBar { get; set; }
        public abstract bool ShowPressureCentre { get; set; }
        public abstract bool ShowStorm { get; set; }
        public abstract bool ShowStormDetails { get; set; }
    }

    public class WeatherQuickCombo
    {
        public WeatherQuickCombo() { }
        public WeatherQuickCombo(string name, string value) { Name = name; Value = value; }

        public string Name { get; set; }
        /// <summary>Comma-separated WeatherOverlayEnum names.</summary>
        public string Value { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>The weather pane's saved settings.</summary>
    public class LocalWeatherSettings
    {
        public byte Opacity { get; set; }
        public bool BarometricalOverlayEnable { get; set; }
        public bool CanadianRadarOverlayEnable { get; set; }
        public bool EchoTopsOverlayEnable { get; set; }
        public bool LightningOverlayEnable { get; set; }
        public bool NoradOverlayEnable { get; set; }
        public bool WaterTempOverlayEnable { get; set; }
        public bool StormOverlayEnable { get; set; }
        public bool WaveHeightsOverlayEnable { get; set; }
        public bool WindsForcastOverlayEnable { get; set; }
        public bool ObservationOverlayEnable { get; set; }
        public bool CityForecastsOverlayEnable { get; set; }
        public bool IsOverlayPaletteVisible { get; set; }
        public bool IsMapAreaVisible { get; set; }
        public bool ShowFront { get; set; }
        public bool ShowIsoBar { get; set; }
        public bool ShowPressureCentre { get; set; }
        public bool ShowStorm { get; set; }
        public bool ShowStormDetails { get; set; }
        public List<WeatherQuickCombo> WeatherQuickCombos { get; set; } = new List<WeatherQuickCombo>();

        /// <summary>No overlay on, 75 % opacity, palettes, frame and pressure details shown, five combos.</summary>
        public void SetToDefault()
        {
            Opacity = 191;
            BarometricalOverlayEnable = CanadianRadarOverlayEnable = EchoTopsOverlayEnable = LightningOverlayEnable = false;
            NoradOverlayEnable = WaterTempOverlayEnable = StormOverlayEnable = WaveHeightsOverlayEnable = false;
            WindsForcastOverlayEnable = ObservationOverlayEnable = CityForecastsOverlayEnable = false;
            IsOverlayPaletteVisible = IsMapAreaVisible = ShowFront = ShowIsoBar = ShowPressureCentre = ShowStorm = true;
            ShowStormDetails = false;
            WeatherQuickCombos = new List<WeatherQuickCombo>
            {
                new WeatherQuickCombo("WeatherQuickCombo1", "Barometrical,Lightning"),
                new WeatherQuickCombo("WeatherQuickCombo2", "CanadianRadar,EchoTops,NORAD"),
                new WeatherQuickCombo("WeatherQuickCombo3", "WaveHeights,WindsForecasts,WaterTemp"),
                new WeatherQuickCombo("WeatherQuickCombo4", "Storm,CityForecasts"),
                new WeatherQuickCombo("WeatherQuickCombo5", "")
            };
        }

        /// <summary>The value of the enabled quick combo, or empty when none is enabled.</summary>
        public string GetQuickComboValue()
        {
            WeatherQuickCombo combo = WeatherQuickCombos.Find(c => c.Enabled);
            return combo != null ? combo.Value : string.Empty;
        }
    }

    /// <summary>Saves LocalWeatherSettings as XML in a settings folder the host can point elsewhere.</summary>
    public class WeatherSettingsManager
    {
        const string FileName = "LocalWeatherSettings.xml";
        static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(LocalWeatherSettings));

        public string Folder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WeatherApplication");

        string FilePath { get { return Path.Combine(Folder, FileName); } }

        /// <summary>False, leaving the settings as they are, when there is no readable file.</summary>
        public bool LoadSettings(ref LocalWeatherSettings settings)
        {
            if (!File.Exists(FilePath)) return false;
            try
            {
                using (FileStream stream = File.OpenRead(FilePath))
                {
                    settings = (LocalWeatherSettings)_Serializer.Deserialize(stream);
                }
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public void SaveSettings(LocalWeatherSettings settings)
        {
            Directory.CreateDirectory(Folder);
            lock (_Serializer)
            {
                using (FileStream stream = File.Create(FilePath))
                {
                    _Serializer.Serialize(stream, settings);
                }
            }
        }
    }

    /// <summary>Statistics over the weather products a pane shows.</summary>
    public class WeatherStatistics : IDisposable
    {
        readonly List<NavPID> _Products;

        public WeatherStatistics(NavPID[] products) { _Products = new List<NavPID>(products); }

        public void Dispose() { _Products.Clear(); }
    }

    /// <summary>The chart: the CM93 manager as its implementation, its palette, attaching canvases.</summary>
    public class ChartHandler
    {
        public ChartHandler(object implementation) { Implementation = implementation; }

        public object Implementation { get; }

        /// <summary>Chart data is available when the host has a chart implementation.</summary>
        public bool Available { get { return Implementation != null; } }

        public ChartPalette ChartPalette { get; set; }

        public void Attach(IMapCanvas canvas, string settingsID)
        {
            canvas.SettingsID = settingsID;
            canvas.RegisterEvents();
        }

        public void Detach(IMapCanvas canvas)
        {
            canvas.UnregisterEvents();
            canvas.CleanUp();
        }
    }

    public class VoyageHandler
    {
        public GlobePoint Position { get; set; }
        public Vector? GroundVector { get; set; }
        public Vector? WaterVector { get; set; }
    }

    /// <summary>The weather module: the feed, its observers and the weather settings.</summary>
    public class WeatherHandler
    {
        public const int MaxEnabledOverlays = 4;

        public WeatherHandler(WeatherFeed feed) { Feed = feed; }

        public WeatherFeed Feed { get; }

        public List<IWeatherObserver> Observers { get; } = new List<IWeatherObserver>();

        /// <summary>Top-left corner of the feed's coverage.</summary>
        public GlobePoint MapTop { get { return Feed.CoverageTop; } }
        /// <summary>Bottom-right corner of the feed's coverage.</summary>
        public GlobePoint MapBottom { get { return Feed.CoverageBottom; } }

        public WeatherSettingsManager SettingsManager { get; } = new WeatherSettingsManager();

        public bool TooManyOverlayesEnabled()
        {
            return Observers.OfType<IWeatherOverlayProcessor>().Count(o => o.Enable) >= MaxEnabledOverlays;
        }
    }

    public static class SharedModuleManager
    {
        public static ChartHandler ChartHandler { get; set; } = new ChartHandler(null);
        public static VoyageHandler VoyageHandler { get; set; } = new VoyageHandler();
        public static WeatherHandler WeatherHandler { get; set; } = new WeatherHandler(new WeatherFeed());
    }
}
