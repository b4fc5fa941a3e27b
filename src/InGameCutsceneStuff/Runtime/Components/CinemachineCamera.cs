using Platformer.Components;
using Platformer.Mechanics;
using UnityEngine;

namespace InGameCutsceneStuff.Runtime.Components {
    public class CinemachineCamera : CutsceneComponentBase {
        public CameraWaypoint cameraWaypoint;
    }
}
