using Cinemachine;

namespace InGameCutsceneStuff.Runtime {
    /// <summary>
    /// A named camera a cutscene can cut or blend to, found through CutsceneReferences.GetCinemachineCamera.
    /// </summary>
    [System.Serializable]
    public class CameraWaypoint {
        public CinemachineVirtualCamera virtualCamera;
    }
}
