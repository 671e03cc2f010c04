// Stand-in for the suite's common and toolkit libraries (Torrimex.Obdatra.Common, Logging,
// Torrimex.Toolkit.*): application settings, marshalling onto the GUI thread, nautical formatting,
// percent / byte conversion, the string table (Strings.en.txt beside the program), exception
// publishing, trace logging and actions over a snapshot of a list. The namespaces the weather files
// import without using anything from them are declared here, each with an internal marker type so
// that they exist in this assembly.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common
{
    /// <summary>The suite's settings for the weather pane.</summary>
    public static class AppSettingsHelper
    {
        /// <summary>Milliseconds between redraws of the weather canvas.</summary>
        public static int WeatherRedrawParameter { get { return 10000; } }
        public static double PanFactor { get { return 0.25; } }
        public static int PanRepeatInterval { get { return 400; } }
        public static int PanZoneSize { get { return 24; } }
        public static double ZoomFactor { get { return 2.0; } }
        public static int MinZoomFrame { get { return 10; } }
        public static bool ShowNavigationText { get { return true; } }
    }

    public static class SingletonApplicationContext
    {
        /// <summary>
        /// Runs the delegate on the GUI thread of the application's first open form (at once when
        /// already on it or when no form is open); synchronous waits for it to finish.
        /// </summary>
        public static void Invoke(Delegate method, bool synchronous, params object[] args)
        {
            Form gui = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (gui == null || !gui.InvokeRequired) method.DynamicInvoke(args);
            else if (synchronous) gui.Invoke(method, args);
            else gui.BeginInvoke(method, args);
        }
    }

    /// <summary>Formats degrees as "ns.Latitude" (34°02.276'N) or "ns.Longitude" (095°34.082'W).</summary>
    public class NauticalFormatProvider : IFormatProvider, ICustomFormatter
    {
        public static NauticalFormatProvider Instance { get; } = new NauticalFormatProvider();

        public object GetFormat(Type formatType) { return formatType == typeof(ICustomFormatter) ? this : null; }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            bool latitude = format == "ns.Latitude";
            if (!latitude && format != "ns.Longitude")
            {
                IFormattable formattable = arg as IFormattable;
                return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : Convert.ToString(arg, CultureInfo.CurrentCulture);
            }
            double deg = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
            char hemisphere = latitude ? (deg < 0 ? 'S' : 'N') : (deg < 0 ? 'W' : 'E');
            double minutesTotal = Math.Round(Math.Abs(deg) * 60, 3);
            int whole = (int)(minutesTotal / 60);
            return string.Format(CultureInfo.InvariantCulture, latitude ? "{0:00}°{1:00.000}'{2}" : "{0:000}°{1:00.000}'{2}", whole, minutesTotal - whole * 60, hemisphere);
        }
    }

    public static class Conversion
    {
        public static byte PercentageToByte(float percentage)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(100, percentage)) * byte.MaxValue / 100);
        }

        public static float BytesToPercentage(byte value)
        {
            return (float)Math.Round(value * 100.0 / byte.MaxValue);
        }
    }
}

namespace Torrimex.Obdatra.Logging
{
    public class TraceLogFilter
    {
        public static TraceLogFilter Default { get; } = new TraceLogFilter();

        public void WriteLine(TraceLevel level, string message) { Trace.WriteLine(level + ": " + message); }
    }
}

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>The English strings, "key=value" lines of Strings.en.txt; a missing key gives the key.</summary>
    public static class LT
    {
        static readonly Lazy<Dictionary<string, string>> _Strings = new Lazy<Dictionary<string, string>>(Load);

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings.en.txt");
            if (!File.Exists(path)) return strings;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line[0] != '#') strings[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return strings;
        }

        public static string Get(string key)
        {
            string value;
            return _Strings.Value.TryGetValue(key, out value) ? value : key;
        }
    }
}

namespace Torrimex.Toolkit.ExceptionManagement
{
    public static class ExceptionManager
    {
        public static void Publish(Exception e) { Trace.WriteLine("Exception: " + e); }
    }
}

namespace Torrimex.Toolkit.Collections
{
    public static class DoActionPerItems<T>
    {
        /// <summary>Runs the action on each item the predicate takes, over a snapshot of the list.</summary>
        public static void Execute(List<T> items, Predicate<T> predicate, Action<T> action)
        {
            foreach (T item in items.ToArray())
            {
                if (predicate(item)) action(item);
            }
        }
    }
}

namespace Torrimex.Obdatra.Configuration { internal static class NamespaceMarker { } }
namespace Torrimex.Obdatra.Applications.Canvas { internal static class NamespaceMarker { } }
namespace Torrimex.Obdatra.Common.Location { internal static class NamespaceMarker { } }
namespace Torrimex.Obdatra.Common.Settings { internal static class NamespaceMarker { } }
namespace Torrimex.Obdatra.Common.UnitConversion.Constants { internal static class NamespaceMarker { } }
namespace Torrimex.Obdatra.Diag { internal static class NamespaceMarker { } }
namespace Torrimex.Toolkit.TraceListener.Utility { internal static class NamespaceMarker { } }
namespace Navsuite.Configuration { internal static class NamespaceMarker { } }
namespace TraceListenerUtilities { internal static class NamespaceMarker { } }
