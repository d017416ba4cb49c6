// Stands in for Unity's UnityEngine.PlayerPrefs: int/float/string values kept in a JSON file
// (PlayerPrefs.json) under persistentDataPath, loaded on first use and written by Save (and on quit).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Nothing in this stub throws it; Unity throws it on the web when setting a value would push
    /// the preferences past their allotted storage.
    /// </summary>
    public class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error)
        {
        }
    }

    public class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (KeyValuePair<string, JToken> entry in JObject.Parse(File.ReadAllText(FilePath)))
                        {
                            JToken value = entry.Value["value"];
                            switch ((string)entry.Value["type"])
                            {
                                case "int":
                                    _values[entry.Key] = (int)value;
                                    break;
                                case "float":
                                    _values[entry.Key] = (float)value;
                                    break;
                                default:
                                    _values[entry.Key] = (string)value;
                                    break;
                            }
                        }
                    }
                }
                return _values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (_values == null)
            {
                return;
            }
            var json = new JObject();
            foreach (KeyValuePair<string, object> entry in _values)
            {
                string type = entry.Value is int ? "int" : entry.Value is float ? "float" : "string";
                json[entry.Key] = new JObject { ["type"] = type, ["value"] = JToken.FromObject(entry.Value) };
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, json.ToString());
        }

        /// <summary>Forgets the values in memory; the next use reads the file again.</summary>
        internal static void Reset() => _values = null;
    }
}
