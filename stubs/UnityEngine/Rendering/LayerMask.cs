// Stand-in for the Unity engine: LayerMask and the project's layer names. Unity's built-in layers keep
// their numbers; every other layer name the game asks for is taken as a layer of the project, given the
// next free user layer (8 upwards) the first time it is named and the same number from then on.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct LayerMask
    {
        [SerializeField] [JsonProperty("m_Bits")] int m_Mask;

        static readonly string[] layers = new string[32];
        static readonly Dictionary<string, int> byName = new Dictionary<string, int>();

        static LayerMask()
        {
            Define(0, "Default");
            Define(1, "TransparentFX");
            Define(2, "Ignore Raycast");
            Define(4, "Water");
            Define(5, "UI");
        }

        static void Define(int layer, string name)
        {
            layers[layer] = name;
            byName[name] = layer;
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// The layer's number; -1 for an empty name or when all 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                if (byName.TryGetValue(layerName, out int layer)) return layer;
                for (int i = 8; i < 32; i++)
                    if (layers[i] == null) { Define(i, layerName); return i; }
                return -1;
            }
        }

        /// The layer's name; "" for a layer with none.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            lock (layers) return layers[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
