// Stand-in for Unity's UnityEngine.PlayerPrefs (DrainPlan runs without Unity).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Preferences kept in "playerprefs.json" under Application.persistentDataPath: read on first
    /// use, written only by Save. Ints are stored as JSON numbers, strings as JSON strings.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    Load();
                }
                return values;
            }
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out object value) && value is int number ? number : 0;
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out object value) && value is string text ? text : "";
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            // Unity also writes preferences to disk on quit, but this stub does not.
            string json = JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(FilePath, json);
        }

        /// <summary>Forgets the in-memory values; the next access reads the file again.</summary>
        internal static void Reload()
        {
            values = null;
        }

        private static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath))
            {
                return;
            }
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                if (property.Value.ValueKind == JsonValueKind.Number)
                {
                    // Unity's PlayerPrefs also stores floats, but GetInt32 throws a
                    // FormatException for a number with a fraction or one outside the int range.
                    values[property.Name] = property.Value.GetInt32();
                }
                else
                {
                    values[property.Name] = property.Value.GetString();
                }
            }
        }
    }
}
