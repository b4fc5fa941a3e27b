/*
 * Makes a PhysicsMover follow a dolly cart. Start registers this component as the mover's
 * controller. After that the mover calls UpdateMovement, which returns the cart's current pose as
 * the goal.
 */
using UnityEngine;
using Cinemachine;
using KinematicCharacterController;

namespace Platformer
{
    public class MovingPlatformCart : MonoBehaviour, IMoverController
    {
        public PhysicsMover mover;
        public CinemachineDollyCart cart;

        private Transform _transform;

        void Start()
        {
            _transform = transform;
            mover.MoverController = this;
        }

        public void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime)
        {
            var initialPosition = _transform.position;
            var initialRotation = _transform.rotation;
            // The transform is copied to the cart's pose only to read the goal, then restored, so
            // the call itself never moves the platform.
            _transform.position = cart.transform.position;
            _transform.rotation = cart.transform.rotation;
            goalPosition = _transform.position;
            goalRotation = _transform.rotation;

            _transform.position = initialPosition;
            _transform.rotation = initialRotation;
        }
    }
}
