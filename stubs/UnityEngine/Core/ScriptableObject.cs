// Stand-in for the Unity engine: ScriptableObject and TextAsset, the data assets.
using System;
using System.Text;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so);
            so.name = "";
            Messages.CallOnAsset(so, "Awake");
            Messages.CallOnAsset(so, "OnEnable");
            return so;
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() => text;
    }
}
