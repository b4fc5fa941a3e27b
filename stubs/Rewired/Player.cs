// Stand-in for the Rewired input system: a player. Its action values come from its enabled
// controller maps: a bound key or button adds +1 or -1 while held, a bound axis gives its value;
// an action's button is on from half its range, and Down/Up are the frames it changes.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        const float ButtonThreshold = 0.5f;

        internal readonly List<ControllerMap> maps = new List<ControllerMap>();

        public int id { get; }
        public string name { get; }
        /// <summary>
        /// Here descriptiveName is always the same string as name. In Rewired, a player's
        /// descriptive name is a separate setting.
        /// </summary>
        public string descriptiveName => name;
        public ControllerHelper controllers { get; }

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        // ---- action values ----

        float Value(int actionId, bool prev)
        {
            float digital = 0f, analog = 0f;
            foreach (var map in maps)
            {
                if (!map.enabled) continue;
                foreach (var aem in map.maps)
                {
                    if (aem.actionId != actionId || !aem.enabled) continue;
                    float v = aem.Value(prev);
                    if (aem.elementType == ControllerElementType.Button) digital += v;
                    else if (Mathf.Abs(v) > Mathf.Abs(analog)) analog = v;
                }
            }
            digital = Mathf.Clamp(digital, -1f, 1f);
            return Mathf.Abs(analog) > Mathf.Abs(digital) ? analog : digital;
        }

        static int Id(string actionName) => ReInput.FindAction(actionName)?.id ?? int.MinValue;

        bool Positive(int actionId, bool prev) => Value(actionId, prev) >= ButtonThreshold;
        bool Negative(int actionId, bool prev) => Value(actionId, prev) <= -ButtonThreshold;

        /// <summary>
        /// Here GetAxis and GetAxisRaw both return the same unprocessed value from Value. In
        /// Rewired, GetAxis applies the action's Input Behavior, such as sensitivity and
        /// digital-axis gravity, and GetAxisRaw skips it.
        /// </summary>
        public float GetAxis(int actionId) => Value(actionId, false);
        public float GetAxis(string actionName) => Value(Id(actionName), false);
        public float GetAxisRaw(int actionId) => Value(actionId, false);
        public float GetAxisRaw(string actionName) => Value(Id(actionName), false);

        public bool GetButton(int actionId) => Positive(actionId, false);
        public bool GetButton(string actionName) => GetButton(Id(actionName));
        public bool GetButtonDown(int actionId) => Positive(actionId, false) && !Positive(actionId, true);
        public bool GetButtonDown(string actionName) => GetButtonDown(Id(actionName));
        public bool GetButtonUp(int actionId) => !Positive(actionId, false) && Positive(actionId, true);
        public bool GetButtonUp(string actionName) => GetButtonUp(Id(actionName));

        public bool GetNegativeButton(int actionId) => Negative(actionId, false);
        public bool GetNegativeButton(string actionName) => GetNegativeButton(Id(actionName));
        public bool GetNegativeButtonDown(int actionId) => Negative(actionId, false) && !Negative(actionId, true);
        public bool GetNegativeButtonDown(string actionName) => GetNegativeButtonDown(Id(actionName));

        public bool GetAnyButton()
        {
            foreach (var a in ReInput.Actions) if (GetButton(a.id)) return true;
            return false;
        }

        public bool GetAnyButtonDown()
        {
            foreach (var a in ReInput.Actions) if (GetButtonDown(a.id)) return true;
            return false;
        }

        public bool GetAnyNegativeButton()
        {
            foreach (var a in ReInput.Actions) if (GetNegativeButton(a.id)) return true;
            return false;
        }

        /// The bindings in enabled maps that drive the action this frame.
        public IList<InputActionSourceData> GetCurrentInputSources(int actionId)
        {
            var sources = new List<InputActionSourceData>();
            foreach (var map in maps)
            {
                if (!map.enabled) continue;
                foreach (var aem in map.maps)
                {
                    if (aem.actionId != actionId || !aem.enabled || aem.Value(false) == 0f) continue;
                    sources.Add(new InputActionSourceData { controller = controllers.GetController(map.controllerType, map.controllerId), controllerMap = map, actionElementMap = aem });
                }
            }
            return sources;
        }

        public IList<InputActionSourceData> GetCurrentInputSources(string actionName) => GetCurrentInputSources(Id(actionName));

        /// Sets a motor of the player's joysticks for the given seconds.
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (var joystick in controllers.joysticks)
            {
                if (motorIndex < 0 || motorIndex >= joystick.vibration.Length) continue;
                joystick.vibration[motorIndex] = motorLevel;
                joystick.vibrationEnd[motorIndex] = Time.unscaledTime + duration;
            }
        }

        // ---- controllers and maps ----

        public sealed class ControllerHelper
        {
            readonly Player player;
            internal Keyboard keyboard;
            internal Mouse mouse;
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            Controller lastActive;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public bool hasKeyboard => keyboard != null;
            public Keyboard Keyboard => keyboard;
            public Mouse Mouse => mouse;
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public int joystickCount => joysticks.Count;
            public MapHelper maps { get; }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return keyboard;
                    case ControllerType.Mouse: return mouse;
                    default: return joysticks.Find(j => j.id == controllerId);
                }
            }

            /// The controller that last gave input (the keyboard until another does).
            public Controller GetLastActiveController() => lastActive ?? keyboard ?? (Controller)mouse ?? (joysticks.Count > 0 ? joysticks[0] : null);

            internal void UpdateLastActive()
            {
                var active = new List<Controller>();
                if (keyboard != null && Data.Mapping.MapData.AnyActive(ControllerType.Keyboard)) active.Add(keyboard);
                if (joysticks.Count > 0 && Data.Mapping.MapData.AnyActive(ControllerType.Joystick)) active.Add(joysticks[0]);
                if (mouse != null && Data.Mapping.MapData.AnyActive(ControllerType.Mouse)) active.Add(mouse);
                if (active.Count > 0 && !active.Contains(lastActive)) lastActive = active[0];
            }

            public sealed class MapHelper
            {
                readonly Player player;

                internal MapHelper(Player player) { this.player = player; }

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    int category = Data.Mapping.MapData.CategoryId(categoryName);
                    int layout = Data.Mapping.MapData.LayoutId(controllerType, layoutName);
                    return player.maps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == category && m.layoutId == layout);
                }

                public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
                {
                    return player.maps.FindAll(m => m.controllerType == controllerType && m.controllerId == controllerId);
                }

                public void SetMapsEnabled(bool state, string categoryName, string layoutName)
                {
                    int category = Data.Mapping.MapData.CategoryId(categoryName);
                    foreach (var m in player.maps)
                        if (m.categoryId == category && m.layoutId == Data.Mapping.MapData.LayoutId(m.controllerType, layoutName)) m.enabled = state;
                }

                public void SetMapsEnabled(bool state, Controller controller, int categoryId, int layoutId)
                {
                    if (controller == null) return;
                    foreach (var m in player.maps)
                        if (m.controllerType == controller.type && m.controllerId == controller.id && m.categoryId == categoryId && m.layoutId == layoutId) m.enabled = state;
                }

                public void SetAllMapsEnabled(bool state)
                {
                    foreach (var m in player.maps) m.enabled = state;
                }

                public void SetAllMapsEnabled(bool state, ControllerType controllerType)
                {
                    foreach (var m in player.maps) if (m.controllerType == controllerType) m.enabled = state;
                }

                /// Puts the default map for the category and layout in place of the player's own
                /// (which keeps its enabled state), or adds it enabled.
                public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
                {
                    var template = Data.Mapping.MapData.DefaultMaps.Find(m => m.controllerType == controllerType && m.categoryId == categoryId && m.layoutId == layoutId);
                    if (template == null) return;
                    var map = template.Clone();
                    map.controllerId = controllerId;
                    int index = player.maps.FindIndex(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
                    if (index < 0)
                    {
                        map.enabled = true;
                        player.maps.Add(map);
                    }
                    else
                    {
                        map.enabled = player.maps[index].enabled;
                        player.maps[index] = map;
                    }
                }
            }
        }
    }
}
