// Stand-in for the suite's weather module and its feed (NavSdk, Torrimex.Obdatra.SharedLocalModules
// and its Weather and WeatherCommon namespaces): the feed is read from a small data file
// (WeatherFeed.txt) of products with positions and values; one overlay processor per product draws
// its records, its palette and reports its status; the info filters answer a click with the record
// of their product that lies near it. No weather server is reached.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using NavSdk;
using Torrimex.Obdatra.Geo;
using Torrimex.Obdatra.SharedLocalModules.WeatherCommon;
using Torrimex.Obdatra.UICanvas;

namespace NavSdk
{
    /// <summary>Weather product ids; 0 is no product.</summary>
    public enum NavPID
    {
        NavPID_Pressure = 1, NavPID_CanadianRadar, NavPID_EchoTops, NavPID_Lightning, NavPID_NOAA,
        NavPID_WaterTemperature, NavPID_Storm, NavPID_WaveHeights, NavPID_WindsForecast,
        NavPID_Observation, NavPID_CityForecasts
    }
}

namespace Torrimex.Obdatra.SharedLocalModules.WeatherCommon
{
    public enum WeatherOverlayEnum
    {
        None, Barometrical, Front, CanadianRadar, EchoTops, Lightning, NORAD, WaterTemp, Storm,
        WaveHeights, WindsForecasts, Observation, CityForecasts
    }

    public enum WeatherOverlayStatus { NONE, Data_Available, No_Data_In_View }
}

namespace Torrimex.Obdatra.SharedLocalModules
{
    public interface IWeatherObserver { }

    public class WeatherOverlayInfo
    {
        public string OverlayName { get; set; }
        public WeatherOverlayStatus OverlayStatus { get; set; }
    }

    public interface IWeatherOverlayProcessor : IWeatherObserver
    {
        NavPID WeatherProductID { get; }
        WeatherOverlayInfo OverlayInfo { get; }
        bool Enable { get; set; }
        float Transparency { get; set; }
        void SetARGBScaling(float a, float r, float g, float b);
        void Recenter();
        void Pan();
        void Zoom();
        void Draw(Graphics g);
        void DrawPalette(Graphics g, ref Point location);
    }

    public class WeatherProduct
    {
        public NavPID Id;
        public string OverlayName;
        public Color Color;
        public string Unit;
    }

    /// <summary>A point, or a segment or zone from Position to End, of one product.</summary>
    public class WeatherRecord
    {
        public NavPID Product;
        public string Kind;
        public GlobePoint Position;
        public GlobePoint? End;
        public double Value;
        public string Text;
    }

    /// <summary>The feed's products, records and coverage, read from the feed's data file.</summary>
    public class WeatherFeed
    {
        public List<WeatherProduct> Products { get; } = new List<WeatherProduct>();
        public List<WeatherRecord> Records { get; } = new List<WeatherRecord>();
        public GlobePoint CoverageTop { get; private set; }
        public GlobePoint CoverageBottom { get; private set; }

        static GlobePoint Point(string lat, string lon)
        {
            return new GlobePoint(Angle.Deg(double.Parse(lat, CultureInfo.InvariantCulture)), Angle.Deg(double.Parse(lon, CultureInfo.InvariantCulture)));
        }

        /// <summary>Lines of ';'-separated fields: coverage, product and record lines; '#' starts a comment.</summary>
        public static WeatherFeed Load(string path)
        {
            WeatherFeed feed = new WeatherFeed();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Length == 0 || line[0] == '#') continue;
                string[] f = line.Split(';');
                switch (f[0])
                {
                    case "coverage":
                        feed.CoverageTop = Point(f[1], f[2]);
                        feed.CoverageBottom = Point(f[3], f[4]);
                        break;
                    case "product":
                        feed.Products.Add(new WeatherProduct
                        {
                            Id = (NavPID)Enum.Parse(typeof(NavPID), f[1]),
                            OverlayName = f[2],
                            Color = Color.FromArgb(int.Parse(f[3], NumberStyles.HexNumber)),
                            Unit = f[4]
                        });
                        break;
                    case "record":
                        feed.Records.Add(new WeatherRecord
                        {
                            Product = (NavPID)Enum.Parse(typeof(NavPID), f[1]),
                            Kind = f[2],
                            Position = Point(f[3], f[4]),
                            End = f[5].Length > 0 ? Point(f[5], f[6]) : (GlobePoint?)null,
                            Value = double.Parse(f[7], CultureInfo.InvariantCulture),
                            Text = f[8]
                        });
                        break;
                }
            }
            return feed;
        }
    }

    /// <summary>
    /// Draws one product's records that lie in the canvas's view, taken again on Recenter, Pan and
    /// Zoom, with its transparency and ARGB scaling, following the canvas's display flags.
    /// </summary>
    public class WeatherOverlayProcessor : IWeatherOverlayProcessor
    {
        const int PaletteHeight = 14;
        readonly Canvas _Canvas;
        readonly WeatherProduct _Product;
        readonly List<WeatherRecord> _Records;
        List<WeatherRecord> _InView = new List<WeatherRecord>();
        bool _Enable;
        float _A = 1, _R = 1, _G = 1, _B = 1;

        public WeatherOverlayProcessor(Canvas canvas, WeatherProduct product, IEnumerable<WeatherRecord> records)
        {
            _Canvas = canvas;
            _Product = product;
            _Records = records.ToList();
            OverlayInfo = new WeatherOverlayInfo { OverlayName = product.OverlayName, OverlayStatus = WeatherOverlayStatus.NONE };
        }

        public NavPID WeatherProductID { get { return _Product.Id; } }
        public WeatherOverlayInfo OverlayInfo { get; }
        public float Transparency { get; set; } = 1;

        public bool Enable
        {
            get { return _Enable; }
            set
            {
                _Enable = value;
                Recenter();
            }
        }

        public void SetARGBScaling(float a, float r, float g, float b)
        {
            _A = a;
            _R = r;
            _G = g;
            _B = b;
        }

        /// <summary>Takes the records that lie in the view; the status says whether there are any.</summary>
        public void Recenter()
        {
            if (!_Enable)
            {
                _InView.Clear();
                OverlayInfo.OverlayStatus = WeatherOverlayStatus.NONE;
                return;
            }
            IGlobeContext context = _Canvas.GetContext();
            Rectangle view = _Canvas.ClientRectangle;
            _InView = _Records.Where(r => view.Contains(context.ToDev(r.Position)) || (r.End.HasValue && view.Contains(context.ToDev(r.End.Value)))).ToList();
            OverlayInfo.OverlayStatus = _InView.Count > 0 ? WeatherOverlayStatus.Data_Available : WeatherOverlayStatus.No_Data_In_View;
        }

        public void Pan() { Recenter(); }
        public void Zoom() { Recenter(); }

        Color Scaled(Color c)
        {
            Func<double, int> channel = v => (int)Math.Max(0, Math.Min(255, v));
            return Color.FromArgb(channel(c.A * Transparency * _A), channel(c.R * _R), channel(c.G * _G), channel(c.B * _B));
        }

        static bool Shown(WeatherRecord r, IWeatherSettings flags)
        {
            switch (r.Kind)
            {
                case "Front": return flags.ShowFront;
                case "Isobar": return flags.ShowIsoBar;
                case "High":
                case "Low": return flags.ShowPressureCentre;
                default: return true;
            }
        }

        public void Draw(Graphics g)
        {
            if (!_Enable) return;
            IWeatherSettings flags = (IWeatherSettings)_Canvas;
            IGlobeContext context = _Canvas.GetContext();
            Color color = Scaled(_Product.Color);
            using (Pen pen = new Pen(color, 2))
            using (Brush brush = new SolidBrush(color))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
            {
                foreach (WeatherRecord r in _InView.Where(r => Shown(r, flags)))
                {
                    Point p = context.ToDev(r.Position);
                    if (r.End.HasValue)
                    {
                        Point q = context.ToDev(r.End.Value);
                        if (r.Kind == "Zone") g.DrawRectangle(pen, Rectangle.FromLTRB(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y)));
                        else g.DrawLine(pen, p, q);
                    }
                    else
                    {
                        g.FillEllipse(brush, p.X - 4, p.Y - 4, 8, 8);
                    }
                    bool storm = _Product.Id == NavPID.NavPID_Storm;
                    string label = storm ? (flags.ShowStormDetails ? r.Text : null) : r.Value + " " + _Product.Unit;
                    if (label != null) g.DrawString(label, font, brush, p.X + 6, p.Y - 6);
                }
            }
        }

        /// <summary>Draws the palette with its bottom-left at the location and moves the location up past it.</summary>
        public void DrawPalette(Graphics g, ref Point location)
        {
            if (!_Enable || !((IWeatherSettings)_Canvas).IsOverlayPaletteVisible) return;
            Rectangle swatch = new Rectangle(location.X, location.Y - PaletteHeight, PaletteHeight, PaletteHeight);
            using (Brush brush = new SolidBrush(Scaled(_Product.Color)))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
            {
                g.FillRectangle(brush, swatch);
                g.DrawString(_Product.OverlayName + " (" + _Product.Unit + ")", font, Brushes.Black, swatch.Right + 4, swatch.Top);
            }
            location.Y -= PaletteHeight + 4;
        }
    }

    public static class WeatherOverlaysFactory
    {
        /// <summary>Makes one processor per product of the feed and registers it as an observer.</summary>
        public static void CreateAll(Canvas canvas)
        {
            WeatherHandler handler = SharedModuleManager.WeatherHandler;
            foreach (WeatherProduct product in handler.Feed.Products)
            {
                handler.Observers.Add(new WeatherOverlayProcessor(canvas, product, handler.Feed.Records.Where(r => r.Product == product.Id)));
            }
        }

        public static void Destroy(IWeatherOverlayProcessor processor)
        {
            processor.Enable = false;
            SharedModuleManager.WeatherHandler.Observers.Remove(processor);
        }
    }
}

namespace Torrimex.Obdatra.SharedLocalModules.Weather
{
    /// <summary>
    /// One link of the forecast chain: answers with the text of the nearest record of its product and
    /// kind within a few pixels of the point while that product's overlay is enabled, and hands on
    /// to the next filter otherwise.
    /// </summary>
    public abstract class WeatherInfoFilter
    {
        const int NearPixels = 8;
        readonly NavPID _Product;
        readonly string _Kind;
        WeatherInfoFilter _Next;

        protected WeatherInfoFilter(NavPID product, string kind)
        {
            _Product = product;
            _Kind = kind;
        }

        public void NextFilter(WeatherInfoFilter next) { _Next = next; }

        public string Filter(GlobePoint pos, Canvas canvas, IGlobeContext context, out string messageID)
        {
            WeatherHandler handler = SharedModuleManager.WeatherHandler;
            bool enabled = handler.Observers.OfType<IWeatherOverlayProcessor>().Any(o => o.WeatherProductID == _Product && o.Enable);
            WeatherRecord found = enabled ? Find(handler.Feed.Records.Where(r => r.Product == _Product && r.Kind == _Kind), pos, context) : null;
            if (found != null)
            {
                messageID = _Product + "." + _Kind;
                return found.Text;
            }
            if (_Next != null) return _Next.Filter(pos, canvas, context, out messageID);
            messageID = string.Empty;
            return string.Empty;
        }

        protected virtual WeatherRecord Find(IEnumerable<WeatherRecord> records, GlobePoint pos, IGlobeContext context)
        {
            Point p = context.ToDev(pos);
            Func<WeatherRecord, double> pixels = r =>
            {
                Point q = context.ToDev(r.Position);
                return Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y));
            };
            return records.Where(r => pixels(r) <= NearPixels).OrderBy(pixels).FirstOrDefault();
        }
    }

    public class WeatherTropicalStormTrackingInfoFilter : WeatherInfoFilter
    {
        public WeatherTropicalStormTrackingInfoFilter() : base(NavPID.NavPID_Storm, "Tropical") { }
    }

    public class WeatherStormInfoFilter : WeatherInfoFilter
    {
        public WeatherStormInfoFilter() : base(NavPID.NavPID_Storm, "Cell") { }
    }

    public class WeatherCityForecastsInfoFilter : WeatherInfoFilter
    {
        public WeatherCityForecastsInfoFilter() : base(NavPID.NavPID_CityForecasts, "City") { }
    }

    public class WaterTempForecastsInfoFilter : WeatherInfoFilter
    {
        public WaterTempForecastsInfoFilter() : base(NavPID.NavPID_WaterTemperature, "Point") { }
    }

    public class WindForecastsInfoFilter : WeatherInfoFilter
    {
        public WindForecastsInfoFilter() : base(NavPID.NavPID_WindsForecast, "Point") { }
    }

    public class WeatherWaveForecastsInfoFilter : WeatherInfoFilter
    {
        public WeatherWaveForecastsInfoFilter() : base(NavPID.NavPID_WaveHeights, "Point") { }
    }

    /// <summary>Answers with the marine forecast zone that holds the point.</summary>
    public class WeatherMarineForecastInfoFilter : WeatherInfoFilter
    {
        public WeatherMarineForecastInfoFilter() : base(NavPID.NavPID_WindsForecast, "Zone") { }

        protected override WeatherRecord Find(IEnumerable<WeatherRecord> records, GlobePoint pos, IGlobeContext context)
        {
            return records.FirstOrDefault(r =>
                pos.LatDeg <= Math.Max(r.Position.LatDeg, r.End.Value.LatDeg) && pos.LatDeg >= Math.Min(r.Position.LatDeg, r.End.Value.LatDeg) &&
                pos.LonDeg <= Math.Max(r.Position.LonDeg, r.End.Value.LonDeg) && pos.LonDeg >= Math.Min(r.Position.LonDeg, r.End.Value.LonDeg));
        }
    }
}
