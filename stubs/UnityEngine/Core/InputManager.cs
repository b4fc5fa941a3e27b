// Stand-in for the Unity engine: the Input Manager's named axes and buttons, as the project settings
// define them (Resources/InputManager.txt). A name reads 1 while one of its positive keys is held, -1
// while one of its negative keys is, on top of what the host sets for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Input
    {
        static Dictionary<string, (KeyCode[] positive, KeyCode[] negative)> managerAxes;

        static Dictionary<string, (KeyCode[] positive, KeyCode[] negative)> ManagerAxes
        {
            get
            {
                if (managerAxes != null) return managerAxes;
                managerAxes = new Dictionary<string, (KeyCode[], KeyCode[])>();
                var asset = Resources.Load<TextAsset>("InputManager");
                if (asset == null) return managerAxes;
                foreach (string raw in asset.text.Split('\n'))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    string[] cols = line.Split('|').Select(c => c.Trim()).ToArray();
                    managerAxes[cols[0]] = (Keys(cols, 1), Keys(cols, 2));
                }
                return managerAxes;
            }
        }

        static KeyCode[] Keys(string[] cols, int i) => i < cols.Length
            ? cols[i].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Enum.Parse<KeyCode>).ToArray()
            : new KeyCode[0];

        static float KeyAxis(string name)
        {
            if (!ManagerAxes.TryGetValue(name, out var keys)) return 0f;
            return (keys.positive.Any(held.Contains) ? 1f : 0f) - (keys.negative.Any(held.Contains) ? 1f : 0f);
        }
    }
}
