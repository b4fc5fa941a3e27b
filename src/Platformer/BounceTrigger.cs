/*
 * Launches a tagged character straight up and gives the pad a squash-and-stretch pop. Start
 * records the rest scale, and Update eases the scale back toward it every frame, so any pop set by
 * a trigger handler dies away over about `time` seconds. In the default mode OnTriggerEnter
 * bounces airborne characters. With onlyOnJumpInput, OnTriggerStay waits for a jump press instead
 * and uses the `jumped` latch for one bounce per visit; OnTriggerExit clears the latch.
 */
using UnityEngine;
using Platformer.Components;
using FMODUnity;

namespace Platformer
{
    public class BounceTrigger : MonoBehaviour
    {
        [Header("Collision")]
        public string colliderTag = "Player";
        /// <summary>
        /// Assigned as the character's whole velocity, so any horizontal speed is replaced rather
        /// than added to.
        /// </summary>
        public float jumpVelocity = 10f;
        public float superJumpVelocity= 15f;
        public bool superJump = false;
        public bool onlyOnJumpInput = false;

        [Header("Animation")]
        public float XAmplitude = 0.25f;
        public float YAmplitude = 0.25f;
        public float ZAmplitude = 0.25f;
        public float time = 0.1f;

        public EventReference boingSFX;

        /// <summary>
        /// Rest scale captured in Start; it is the SmoothDamp target that every pop returns to.
        /// </summary>
        private float xscale;
        private float yscale;
        private float zscale;
        /// <summary>
        /// SmoothDamp's running velocity must persist between frames, or the easing would restart
        /// each frame.
        /// </summary>
        private Vector3 vel;
        private bool jumped;

        void Start()
        {
            xscale = transform.localScale.x;
            yscale = transform.localScale.y;
            zscale = transform.localScale.z;
        }

        void Update()
        {
            transform.localScale = Vector3.SmoothDamp(transform.localScale, new Vector3(xscale, yscale, zscale), ref vel, time);
        }

        void OnTriggerEnter(Collider other)
        {
            if (!onlyOnJumpInput)
            {
                // An empty tag lets any collider set off the pad.
                if (colliderTag == "" || other.tag == colliderTag)
                {
                    // For example, a rest scale of 1 with amplitudes of 0.25 jumps to 1.25, and
                    // Update eases it back to 1.
                    transform.localScale = new Vector3(xscale + XAmplitude, yscale + YAmplitude, zscale + ZAmplitude);

                    if(other.TryGetComponent(out BaseCharacterController3D player))
                    {
                        // Only airborne characters are launched; a character that is grounded when
                        // it enters gets the scale pop but no bounce.
                        if(!player.isOnStableGround)
                        {
                            RuntimeManager.PlayOneShot(boingSFX);

                            if (superJump)
                            {
                                //superJump overrides any precused jump
                                if (player.GetJumpRequested() || player.GetJumpHeld())
                                {
                                    // The return skips the normal launch below, which would
                                    // otherwise overwrite this velocity.
                                    player.SetVelocity(Vector3.up * superJumpVelocity);
                                    return;
                                }
                            }
                            
                            player.SetVelocity(Vector3.up * jumpVelocity);
                        }
                    }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            // Clearing the latch here re-arms the jump-input mode for the next visit.
            if (colliderTag == "" || other.tag == colliderTag)
            {
                jumped = false;
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (onlyOnJumpInput && !jumped)
            {
                if (colliderTag == "" || other.tag == colliderTag)
                {
                    if(other.TryGetComponent(out BaseCharacterController3D player))
                    {
                        // Only a fresh jump request counts here; holding jump, which the enter
                        // path accepts, does not.
                        if (player.GetJumpRequested())
                        {
                            jumped = true;

                            RuntimeManager.PlayOneShot(boingSFX);
                            transform.localScale = new Vector3(xscale + XAmplitude, yscale + YAmplitude, zscale + ZAmplitude);

                            if (superJump)
                            {
                                player.SetVelocity(Vector3.up * superJumpVelocity);
                            }
                            else
                            {
                                player.SetVelocity(Vector3.up * jumpVelocity);
                            }
                        }
                    }
                    
                }
            }
        }
        
    }
}
