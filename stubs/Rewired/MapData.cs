// Stand-in for the Rewired input system's mapping data (namespace Rewired.Data.Mapping): map
// categories, layouts, the controllers' elements and the default controller maps, read from
// Resources/Rewired/maps.txt; and the user data file (same format) under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    /// An element of a controller: a button read from a KeyCode or an axis read by name.
    internal class ElementDefinition
    {
        public int Id;
        public string Name;
        public ControllerElementType Type;
        public KeyCode Key;
        public string AxisName;

        /// The element's value now, or in the previous frame (in FixedUpdate: at the previous fixed step).
        public float Value(bool prev)
        {
            if (Type == ControllerElementType.Button)
            {
                bool held;
                if (Engine.inFixedUpdate) held = prev ? Input.HeldAtPreviousFixedStep(Key) : Input.HeldForFixedStep(Key);
                else
                {
                    held = Input.GetKey(Key);
                    if (prev) held = (held && !Input.GetKeyDown(Key)) || Input.GetKeyUp(Key);
                }
                return held ? 1f : 0f;
            }
            if (prev) return MapData.previousAxes.TryGetValue(AxisName, out float v) ? v : 0f;
            return Input.GetAxisRaw(AxisName);
        }
    }

    /// The mapping data and the user data store's file format.
    public static class MapData
    {
        static bool loaded;
        static readonly Dictionary<int, string> categories = new Dictionary<int, string>();
        static readonly Dictionary<(ControllerType, int), string> layouts = new Dictionary<(ControllerType, int), string>();
        static readonly Dictionary<(ControllerType, int), ElementDefinition> elements = new Dictionary<(ControllerType, int), ElementDefinition>();
        static readonly List<ControllerMap> defaultMaps = new List<ControllerMap>();
        internal static readonly Dictionary<string, float> previousAxes = new Dictionary<string, float>();
        static int nextMapId = 1;

        internal static List<ControllerMap> DefaultMaps { get { Load(); return defaultMaps; } }

        internal static int CategoryId(string name)
        {
            Load();
            foreach (var c in categories) if (c.Value == name) return c.Key;
            return -1;
        }

        internal static int LayoutId(ControllerType type, string name)
        {
            Load();
            foreach (var l in layouts) if (l.Key.Item1 == type && l.Value == name) return l.Key.Item2;
            return -1;
        }

        internal static ElementDefinition Element(ControllerType type, int id)
        {
            Load();
            if (elements.TryGetValue((type, id), out var def)) return def;
            if (type != ControllerType.Keyboard || id <= 0 || id >= (int)KeyCode.Mouse0 || !Enum.IsDefined(typeof(KeyCode), id)) return null;
            def = new ElementDefinition { Id = id, Name = KeyName((KeyCode)id), Type = ControllerElementType.Button, Key = (KeyCode)id };
            elements[(type, id)] = def;
            return def;
        }

        /// Keyboard key names: "ESC", "Left Arrow", "Space", digits without "Alpha".
        static string KeyName(KeyCode key)
        {
            if (key == KeyCode.Escape) return "ESC";
            string s = key.ToString();
            if (s.StartsWith("Alpha")) return s.Substring(5);
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && (char.IsUpper(s[i]) || (char.IsDigit(s[i]) && !char.IsDigit(s[i - 1])))) b.Append(' ');
                b.Append(s[i]);
            }
            return b.ToString();
        }

        internal static void RememberAxes()
        {
            foreach (var def in elements.Values)
                if (def.Type == ControllerElementType.Axis) previousAxes[def.AxisName] = Input.GetAxisRaw(def.AxisName);
        }

        /// Whether any element of the controller gives input this frame.
        internal static bool AnyActive(ControllerType type)
        {
            Load();
            if (type == ControllerType.Keyboard)
            {
                for (int k = 1; k < (int)KeyCode.Mouse0; k++)
                    if (Input.GetKey((KeyCode)k)) return true;
                return false;
            }
            foreach (var e in elements)
                if (e.Key.Item1 == type && e.Value.Value(false) != 0f) return true;
            return false;
        }

        internal static void Reset()
        {
            loaded = false;
            categories.Clear();
            layouts.Clear();
            elements.Clear();
            defaultMaps.Clear();
            previousAxes.Clear();
        }

        static void Load()
        {
            if (loaded) return;
            loaded = true;
            var asset = Resources.Load<TextAsset>("Rewired/maps");
            if (asset == null)
            {
                Debug.LogError("Rewired: Resources/Rewired/maps.txt not found: no controller maps");
                return;
            }
            ControllerMap current = null;
            List<ControllerMap> block = null;
            foreach (var raw in asset.text.Split('\n'))
            {
                var cols = Columns(raw);
                if (cols == null) continue;
                switch (cols[0])
                {
                    case "category":
                        categories[Int(cols[1])] = cols[2];
                        break;
                    case "layout":
                        layouts[(Type(cols[1]), Int(cols[2]))] = cols[3];
                        break;
                    case "element":
                        var def = new ElementDefinition { Id = Int(cols[2]), Name = cols[3], Type = cols[4] == "axis" ? ControllerElementType.Axis : ControllerElementType.Button };
                        if (def.Type == ControllerElementType.Button) def.Key = Enum.Parse<KeyCode>(cols[5]);
                        else def.AxisName = cols[5];
                        elements[(Type(cols[1]), def.Id)] = def;
                        break;
                    case "controllermap":
                        block = new List<ControllerMap>();
                        var type = Type(cols[1]);
                        var names = cols[3] == "*" ? layouts.Where(l => l.Key.Item1 == type).Select(l => l.Value) : cols[3].Split(',').Select(n => n.Trim());
                        foreach (var layoutName in names)
                        {
                            current = NewMap(type, CategoryId(cols[2]), LayoutId(type, layoutName));
                            block.Add(current);
                            defaultMaps.Add(current);
                        }
                        break;
                    case "bind":
                        foreach (var map in block) map.maps.Add(Binding(map, cols));
                        break;
                    default:
                        Debug.LogError("Rewired: maps.txt: unknown line: " + raw.Trim());
                        break;
                }
            }
        }

        static ControllerMap NewMap(ControllerType type, int category, int layout)
        {
            if (category < 0 || layout < 0) Debug.LogError("Rewired: maps.txt names an unknown category or layout");
            return new ControllerMap { id = nextMapId++, controllerType = type, controllerId = 0, categoryId = category, layoutId = layout };
        }

        /// bind | action id | + or - | element (a KeyCode name on the keyboard) | full, + or - for axes | invert
        static ActionElementMap Binding(ControllerMap map, string[] cols)
        {
            var aem = new ActionElementMap
            {
                id = ControllerMap.NextElementMapId(),
                actionId = Int(cols[1]),
                axisContribution = cols[2] == "-" ? Pole.Negative : Pole.Positive,
                controllerMap = map,
            };
            if (map.controllerType == ControllerType.Keyboard)
            {
                aem.keyCode = Enum.Parse<KeyCode>(cols[3]);
                aem.elementIdentifierId = (int)aem.keyCode;
                aem.elementType = ControllerElementType.Button;
            }
            else
            {
                var def = elements.FirstOrDefault(e => e.Key.Item1 == map.controllerType && e.Value.Name == cols[3]).Value;
                if (def == null) Debug.LogError("Rewired: maps.txt: unknown " + map.controllerType + " element " + cols[3]);
                aem.elementIdentifierId = def?.Id ?? -1;
                aem.elementType = def?.Type ?? ControllerElementType.Button;
                if (aem.elementType == ControllerElementType.Axis)
                    aem.axisRange = cols.Length > 4 && cols[4] == "+" ? AxisRange.Positive : cols.Length > 4 && cols[4] == "-" ? AxisRange.Negative : AxisRange.Full;
                aem.invert = cols.Length > 5 && cols[5] == "invert";
            }
            return aem;
        }

        static string[] Columns(string raw)
        {
            int hash = raw.IndexOf('#');
            var line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
            if (line.Length == 0) return null;
            return line.Split('|').Select(c => c.Trim()).ToArray();
        }

        static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        static ControllerType Type(string s) => Enum.Parse<ControllerType>(s);

        // ---- user data ----

        static string UserDataPath(Player player) => Path.Combine(Application.persistentDataPath, "Rewired", "Player" + player.id.ToString(CultureInfo.InvariantCulture) + ".txt");

        internal static void SaveUserData(Player player)
        {
            if (player.maps.Count == 0) return;
            var b = new StringBuilder();
            b.Append("# Rewired user data: the controller maps of player ").Append(player.name).Append('\n');
            foreach (var map in player.maps)
            {
                b.Append("controllermap | ").Append(map.controllerType).Append(" | ").Append(categories[map.categoryId])
                 .Append(" | ").Append(layouts[(map.controllerType, map.layoutId)]).Append('\n');
                foreach (var aem in map.maps)
                {
                    b.Append("bind | ").Append(aem.actionId.ToString(CultureInfo.InvariantCulture))
                     .Append(" | ").Append(aem.axisContribution == Pole.Negative ? "-" : "+").Append(" | ");
                    if (map.controllerType == ControllerType.Keyboard) b.Append(aem.keyCode);
                    else
                    {
                        b.Append(aem.elementIdentifierName);
                        if (aem.elementType == ControllerElementType.Axis)
                            b.Append(" | ").Append(aem.axisRange == AxisRange.Positive ? "+" : aem.axisRange == AxisRange.Negative ? "-" : "full")
                             .Append(aem.invert ? " | invert" : "");
                    }
                    b.Append('\n');
                }
            }
            var path = UserDataPath(player);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, b.ToString());
        }

        /// Puts the saved maps in place of the player's maps of the same controller, category and layout.
        internal static void LoadUserData(Player player)
        {
            var path = UserDataPath(player);
            if (player.maps.Count == 0 || !File.Exists(path)) return;
            ControllerMap current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var cols = Columns(raw);
                if (cols == null) continue;
                if (cols[0] == "controllermap")
                {
                    var type = Type(cols[1]);
                    int category = CategoryId(cols[2]), layout = LayoutId(type, cols[3]);
                    current = player.maps.Find(m => m.controllerType == type && m.categoryId == category && m.layoutId == layout);
                    current?.maps.Clear();
                }
                else if (cols[0] == "bind" && current != null)
                {
                    current.maps.Add(Binding(current, cols));
                }
            }
        }
    }
}
