/*
 * Cutscene component that only carries a reference to one camera waypoint.
 */
using Platformer.Components;
using UnityEngine;

namespace InGameCutsceneStuff.Runtime.Components {
    public class CinemachineCamera : CutsceneComponentBase {
        public CameraWaypoint cameraWaypoint;
    }
}
