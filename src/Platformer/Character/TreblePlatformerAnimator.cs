/*
 * Maps the controller's state to this character's animation and drives dust prefabs and
 * surface-tagged FMOD sounds. When grounded, the state is Run whenever horizontal speed passes 10%
 * of maxGroundMoveSpeed, with or without input, and Animate has no landing squash or landing
 * effects. The Idle and Run overrides pick transition clips from the animator's current state or
 * the previous state without calling the base versions, while Skid and JumpUp add effects on top
 * of the base. The last grounded surface tag is kept for sounds made in the air.
 */
using UnityEngine;
using Platformer.Components;
using FMODUnity;
using Platformer.Common;

namespace Platformer.Character
{
    public class TreblePlatformerAnimator : BasePlatformerAnimator
    {
        public BaseCharacterController3D controller;

        [Header("Effects")]
        public GameObject dustBig;
        public GameObject dustSmall;
        public GameObject dustParticleSmall;
        public GameObject dustParticleRing;

        [Header("Sounds")]
        public EventReference footstepsEvent;
        public EventReference skidEvent;
        public EventReference jumpEvent;
        public EventReference landEvent;
        /// <summary>
        /// Each new sound overwrites its field with the latest instance.
        /// </summary>
        FMOD.Studio.EventInstance footsteps;
        FMOD.Studio.EventInstance skid;
        FMOD.Studio.EventInstance jump;
        FMOD.Studio.EventInstance land;

        SpriteRenderer sprite;
        bool isGrounded;

        /// <summary>
        /// Set to defaultScale in Start and eased toward it in Animate; nothing else here changes
        /// it.
        /// </summary>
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

        /// <summary>
        /// Does not call base.Idle. RunToIdle plays only when the animator is on the Run state
        /// itself, so stopping during IdleToRun does not trigger it; after a jump, JumpLand plays
        /// instead.
        /// </summary>
        protected override void Idle()
        {
            if (currentAnimationState.IsName("Run"))
            {
                animator.Play("RunToIdle");
            }
            else if (oldState == AnimationState.JumpDown || oldState == AnimationState.JumpUp)
            {
                animator.Play("JumpLand");
            }
        }

        protected override void Run()
        {
            // Sideways orientations get directional dust, flipped to match the sprite; base.Run is
            // not called.
            if (orientation != Orientation.F && orientation != Orientation.B)
            {
                var dust = Instantiate(dustSmall, transform.position, Quaternion.identity);
                var spr = dust.GetComponentInChildren<SpriteRenderer>();
                spr.flipX = sprite.flipX;
            }
            Instantiate(dustParticleSmall, transform.position, Quaternion.identity);


            // Landing straight into a run uses JumpLand. Otherwise IdleToRun starts, unless
            // IdleToRun or Run is already playing, so it is not restarted every pass.
            if (oldState == AnimationState.JumpDown || oldState == AnimationState.JumpUp)
            {
                animator.Play("JumpLand");
            }
            else if (!currentAnimationState.IsName("IdleToRun") && !currentAnimationState.IsName("Run"))
            {
                animator.Play("IdleToRun");
            }
        }

        protected override void Skid()
        {
            // Extends the base skid with dust and the surface-tagged skid sound.
            base.Skid();
            if (orientation != Orientation.F && orientation != Orientation.B)
            {
                var dust = Instantiate(dustSmall, transform.position, Quaternion.identity);
                var spr = dust.GetComponentInChildren<SpriteRenderer>();
                spr.flipX = sprite.flipX;
            }
            skid = CreateInstanceSurfaceTag(skidEvent, groundTag);
            skid.start();
            Instantiate(dustParticleSmall, transform.position, Quaternion.identity);
        }


        protected override void JumpUp()
        {
            base.JumpUp();
            jump = CreateInstanceSurfaceTag(jumpEvent, groundTag);
            jump.start();
        }

        protected void Footstep()
        {
            footsteps = CreateInstanceSurfaceTag(footstepsEvent, groundTag);
            footsteps.start();

            Instantiate(dustParticleSmall, transform.position, Quaternion.identity);
        }

        protected override void Animate()
        {
            // Idle is the fallback; with no controller the state stays Idle.
            if (!UsingCustomAnimation())
                state = AnimationState.Idle;

            scaleOverride = Vector3.SmoothDamp(scaleOverride, defaultScale, ref scaleOverrideVelocity, 0.07f);

            if (controller != null)
            {
                // No previous value is kept, so landing is not detected here.
                isGrounded = controller.motor.GroundingStatus.IsStableOnGround;
                var velocity = controller.motor.BaseVelocity;
                var input = controller.playerInputVector;

                if (isGrounded)
                {
                    // Speed alone decides: sliding without input still animates as Run; for
                    // example, a maxGroundMoveSpeed of 8 needs more than 0.8.
                    if (velocity.onlyXZ().isExceeding(controller.maxGroundMoveSpeed * 0.1f))
                        state = AnimationState.Run;
                }
                else if (!isGrounded)
                {
                    // Wall slide outranks vertical motion; zero or falling vertical speed gives
                    // JumpDown.
                    if (controller.isInWallSlide)
                        state = AnimationState.WallHang;
                    else if (velocity.y > 0)
                        state = AnimationState.JumpUp;
                    else
                        state = AnimationState.JumpDown;
                }
            }

            // Left-facing orientations flip the sprite, and a wall hang inverts the result.
            sprite.flipX = false;
            if (orientation == Orientation.BL || orientation == Orientation.FL || orientation == Orientation.L)
            {
                sprite.flipX = true;
            }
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
