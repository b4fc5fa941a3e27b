// Stand-in for Kinematic Character Controller: the interface a character's controller implements; the motor calls
// it during each of its updates.
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController
    {
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        void BeforeCharacterUpdate(float deltaTime);
        void PostGroundingUpdate(float deltaTime);
        void AfterCharacterUpdate(float deltaTime);
        bool IsColliderValidForCollisions(Collider coll);
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition,
            Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
        void OnDiscreteCollisionDetected(Collider hitCollider);
    }

    /// The controller of a PhysicsMover: gives the pose the mover is to reach this step.
    public interface IMoverController
    {
        void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime);
    }
}
