// Stand-in for the Rewired input system: the input mapper. Started with a context (action, range,
// controller map, binding to replace), it listens each frame for the next key or button pressed
// on the map's controller (an axis pushed past 0.7), reports bindings of that element elsewhere as
// conflicts, and writes the element into the map; it stops after options.timeout seconds of
// silence.
using System;
using System.Collections.Generic;
using Rewired.Data.Mapping;
using UnityEngine;

namespace Rewired
{
    public class InputMapper
    {
        const float AxisThreshold = 0.7f;

        public enum Status
        {
            Idle,
            Listening,
        }

        public enum ConflictResponse
        {
            Cancel,
            Replace,
            Add,
            Ignore,
        }

        public class Options
        {
            public float timeout = 5f;
            public bool ignoreMouseXAxis;
            public bool ignoreMouseYAxis;
        }

        public class Context
        {
            public int actionId;
            public AxisRange actionRange;
            public ControllerMap controllerMap;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData
        {
            public ActionElementMap actionElementMap;
        }

        public class StoppedEventData
        {
        }

        public class ConflictFoundEventData
        {
            public ElementAssignmentInfo assignment;
            public IList<ElementAssignmentConflictInfo> conflicts;
            public Action<ConflictResponse> responseCallback;
        }

        public Options options { get; } = new Options();
        public Status status { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        static readonly List<InputMapper> listening = new List<InputMapper>();
        static bool hooked;

        Context context;
        float silence;
        bool awaitingResponse;

        public void Start(Context context)
        {
            if (context?.controllerMap == null || ReInput.FindAction(context.actionId) == null) return;
            if (!hooked)
            {
                StandIn.Host.Updated += Poll;
                StandIn.Host.Resetting += () => listening.Clear();
                hooked = true;
            }
            this.context = context;
            silence = 0f;
            awaitingResponse = false;
            status = Status.Listening;
            if (!listening.Contains(this)) listening.Add(this);
        }

        public void Stop()
        {
            if (status != Status.Listening) return;
            status = Status.Idle;
            awaitingResponse = false;
            listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData());
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            StoppedEvent = null;
            ConflictFoundEvent = null;
        }

        static void Poll()
        {
            foreach (var mapper in listening.ToArray()) mapper.Listen();
        }

        void Listen()
        {
            if (status != Status.Listening || awaitingResponse) return;
            var element = PressedElement(context.controllerMap.controllerType);
            if (element == null)
            {
                silence += Time.unscaledDeltaTime;
                if (options.timeout > 0f && silence >= options.timeout) Stop();
                return;
            }
            silence = 0f;
            Offer(element);
        }

        /// The element of the controller that went down this frame.
        ElementDefinition PressedElement(ControllerType type)
        {
            if (type == ControllerType.Keyboard)
            {
                for (int k = 1; k < (int)KeyCode.Mouse0; k++)
                    if (Input.GetKeyDown((KeyCode)k)) return MapData.Element(type, k);
                return null;
            }
            for (int id = 0; id < 256; id++)
            {
                var def = MapData.Element(type, id);
                if (def == null) continue;
                if (type == ControllerType.Mouse && def.Type == ControllerElementType.Axis
                    && ((options.ignoreMouseXAxis && def.Name == "Mouse Horizontal") || (options.ignoreMouseYAxis && def.Name == "Mouse Vertical"))) continue;
                if (def.Type == ControllerElementType.Button)
                {
                    if (def.Value(false) != 0f && def.Value(true) == 0f) return def;
                }
                else if (Mathf.Abs(def.Value(false)) >= AxisThreshold && Mathf.Abs(def.Value(true)) < AxisThreshold) return def;
            }
            return null;
        }

        void Offer(ElementDefinition element)
        {
            var map = context.controllerMap;
            var assignment = new ElementAssignmentInfo
            {
                controllerMap = map,
                action = ReInput.FindAction(context.actionId),
                axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive,
                elementMap = context.actionElementMapToReplace,
                element = element,
                elementSide = element.Value(false) >= 0f ? AxisRange.Positive : AxisRange.Negative,
            };

            var conflicts = new List<ElementAssignmentConflictInfo>();
            foreach (var player in ReInput.AllPlayers)
                foreach (var other in player.maps)
                {
                    if (other.controllerType != map.controllerType || other.controllerId != map.controllerId) continue;
                    foreach (var aem in other.maps)
                        if (aem != context.actionElementMapToReplace && aem.elementIdentifierId == element.Id)
                            conflicts.Add(new ElementAssignmentConflictInfo(other, aem));
                }

            if (conflicts.Count == 0)
            {
                Assign(assignment);
                return;
            }
            if (ConflictFoundEvent == null)
            {
                Respond(ConflictResponse.Replace, assignment, conflicts);
                return;
            }
            awaitingResponse = true;
            bool answered = false;
            ConflictFoundEvent(new ConflictFoundEventData
            {
                assignment = assignment,
                conflicts = conflicts,
                responseCallback = response =>
                {
                    if (answered) return;
                    answered = true;
                    awaitingResponse = false;
                    Respond(response, assignment, conflicts);
                },
            });
        }

        void Respond(ConflictResponse response, ElementAssignmentInfo assignment, List<ElementAssignmentConflictInfo> conflicts)
        {
            if (status != Status.Listening) return;
            switch (response)
            {
                case ConflictResponse.Cancel:
                    Stop();
                    break;
                case ConflictResponse.Ignore:
                    break;
                case ConflictResponse.Replace:
                    foreach (var c in conflicts) c.controllerMap.DeleteElementMap(c.elementMapId);
                    Assign(assignment);
                    break;
                case ConflictResponse.Add:
                    Assign(assignment);
                    break;
            }
        }

        /// Writes the element into the binding being replaced, or into a new binding.
        void Assign(ElementAssignmentInfo assignment)
        {
            var map = assignment.controllerMap;
            var aem = assignment.elementMap != null && map.maps.Contains(assignment.elementMap) ? assignment.elementMap : null;
            if (aem == null)
            {
                aem = new ActionElementMap { id = ControllerMap.NextElementMapId(), controllerMap = map };
                map.maps.Add(aem);
            }
            var element = assignment.element;
            aem.actionId = assignment.action.id;
            aem.elementIdentifierId = element.Id;
            aem.elementType = element.Type;
            aem.keyCode = map.controllerType == ControllerType.Keyboard ? (KeyCode)element.Id : KeyCode.None;
            aem.axisContribution = assignment.axisContribution;
            aem.axisRange = element.Type == ControllerElementType.Axis && context.actionRange != AxisRange.Full ? assignment.elementSide : AxisRange.Full;
            aem.invert = false;
            aem.modifierKeyFlags = ModifierKeyFlags.None;
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = aem });
            Stop();
        }
    }

    /// The binding the input mapper is about to make.
    public class ElementAssignmentInfo
    {
        public ControllerMap controllerMap { get; internal set; }
        public InputAction action { get; internal set; }
        public Pole axisContribution { get; internal set; }
        /// The binding being replaced, if any.
        public ActionElementMap elementMap { get; internal set; }
        internal ElementDefinition element;
        internal AxisRange elementSide;
    }

    /// A binding that already uses the element the input mapper is assigning.
    public class ElementAssignmentConflictInfo
    {
        internal ElementAssignmentConflictInfo(ControllerMap controllerMap, ActionElementMap elementMap)
        {
            this.controllerMap = controllerMap;
            this.elementMap = elementMap;
        }

        public ControllerMap controllerMap { get; }
        public ActionElementMap elementMap { get; }
        public int actionId => elementMap.actionId;
        public int elementMapId => elementMap.id;
        public KeyCode keyCode => elementMap.keyCode;
        public ModifierKeyFlags modifierKeyFlags => elementMap.modifierKeyFlags;
        public string elementDisplayName => elementMap.elementIdentifierName;
    }
}
