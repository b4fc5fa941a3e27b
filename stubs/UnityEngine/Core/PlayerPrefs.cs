// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = System.IO.File.Exists(File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                return prefs;
            }
        }

        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Prefs, Formatting.Indented));

        public static int GetInt(string key, int defaultValue = 0)
            => Prefs.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f)
            => Prefs.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static void DeleteAll() { Prefs.Clear(); Save(); }

        /// Forgets the cached values (the host's Reset: the next read goes back to the file).
        internal static void Reload() => prefs = null;
    }
}
