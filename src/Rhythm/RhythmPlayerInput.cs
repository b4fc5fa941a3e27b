/*
 * Merges Rewired button input for player 0 with assist presses into top and low queries, and keeps
 * a miss-penalty deadline on the fixed-time clock. Assist presses are latched ActionState flags
 * that stay set until CycleAssist clears them.
 */
using UnityEngine;
using Rewired;

namespace Rhythm {
    public class RhythmPlayerInput : MonoBehaviour
    {
        [HideInInspector]
        public ActionState topAssist = new ActionState();
        [HideInInspector]
        public ActionState lowAssist = new ActionState();
        
        public Transform topLeftDebug;
        public Transform lowLeftDebug;
        public Transform topRightDebug;
        public Transform lowRightDebug;

        Player rewired;

        private float missPenaltyTarget = 0;
        /// <summary>
        /// Example: SetMissPenalty(0.5f) at fixedTime 10 keeps this false until fixedTime reaches
        /// 10.5.
        /// </summary>
        public bool pastMissPenalty => Time.fixedTime >= missPenaltyTarget;

        void Start() 
        {
            rewired = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// True only in the update the button goes down, or while the assist down flag is latched;
        /// pressedTop and pressedLow report a button that is still held.
        /// </summary>
        public bool anyTop => rewired.GetButtonDownRaw("Top") || topAssist;
        public bool anyLow => rewired.GetButtonDownRaw("Low") || lowAssist;
        public bool any => anyTop || anyLow;

        public bool pressedTop => rewired.GetButton("Top") || topAssist.state;
        public bool pressedLow => rewired.GetButton("Low") || lowAssist.state;

        public void CycleAssist() {
            topAssist.Cycle();
            lowAssist.Cycle();
        }

        public void SetMissPenalty(float delay = 0.5f) {
            missPenaltyTarget = Time.fixedTime + delay;
        }
        
        public bool AnyPressedAt(Height height) {
            switch (height) {
                case Height.Top: return pressedTop;
                // Mid counts as pressed with either button, and its assist presses go to the low
                // button.
                case Height.Mid: return pressedTop || pressedLow;
                case Height.Low: return pressedLow;
                default: return false;
            }
        }
        public ActionState GetAssistAction(Height height) {
            switch (height) {
                case Height.Top: return topAssist;
                case Height.Mid: return lowAssist;
                case Height.Low: return lowAssist;
                default: return null;
            }
        }

        // Wrapper around ActionState for ease of input handling (specifically while fixed timesteps are enabled)
        // Allows for combining multiple sources of input when "down" and "up" events would be overridden
        // e.g. one from human input and one from assist mode with rapid notes
        public class ActionState 
        {
            /// <summary>
            /// state is whether the action is held; down and up latch a press or a release until
            /// Cycle, so a press and a release in one step both stay visible.
            /// </summary>
            public bool state { get; private set; }
            public bool down { get; private set; }
            public bool up { get; private set; }
        
            public void Update(Player rewired, string action)
            {
                if (rewired.GetButtonDown(action)) Press();
                if (rewired.GetButtonUp(action)) Release();
            }

            public void Press()
            {
                state = true;
                down = true;
            }

            public void Release()
            {
                state = false;
                up = true;
            }

            public void Cycle()
            {
                down = false;
                up = false;
            }

            /// <summary>
            /// Using an ActionState as a bool reads its latched down flag.
            /// </summary>
            public static implicit operator bool(ActionState state)
            {
                return state.down;
            }

        }
    }
}
