// Stand-in for Unity's PlayerPrefs: kept in prefs.txt under Application.persistentDataPath (see README).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> "i:123" or "f:1.5"; file lines are key=type:value
        static Dictionary<string, string> prefs;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                string path = FilePath;
                if (prefs != null && loadedFrom == path) return prefs;
                prefs = new Dictionary<string, string>();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        int eq = line.LastIndexOf('=');
                        if (eq > 0) prefs[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return prefs;
            }
        }

        static string Get(string key, char type)
        {
            string v;
            return Prefs.TryGetValue(key, out v) && v.Length > 2 && v[0] == type && v[1] == ':' ? v.Substring(2) : null;
        }

        static void Set(string key, char type, string value)
        {
            Prefs[key] = type + ":" + value;
            // Every set rewrites the whole file at once, unlike Unity, which keeps changes in
            // memory until Save is called or the application quits.
            Save();
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            int i;
            return int.TryParse(Get(key, 'i'), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }

        public static float GetFloat(string key, float defaultValue)
        {
            float f;
            return float.TryParse(Get(key, 'f'), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Prefs) sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
            string path = FilePath, tmp = path + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
            File.Move(tmp, path, true);
        }
    }
}
