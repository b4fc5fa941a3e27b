/*
 * Serializable waypoint data that pairs a world position with a wait time and a speed.
 */
using UnityEngine;
namespace Platformer.Components
{
    [System.Serializable]
    public struct CharacterControllerWaypoint
    {
        public Vector3 position;
        public float waitTime;
        public float speed;
    }
}
