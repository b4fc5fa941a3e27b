// Stand-in for the Unity engine: the legacy Input class, fed by the host (keys and named axes; the
// Input Manager's names read their keys, see InputManager.cs).
// Down and up edges last one frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) { down.Add(key); pressedSinceFixedStep.Add(key); }
            else if (!pressed && held.Remove(key)) up.Add(key);
        }

        // Input read inside FixedUpdate (Rewired's fixed-update loop): a key counts as held for a fixed step
        // if it was pressed since the previous one, so a press between two steps is not lost.
        static readonly HashSet<KeyCode> pressedSinceFixedStep = new HashSet<KeyCode>(), heldAtFixedStep = new HashSet<KeyCode>();
        internal static bool HeldForFixedStep(KeyCode key) => held.Contains(key) || pressedSinceFixedStep.Contains(key);
        internal static bool HeldAtPreviousFixedStep(KeyCode key) => heldAtFixedStep.Contains(key);
        internal static void FixedStepDone()
        {
            heldAtFixedStep.Clear();
            heldAtFixedStep.UnionWith(held);
            heldAtFixedStep.UnionWith(pressedSinceFixedStep);
            pressedSinceFixedStep.Clear();
        }
        internal static void SetAxis(string name, float value) => axes[name] = value;
        internal static void EndFrame() { down.Clear(); up.Clear(); RememberButtons(); }
        internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); pressedSinceFixedStep.Clear(); heldAtFixedStep.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKeyDown => down.Count > 0;
        public static float GetAxisRaw(string axisName) => Mathf.Clamp((axes.TryGetValue(axisName, out float v) ? v : 0f) + KeyAxis(axisName), -1f, 1f);
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        /// A named button is held while its axis is non-zero (the host sets buttons as axes of 1).
        public static bool GetButton(string buttonName) => GetAxisRaw(buttonName) != 0f;
        public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && !previousButtons.Contains(buttonName);
        static readonly HashSet<string> previousButtons = new HashSet<string>();
        static void RememberButtons()
        {
            previousButtons.Clear();
            foreach (string name in axes.Keys.Concat(ManagerAxes.Keys).Where(n => GetAxisRaw(n) != 0f)) previousButtons.Add(name);
        }
    }
}
