// Stand-in for Kinematic Character Controller: the reports the motor fills for its controller.
using UnityEngine;

namespace KinematicCharacterController
{
    /// What the motor's ground probing found.
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public Collider GroundCollider;
    }

    /// Whether a surface the character hit can be stood on.
    public struct HitStabilityReport
    {
        public bool IsStable;
    }
}
