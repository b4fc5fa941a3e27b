// Stand-in for Kinematic Character Controller: PhysicsMover, a moving platform. Each physics step, before the
// characters move, it asks its IMoverController for the pose to reach and takes it; characters standing on it
// are carried along.
using UnityEngine;

namespace KinematicCharacterController
{
    public class PhysicsMover : MonoBehaviour
    {
        [System.NonSerialized] public IMoverController MoverController;

        internal bool moved;
        Vector3 fromPosition, toPosition;
        Quaternion fromRotation = Quaternion.identity, toRotation = Quaternion.identity;

        void Awake() => KinematicCharacterSystem.Hook();
        void OnEnable() => KinematicCharacterSystem.movers.Add(this);
        void OnDisable() => KinematicCharacterSystem.movers.RemoveAll(m => ReferenceEquals(m, this));

        internal void Simulate(float deltaTime)
        {
            moved = false;
            if (MoverController == null) return;
            fromPosition = transform.position;
            fromRotation = transform.rotation;
            MoverController.UpdateMovement(out toPosition, out toRotation, deltaTime);
            transform.SetPositionAndRotation(toPosition, toRotation);
            moved = true;
        }

        /// Where a point riding on the mover is after this step's move.
        internal Vector3 Carry(Vector3 point) => toPosition + toRotation * Quaternion.Inverse(fromRotation) * (point - fromPosition);
    }
}
