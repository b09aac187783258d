// Stand-in for the outside library De.Lantavo.Common (namespace De.Lantavo.Common.Localization): the metric and
// imperial measurement systems, culture-aware formatting and localized strings read from Strings*.txt files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// A length unit, defined by how many millimetres one unit is and how many decimals it is shown with.
    /// </summary>
    public class LantavoLengthUnit
    {
        private readonly double _millimetresPerUnit;
        private readonly int _decimals;

        public LantavoLengthUnit(double millimetresPerUnit, int decimals)
        {
            _millimetresPerUnit = millimetresPerUnit;
            _decimals = decimals;
        }

        /// <summary>
        /// Converts millimetres to this unit and rounds to its decimals.
        /// </summary>
        public double FromStandardRounded(double millimetres)
        {
            return Math.Round(millimetres / _millimetresPerUnit, _decimals, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// A measurement system: metric (millimetres) or imperial (inches).
    /// </summary>
    public class LantavoMeasurementSystem
    {
        public LantavoMeasurementSystem(bool isImperial, LantavoLengthUnit length)
        {
            IsImperial = isImperial;
            Length = length;
        }

        public bool IsImperial { get; }

        public LantavoLengthUnit Length { get; }
    }

    public static class LantavoConversion
    {
        private static readonly LantavoMeasurementSystem[] _systems = new LantavoMeasurementSystem[]
        {
            new LantavoMeasurementSystem(false, new LantavoLengthUnit(1.0, 0)),
            new LantavoMeasurementSystem(true, new LantavoLengthUnit(25.4, 2))
        };

        /// <summary>
        /// The metric system, then the imperial one.
        /// </summary>
        public static IEnumerable<LantavoMeasurementSystem> AvailableSystems
        {
            get { return _systems; }
        }

        /// <summary>
        /// Starts as the metric system.
        /// </summary>
        public static LantavoMeasurementSystem CurrentSystem { get; set; } = _systems[0];
    }

    public static class LantavoConversionTools
    {
        public const string SizeStringSeparatorString = "x";
    }

    /// <summary>
    /// Gives the current UI culture.
    /// </summary>
    public class LantavoCulture
    {
        public CultureInfo Culture
        {
            get { return CultureInfo.CurrentUICulture; }
        }
    }

    public static class LantavoLocalization
    {
        private static readonly LantavoCulture _currentCulture = new LantavoCulture();

        public static LantavoCulture CurrentCulture
        {
            get { return _currentCulture; }
        }

        /// <summary>
        /// string.Format with the current culture.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }

    public static class LantavoLocalizationExtensions
    {
        // Parsed strings files by full path; a missing file is kept as an empty dictionary.
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> _files =
            new ConcurrentDictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        /// <summary>
        /// Looks the key up in Strings.&lt;culture name&gt;.txt, then Strings.&lt;two-letter name&gt;.txt, then
        /// Strings.txt, all in AppContext.BaseDirectory; the first file that has the key wins. A key
        /// found nowhere gives the key itself.
        /// </summary>
        public static string GetLocalizedStringForKey(this CultureInfo culture, string key)
        {
            List<string> fileNames = new List<string>();
            if (!string.IsNullOrEmpty(culture.Name))
            {
                fileNames.Add("Strings." + culture.Name + ".txt");
            }
            if (!string.IsNullOrEmpty(culture.TwoLetterISOLanguageName) && culture.TwoLetterISOLanguageName != culture.Name)
            {
                fileNames.Add("Strings." + culture.TwoLetterISOLanguageName + ".txt");
            }
            fileNames.Add("Strings.txt");

            foreach (string fileName in fileNames)
            {
                string path = Path.Combine(AppContext.BaseDirectory, fileName);
                Dictionary<string, string> strings = _files.GetOrAdd(path, ReadStringsFile);
                string value;
                if (strings.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            return key;
        }

        /// <summary>
        /// Reads key=value lines; blank lines, lines starting with # and lines without = are skipped.
        /// Key and value are trimmed; within one file the first line for a key wins.
        /// </summary>
        private static Dictionary<string, string> ReadStringsFile(string path)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(path))
            {
                return strings;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int separator = trimmed.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                strings.TryAdd(trimmed.Substring(0, separator).Trim(), trimmed.Substring(separator + 1).Trim());
            }

            return strings;
        }
    }
}
