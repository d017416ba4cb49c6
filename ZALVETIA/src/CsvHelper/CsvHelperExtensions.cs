/*
 * Reads CSV text held in a string or a Unity TextAsset through CsvHelper, and adds lenient field
 * getters. Each ReadCSV entry point hands its data to a private ReadLines overload. That overload
 * builds a CsvReader from the given configuration or the default one, consumes the header row when
 * the configuration says there is one, and passes each later row that passes the optional filter
 * to the callback. Any exception is logged and not rethrown. The SafeTryGetField and
 * SafeTryGetEnum helpers read the current row of a CsvReader, such as the one the callback
 * receives.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using CsvConfiguration = CsvHelper.Configuration.Configuration;

namespace CsvHelper
{
    public static class CsvHelperExtensions
    {
        /// <summary>
        /// Parses CSV from an in-memory string. Any exception, including one thrown by the filter
        /// or the callback, is logged and swallowed, so reading stops at the failing row.
        /// </summary>
        public static void ReadCSV(this string text, Action<CsvReader> lineCallback,
        Func<CsvReader, bool> filterPredicate = null, CsvConfiguration config = null)
        {
            try
            {
                ReadLines(text, lineCallback, filterPredicate, config);
            }
            catch (Exception exception)
            {
                Debug.LogError($"[CsvHelperExtensions] Error loading lines from string:\n{exception}");
            }
        }

        /// <summary>
        /// Works like the string form, but reads the asset's raw bytes, which are decoded as UTF-8.
        /// The log message names the asset.
        /// </summary>
        public static void ReadCSV(this TextAsset textAsset, Action<CsvReader> lineCallback, Func<CsvReader, bool> filterPredicate = null, CsvConfiguration config = null)
        {
            try
            {
                ReadLines(textAsset.bytes, lineCallback, filterPredicate, config);
            }
            catch (Exception exception)
            {
                Debug.LogError($"[CsvHelperExtensions] Error loading lines from {textAsset.name}:\n{exception}");
            }
        }

        /// <summary>
        /// A StreamReader given UTF-8 also detects a byte-order mark. The nested usings dispose the
        /// reader, stream reader and memory stream, whether the loop ends normally or an exception
        /// escapes to ReadCSV.
        /// </summary>
        static void ReadLines(byte[] bytes, Action<CsvReader> lineCallback, Func<CsvReader, bool> filterPredicate, CsvConfiguration config = null)
        {
            using (var memoryStream = new MemoryStream(bytes))
            using (var streamReader = new StreamReader(memoryStream, Encoding.UTF8))
            using (var csv = (config == null) ? new CsvHelper.CsvReader(streamReader) : new CsvHelper.CsvReader(streamReader, config))
            {
                // The header row is read first, so fields can be found by column name.
                if (csv.Configuration.HasHeaderRecord && csv.Read()) csv.ReadHeader();
                // Read returns false at the end of the data, so an empty or header-only input
                // never reaches the filter or the callback.
                while (csv.Read())
                {
                    // A null filter accepts every row. Otherwise the filter sees the reader on the
                    // current row and can inspect its fields before the callback does.
                    if ((filterPredicate == null || filterPredicate(csv)))
                    {
                        // With no callback, rows are still read and filtered, but nothing else
                        // happens.
                        if (lineCallback != null)
                        {
                            lineCallback(csv);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the byte overload, but reads straight from the string with no
        /// decoding step.
        /// </summary>
        static void ReadLines(string text, Action<CsvReader> lineCallback, Func<CsvReader, bool> filterPredicate, CsvConfiguration config = null)
        {
            using (var stringReader = new StringReader(text))
            using (var csv = (config == null) ? new CsvHelper.CsvReader(stringReader) : new CsvHelper.CsvReader(stringReader, config))
            {
                // The header row is read first, so fields can be found by column name.
                if (csv.Configuration.HasHeaderRecord && csv.Read()) csv.ReadHeader();
                while (csv.Read())
                {
                    if ((filterPredicate == null || filterPredicate(csv)))
                    {
                        if (lineCallback != null)
                        {
                            lineCallback(csv);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns true only when the named field exists and is non-null. On a miss, value is set
        /// to null.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, string name, out string value)
        {
            if (!csv.TryGetField(name, out value))
            {
                value = null;
                return false;
            }
            return value != null;
        }

        /// <summary>
        /// Column-index form, where CsvHelper indices start at 0.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, int column, out string value)
        {
            if (!csv.TryGetField(column, out value))
            {
                value = null;
                return false;
            }
            return value != null;
        }

        /// <summary>
        /// AllowDecimalPoint lets "12.0" parse as 12, but "12.5" still fails because its fraction
        /// is not zero. Invariant culture fixes '.' as the separator whatever the device locale. On
        /// failure, value is 0.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, string name, out int value)
        {
            return int.TryParse(csv.GetField(name), NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        public static bool SafeTryGetField(this CsvReader csv, int column, out int value)
        {
            return int.TryParse(csv.GetField(column), NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Always returns true. Value is true only for the exact strings 1, True, true, Yes, yes
        /// and checked, so "TRUE", "no", empty and null all give false.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, string name, out bool value)
        {
            string str = csv.GetField(name);
            value = (str == "1" || str == "True" || str == "true" || str == "Yes" || str == "checked" || str == "yes");
            return true;
        }

        public static bool SafeTryGetField(this CsvReader csv, int column, out bool value)
        {
            string str = csv.GetField(column);
            value = (str == "1" || str == "True" || str == "true" || str == "Yes" || str == "checked" || str == "yes");
            return true;
        }

        /// <summary>
        /// A missing field gives defaultValue and false. Otherwise a trailing % is removed and
        /// scales the result by 0.01, and commas become dots, so "25%" gives 0.25 and "1,5" gives
        /// 1.5. A present but unparsable field returns false with value 0, not defaultValue.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, string name, out float value, float defaultValue = default(float))
        {
            string str;
            if (!csv.TryGetField<string>(name, out str))
            {
                value = defaultValue;
                return false;
            }

            float multiplier = 1f;
            // The IsNullOrEmpty check keeps the last-character test from indexing an empty string.
            if (!string.IsNullOrEmpty(str) && str[str.Length - 1] == '%')
            {
                str = str.Substring(0, str.Length - 1);
                multiplier = 0.01f;
            }

            // NumberStyles.Float allows surrounding whitespace, a sign, a decimal point and an
            // exponent, but no group separators.
            str = str.Replace(',', '.');
            if (!float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            // Scaling after parsing keeps signs working, so "-12.5%" gives -0.125.
            value *= multiplier;
            return true;
        }

        /// <summary>
        /// Column-index form of the float getter, with the same rules.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, int column, out float value, float defaultValue = default(float))
        {
            string str;
            if (!csv.TryGetField<string>(column, out str))
            {
                value = defaultValue;
                return false;
            }

            float multiplier = 1f;
            if (!string.IsNullOrEmpty(str) && str[str.Length - 1] == '%')
            {
                str = str.Substring(0, str.Length - 1);
                multiplier = 0.01f;
            }

            str = str.Replace(',', '.');
            if (!float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            value *= multiplier;
            return true;
        }

        /// <summary>
        /// Double-precision form of the float getter, so "50%" gives 0.5 and a missing field gives
        /// defaultValue.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, string name, out double value, double defaultValue = default(double))
        {
            string str;
            if (!csv.TryGetField<string>(name, out str))
            {
                value = defaultValue;
                return false;
            }

            double multiplier = 1d;
            if (!string.IsNullOrEmpty(str) && str[str.Length - 1] == '%')
            {
                str = str.Substring(0, str.Length - 1);
                multiplier = 0.01d;
            }

            str = str.Replace(',', '.');
            if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            value *= multiplier;
            return true;
        }

        /// <summary>
        /// Column-index form of the double getter.
        /// </summary>
        public static bool SafeTryGetField(this CsvReader csv, int column, out double value, double defaultValue = default(double))
        {
            string str;
            if (!csv.TryGetField<string>(column, out str))
            {
                value = defaultValue;
                return false;
            }

            double multiplier = 1d;
            if (!string.IsNullOrEmpty(str) && str[str.Length - 1] == '%')
            {
                str = str.Substring(0, str.Length - 1);
                multiplier = 0.01d;
            }

            str = str.Replace(',', '.');
            if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            value *= multiplier;
            return true;
        }

        /// <summary>
        /// Parses the field as an enum name, ignoring case. Enum.Parse also accepts numeric strings
        /// and comma-separated flag names. Any exception, such as for an empty or unknown name,
        /// yields default and false.
        /// </summary>
        public static bool SafeTryGetEnum<TEnum>(this CsvReader csv, string name, out TEnum value) where TEnum : struct
        {
            if (!csv.TryGetField<string>(name, out string enumName))
            {
                value = default;
                return false;
            }
            try
            {
                value = (TEnum)Enum.Parse(typeof(TEnum), enumName, true);
                return true;
            }
            catch
            {
                value = default;
                return false;
            }
        }

        /// <summary>
        /// Column-index form of the enum getter.
        /// </summary>
        public static bool SafeTryGetEnum<TEnum>(this CsvReader csv, int column, out TEnum value) where TEnum : struct
        {
            if (!csv.TryGetField<string>(column, out string enumName))
            {
                value = default;
                return false;
            }
            try
            {
                value = (TEnum)Enum.Parse(typeof(TEnum), enumName, true);
                return true;
            }
            catch
            {
                value = default;
                return false;
            }
        }
    }
}
