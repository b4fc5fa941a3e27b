using Cinemachine;
using UnityEngine;

namespace Platformer.Components
{
    [System.Serializable]
    public struct SpawnPoint
    {
        public string name;
        public Vector3 position;
        /// <summary>
        /// Yaw in degrees the character faces after spawning.
        /// </summary>
        public float direction;
        /// <summary>
        /// Cut to before placing the characters; may be left empty.
        /// </summary>
        public CinemachineVirtualCamera virtualCamera;
    }
}
