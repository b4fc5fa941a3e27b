// Stand-in for the Rewired input system: controllers (the keyboard, one joystick, the mouse) whose
// elements read the host's input through UnityEngine.Input, controller maps and their action
// element maps, actions, and the input sources the player reports.
using System;
using System.Collections.Generic;
using System.Text;
using Rewired.Data.Mapping;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1,
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2,
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1,
    }

    /// Keyboard keys by their UnityEngine.KeyCode values.
    public enum KeyboardKeyCode
    {
        /// <summary>
        /// In this stub the enum names only None, and other keys are just unnamed KeyCode numbers
        /// cast in by keyboardKeyCode; Rewired names each keyboard key.
        /// </summary>
        None = 0,
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        /// <summary>
        /// This stub defines no modifier flags beyond None, so every binding it creates carries no
        /// modifier; Rewired has flags for modifier keys such as Control, Alt and Shift.
        /// </summary>
        None = 0,
    }

    /// An action the game declares in its constants.
    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string categoryName { get; internal set; }
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public ControllerType type { get; internal set; }
        public string name { get; internal set; }

        /// The element with the given identifier, reading the host's input now.
        public Element GetElementById(int elementIdentifierId)
        {
            var def = MapData.Element(type, elementIdentifierId);
            if (def == null) return null;
            if (def.Type == ControllerElementType.Button) return new Button(this, def);
            return new Axis(this, def);
        }

        public class Element
        {
            internal readonly ElementDefinition definition;
            public Controller controller { get; }
            public int id => definition.Id;
            public string name => definition.Name;
            public ControllerElementType type => definition.Type;

            internal Element(Controller controller, ElementDefinition definition)
            {
                this.controller = controller;
                this.definition = definition;
            }
        }

        public class Button : Element
        {
            internal Button(Controller controller, ElementDefinition definition) : base(controller, definition) { }
            public bool value => definition.Value(false) != 0f;
            public bool valuePrev => definition.Value(true) != 0f;
        }

        public class Axis : Element
        {
            internal Axis(Controller controller, ElementDefinition definition) : base(controller, definition) { }
            public float value => definition.Value(false);
            public float valuePrev => definition.Value(true);
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() { type = ControllerType.Keyboard; name = "Keyboard"; }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() { type = ControllerType.Mouse; name = "Mouse"; }
    }

    public sealed class Joystick : Controller
    {
        /// <summary>
        /// In this stub every joystick gets the fixed name "Gamepad"; in Rewired a joystick's name
        /// comes from the recognised hardware.
        /// </summary>
        internal Joystick(int id) { this.id = id; type = ControllerType.Joystick; name = "Gamepad"; }

        internal float[] vibration = new float[2];
        internal float[] vibrationEnd = new float[2];
    }

    /// One binding: an element of a controller drives an action.
    public class ActionElementMap
    {
        public int id { get; internal set; }
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public bool invert { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public ModifierKeyFlags modifierKeyFlags { get; internal set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }

        public KeyboardKeyCode keyboardKeyCode => (KeyboardKeyCode)(int)keyCode;
        public string elementIdentifierName => MapData.Element(controllerMap.controllerType, elementIdentifierId)?.Name ?? "None";
        public string actionDescriptiveName => ReInput.FindAction(actionId)?.descriptiveName ?? "";

        /// Whether a binding field for the given range shows this map: full-axis bindings show in
        /// Full fields, the others in the field of the side they drive.
        public bool ShowInField(AxisRange fieldAxisRange)
        {
            bool fullAxis = elementType == ControllerElementType.Axis && axisRange == AxisRange.Full;
            switch (fieldAxisRange)
            {
                case AxisRange.Full: return fullAxis;
                case AxisRange.Positive: return !fullAxis && axisContribution == Pole.Positive;
                default: return !fullAxis && axisContribution == Pole.Negative;
            }
        }

        /// What this binding adds to its action's value, now or in the previous frame.
        internal float Value(bool prev)
        {
            var def = MapData.Element(controllerMap.controllerType, elementIdentifierId);
            if (def == null) return 0f;
            float raw = def.Value(prev);
            float sign = axisContribution == Pole.Negative ? -1f : 1f;
            if (elementType == ControllerElementType.Button) return raw != 0f ? sign : 0f;
            switch (axisRange)
            {
                case AxisRange.Full: return invert ? -raw : raw;
                case AxisRange.Positive: return Mathf.Max(raw, 0f) * sign;
                default: return Mathf.Max(-raw, 0f) * sign;
            }
        }

        internal ActionElementMap Clone(ControllerMap owner)
        {
            var copy = (ActionElementMap)MemberwiseClone();
            copy.id = ControllerMap.NextElementMapId();
            copy.controllerMap = owner;
            return copy;
        }
    }

    /// The bindings of one controller for one map category and layout.
    public class ControllerMap
    {
        static int nextElementMapId = 1;
        internal static int NextElementMapId() => nextElementMapId++;

        internal List<ActionElementMap> maps = new List<ActionElementMap>();

        public int id { get; internal set; }
        public int categoryId { get; internal set; }
        public int layoutId { get; internal set; }
        public bool enabled { get; set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }

        public IList<ActionElementMap> AllMaps => maps.AsReadOnly();

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            return ElementMapsWithAction(actionId, false);
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps)
        {
            var list = new List<ActionElementMap>();
            GetElementMapsWithAction(actionId, skipDisabledMaps, list);
            return list;
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps)
        {
            var action = ReInput.FindAction(actionName);
            return action == null ? new List<ActionElementMap>() : ElementMapsWithAction(action.id, skipDisabledMaps);
        }

        /// Adds the maps bound to the action to results and returns how many it added.
        public int GetElementMapsWithAction(int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
        {
            int count = 0;
            foreach (var m in maps)
            {
                if (m.actionId != actionId || (skipDisabledMaps && !m.enabled)) continue;
                results.Add(m);
                count++;
            }
            return count;
        }

        public ActionElementMap GetElementMap(int elementMapId)
        {
            return maps.Find(m => m.id == elementMapId);
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return maps.RemoveAll(m => m.id == elementMapId) > 0;
        }

        /// Binds a keyboard key (KeyCode.None leaves the binding empty) to the action.
        public bool CreateElementMap(int actionId, Pole axisContribution, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
        {
            if (controllerType != ControllerType.Keyboard || ReInput.FindAction(actionId) == null) return false;
            maps.Add(new ActionElementMap
            {
                id = NextElementMapId(),
                actionId = actionId,
                elementType = ControllerElementType.Button,
                elementIdentifierId = (int)keyCode,
                keyCode = keyCode,
                axisContribution = axisContribution,
                modifierKeyFlags = modifierKeyFlags,
                controllerMap = this,
            });
            return true;
        }

        internal ControllerMap Clone()
        {
            var copy = (ControllerMap)MemberwiseClone();
            copy.maps = new List<ActionElementMap>();
            foreach (var m in maps) copy.maps.Add(m.Clone(copy));
            return copy;
        }
    }

    /// An element that drives an action at the moment.
    public class InputActionSourceData
    {
        public Controller controller { get; internal set; }
        public ControllerType controllerType => controller.type;
        public ControllerMap controllerMap { get; internal set; }
        public ActionElementMap actionElementMap { get; internal set; }
    }
}
