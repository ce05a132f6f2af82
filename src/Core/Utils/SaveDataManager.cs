/*
 * Persists numbers under string keys. Every value is a double in one static dictionary, loaded on
 * first use from savedata.json in the persistent data folder and rewritten whole on each Set.
 * Ints, bools (stored as 1 or 0) and floats convert to and from double, and a getter returns the
 * default when its key is absent.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Core.Utils
{
    // Saved numbers and flags: kept in memory, written to a JSON file in the data folder on each change.
    // A sub-key is appended to its key ("level_state" + "3" is "level_state3").
    public class SaveDataManager
    {
        private const string FILE_NAME = "savedata.json";

        private static SaveDataManager s_instance;
        private static Dictionary<string, double> s_values;

        public static SaveDataManager Instance
        {
            get { return s_instance ?? (s_instance = new SaveDataManager()); }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // The cast truncates toward zero, so a stored 2.9 reads as 2.
            return (int)Get(key, defaultValue);
        }

        public static int GetInt(string key, string subKey, int defaultValue = 0)
        {
            // Level 12 under "level_state" is stored as "level_state12".
            return GetInt(key + subKey, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetInt(string key, string subKey, int value)
        {
            Set(key + subKey, value);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            // Any non-zero stored value reads as true.
            return Get(key, defaultValue ? 1 : 0) != 0;
        }

        public static bool GetBool(string key, string subKey, bool defaultValue = false)
        {
            return GetBool(key + subKey, defaultValue);
        }

        public static void SetBool(string key, bool value)
        {
            Set(key, value ? 1 : 0);
        }

        public static void SetBool(string key, string subKey, bool value)
        {
            Set(key + subKey, value ? 1 : 0);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return (float)Get(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public void Save()
        {
            // Serialises the whole dictionary every time; the static setters reach this through
            // Instance.
            File.WriteAllText(GetPath(), JsonSerializer.Serialize(Values));
        }

        // Drops the memory copy; the next read loads the file again.
        public static void ResetCache()
        {
            // The host calls this before booting so state comes fresh from the file.
            s_values = null;
        }

        private static Dictionary<string, double> Values
        {
            get
            {
                if (s_values == null)
                {
                    string path = GetPath();
                    // A missing file starts an empty store; a file that is not valid JSON makes
                    // Deserialize throw.
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(path))
                        : new Dictionary<string, double>();
                }
                return s_values;
            }
        }

        private static double Get(string key, double defaultValue)
        {
            double value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        private static void Set(string key, double value)
        {
            Values[key] = value;
            // Every Set writes the file at once, so n sets mean n writes.
            Instance.Save();
        }

        private static string GetPath()
        {
            return Path.Combine(Application.persistentDataPath, FILE_NAME);
        }
    }
}
