// Stand-in for the Unity engine: Material and Shader. A material stores the properties set on it (floats
// and ints share a slot, as do colours and vectors) and returns them; a property never set reads as zero.
// Property ids come from Shader.PropertyToID. Shaders are blank placeholders found by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        /// The renderer whose own copy this is (see Renderer.material).
        internal Renderer owner;

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        /// The material a renderer shows when it was given none: the default shader in white.
        internal static Material Blank()
        {
            var m = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            m.color = Color.white;
            return m;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => floats.ContainsKey(nameID) || vectors.ContainsKey(nameID) || textures.ContainsKey(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => vectors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => vectors.TryGetValue(nameID, out Vector4 v) ? (Color)v : new Color(0f, 0f, 0f, 0f);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture t) ? t : null;

        /// The names of the properties of that type set on the material (colours count as vectors, ints as floats).
        public string[] GetPropertyNames(MaterialPropertyType type)
            => (type == MaterialPropertyType.Texture ? textures.Keys : type == MaterialPropertyType.Vector ? vectors.Keys
                : type == MaterialPropertyType.Float ? floats.Keys : Enumerable.Empty<int>()).Select(Shader.NameOf).ToArray();
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// The same id for the same name, for the whole run.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (ids) return ids.First(p => p.Value == id).Key;
        }

        /// A blank placeholder shader by that name (no shader code exists here).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out Shader s) || s == null) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public enum MaterialPropertyType { Float, Int, Vector, Matrix, Texture }
}
