// Stand-in for the Unity engine: Resources, reading the data files under <app base>/Resources/.
// A TextAsset is any text file; a ScriptableObject is <path>.json under JsonUtility's rules; a Sprite is a
// blank placeholder named after its file. The same path and type give the same asset each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out Object asset) && asset) return asset;
            string file = FileFor(path, type);
            if (file == null) return null;
            asset = Read(file, type);
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                loaded[(path, type)] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
                .Select(f => Load<T>(Path.ChangeExtension(f, null))).Where(a => a != null).Distinct().ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Engine.Find(typeof(T), true).Concat(loaded.Values.Where(a => a is T && a)).OfType<T>().Distinct().ToArray();

        static string FileFor(string path, Type type)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return files.FirstOrDefault(f => f.EndsWith(".json"));
            return files.FirstOrDefault();
        }

        static Object Read(string file, Type type)
        {
            // Loading as plain Object gives a TextAsset of the file's bytes whatever the file
            // holds, and any type not handled below gives null; Unity returns the asset in its own
            // type.
            if (type == typeof(Object) || type == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(file));
            if (type == typeof(Sprite)) return new Sprite();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                SerializedFields.FillDefaults(so);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                Messages.CallOnAsset(so, "Awake");
                Messages.CallOnAsset(so, "OnEnable");
                return so;
            }
            return null;
        }

        internal static void Reset() => loaded.Clear();
    }
}
