/*
 * Cutscene component that only stores an array of character controller waypoints, initialized to
 * an empty array rather than null.
 */
using Platformer.Components;
using UnityEngine;

namespace InGameCutsceneStuff.Runtime.Components {
    public class CharacterWalkPath :CutsceneComponentBase {
        public CharacterControllerWaypoint[] waypoints = new CharacterControllerWaypoint[0];
    }
}
