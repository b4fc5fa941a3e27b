/*
 * Chooses between Idle and Run from grounded horizontal speed, squashes the sprite on landing and
 * eases it back, and Footstep plays a surface-tagged sound with a dust puff. Airborne passes set
 * no state, so the character stays Idle in the air unless a custom animation is active.
 */
using UnityEngine;
using Platformer.Components;
using FMODUnity;
using Platformer.Common;

namespace Platformer.Character
{
    public class QuaverPlatformerAnimator : BasePlatformerAnimator
    {
        public BaseCharacterController3D controller;

        [Header("Effects")]
        public GameObject dustParticleSmall;

        [Header("Sounds")]
        public EventReference footstepsEvent;
        FMOD.Studio.EventInstance footsteps;

        SpriteRenderer sprite;
        bool isGrounded;

        private Vector3 scaleOverride;
        private Vector3 scaleOverrideVelocity;

        /// <summary>
        /// Falls back to the tag saved on the last grounded pass when no ground collider is
        /// reported.
        /// </summary>
        private string groundTag => controller.motor.GroundingStatus.GroundCollider?.tag ?? lastGroundTag;
        private string lastGroundTag;

        protected override void Start()
        {
            base.Start();
            scaleOverride = defaultScale;
            sprite = GetComponent<SpriteRenderer>();
        }

        protected void Footstep()
        {
            footsteps = CreateInstanceSurfaceTag(footstepsEvent, groundTag);
            footsteps.start();

            Instantiate(dustParticleSmall, transform.position, Quaternion.identity);
        }

        protected override void Animate()
        {
            if (!UsingCustomAnimation())
                state = AnimationState.Idle;

            // Smooth time 0.15 makes the landing squash recover more slowly than a 0.07 setting
            // would.
            scaleOverride = Vector3.SmoothDamp(scaleOverride, defaultScale, ref scaleOverrideVelocity, 0.15f);

            if (controller != null)
            {
                // Compared below to find the first grounded pass after being airborne.
                var oldIsGrounded = isGrounded;
                isGrounded = controller.motor.GroundingStatus.IsStableOnGround;
                var velocity = controller.motor.BaseVelocity;
                var input = controller.playerInputVector;

                if (isGrounded)
                {
                    if (!oldIsGrounded)
                    {
                        // Squash on touchdown only; this class plays no landing sound or dust.
                        scaleOverride = new Vector3(0.2f, 0.16f, 0.2f);
                    }

                    // Run from speed alone, above 10% of maxGroundMoveSpeed.
                    if (velocity.onlyXZ().isExceeding(controller.maxGroundMoveSpeed * 0.1f))
                        state = AnimationState.Run;
                }
            }

            sprite.flipX = false;
            if (orientation == Orientation.BL || orientation == Orientation.FL || orientation == Orientation.L)
            {
                sprite.flipX = true;
            }
            // isWallHang comes from the base class; Animate here never sets the WallHang state
            // itself.
            if (isWallHang)
                sprite.flipX = !sprite.flipX;

            sprite.transform.localScale = scaleOverride;
            if (isGrounded)
            {
                // Saved after use, so the fallback tag is the most recent grounded surface.
                lastGroundTag = groundTag;
            }
        }
    }
}
