/*
 * Shared state machine and movement for rhythm characters; subclasses supply gravity and
 * jumpSpeed. Init must set rhythm before any side-dependent point is read, because those points
 * come from the controller. Jump, Attack, AttackWide and Hold set a state plus a timer and move
 * the transform, by tween or by direct placement, toward controller points. The subclass calls
 * UpdateFalling each update while airborne; it moves the character until it reaches the
 * controller's height. Most actions also kick the camera's tilt.
 */
using UnityEngine;
using DG.Tweening;
using FMODUnity;

namespace Rhythm
{
    public abstract class RhythmBaseCharacter : MonoBehaviour
    {
        protected enum State { AtRest, Airborne, Attacking, AttackingWide, HoldingTop, HoldingLow }

        [HideInInspector] public HoldNote heldNote;
        [HideInInspector] public Height height = Height.Low;
        [HideInInspector] public Side side = Side.Right;

        [HideInInspector] public RhythmController rhythm;

        protected State state;
        protected float fallSpeed;
        protected float stateTimer;
        protected Vector3 restPoint;

        public abstract float gravity { get; }
        public abstract float jumpSpeed { get; }

        /// <summary>
        /// A hold note counts only while it is not dead; heldTop and heldLow also compare its
        /// height.
        /// </summary>
        public bool heldAny => heldNote != null && !heldNote.dead;
        public bool heldTop => heldAny && heldNote.height == Height.Top;
        public bool heldLow => heldAny && heldNote.height == Height.Low;
        public bool atRest => state == State.AtRest;
        public bool airborne => state == State.Airborne;
        public bool attacking => state == State.Attacking;
        public bool attackingWide => state == State.AttackingWide;
        public bool holdingTop => state == State.HoldingTop;
        public bool holdingLow => state == State.HoldingLow;
        public bool holdingAny => holdingTop || holdingLow;
        public Vector3 sideVector => side.GetFlipVector();
        public Vector3 rhythmRestPoint => side.Pick(rhythm.leftRestPoint, rhythm.rightRestPoint);
        public Vector3 attackPoint => side.Pick(rhythm.leftAttackPoint, rhythm.rightAttackPoint);
        public Vector3 holdPoint => side.Pick(rhythm.leftHoldPoint, rhythm.rightHoldPoint);
        /// <summary>
        /// midJumpOffset is exactly half of this: with heightOffset 2, top is 1.4 up and mid is 0.7
        /// up.
        /// </summary>
        public Vector3 topJumpOffset => Vector3.up * (rhythm.heightOffset - 0.6f);
        public Vector3 midJumpOffset => Vector3.up * ((rhythm.heightOffset / 2) - 0.3f);
        /// <summary>
        /// Displacement for one frame; a positive fallSpeed moves up, and gravity turns it
        /// negative.
        /// </summary>
        public Vector3 fallOffset => fallSpeed * Time.deltaTime * Vector3.up;

        public void Init(RhythmController rhythm)
        {
            this.rhythm = rhythm;
        }

        protected void SetState(State state, float stateTimer = 0)
        {
            this.state = state;
            this.stateTimer = stateTimer;
        }

        /// <summary>
        /// The timer counts up, and falling starts only once it exceeds 0.05 s. Jump from the
        /// ground sets it to 0.025, so the character hangs about 0.025 s while the jump tween
        /// finishes. Jump in the air sets it to 0.05, so falling resumes on the next update.
        /// </summary>
        public void UpdateFalling()
        {
            stateTimer += Time.deltaTime;

            if (stateTimer > 0.05f)
            {
                // Position moves with the old speed before gravity reduces it.
                transform.localPosition += fallOffset;
                fallSpeed -= gravity * Time.deltaTime;

                // Landing is judged against the controller's local y; the character is not
                // repositioned, only its state and height are reset.
                if (transform.localPosition.y <= rhythm.transform.localPosition.y)
                {
                    SetState(State.AtRest);
                    height = Height.Low;
                }
            }
        }

        public void Jump()
        {
            // Each jump resets the upward speed, so a jump in the air restarts the rise instead of
            // adding to it.
            fallSpeed = jumpSpeed;

            if (!airborne)
            {
                const float time = 0.025f;
                SetState(State.Airborne, time);
                transform.DOLocalMove(rhythmRestPoint + topJumpOffset, time);
            }
            else
            {
                const float time = 0.05f;
                SetState(State.Airborne, time);
                // While airborne it is placed directly rather than tweened.
                transform.localPosition = (rhythmRestPoint + topJumpOffset);
            }

            // With reverseFromDestination true, the tilt is added to the current offset, so the
            // camera jolts and then damps back to its target.
            RhythmCamera.RotOffset(0.5f, 0.05f, true);
        }

        public void Attack()
        {
            const float time = 0.030f;

            // An airborne attack tilts harder and keeps its position. A ground attack first snaps
            // to the rest point so the attack tween starts from there.
            if (airborne)
            {
                RhythmCamera.RotOffset(2f, 0.05f, true);
            }
            else
            {
                transform.localPosition = rhythmRestPoint;
                RhythmCamera.RotOffset(0.5f, 0.05f, true);
            }
            SetState(State.Attacking, time);
            height = Height.Low;
            transform.DOLocalMove(attackPoint, time);
        }

        public void AttackWide()
        {
            const float time = 0.025f;
            // The wide attack rises at half jump speed, to the mid height.
            fallSpeed = jumpSpeed / 2;

            if (!airborne)
            {
                SetState(State.AttackingWide, time);
                transform.DOLocalMove(rhythmRestPoint + midJumpOffset, time);
            }
            else
            {
                const float extraTime = 0.05f;
                SetState(State.AttackingWide, extraTime);
                transform.localPosition = (rhythmRestPoint + midJumpOffset);
            }

            RhythmCamera.RotOffset(0.7f, 0.05f, true);
        }

        /// <summary>
        /// With instant set, the tweens run with zero duration.
        /// </summary>
        public void Hold(Height height, bool instant=false)
        {
            switch (height)
            {
                case Height.Top:
                    transform.DOLocalMove(holdPoint + topJumpOffset, instant ? 0 : 0.025f);
                    if (state != State.HoldingTop)
                    {
                        // The hold sound starts only when entering this hold state, and only if
                        // the event is not already playing or its state cannot be read. Repeated
                        // Hold calls therefore do not restart it.
                        FMOD.Studio.PLAYBACK_STATE playbackState;
                        FMOD.RESULT result = rhythm.holdTopEvent.getPlaybackState(out playbackState);
                        if (result != FMOD.RESULT.OK || playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING) rhythm.holdTopEvent.start();
                    }
                    SetState(State.HoldingTop);
                    break;
                case Height.Low:
                    // Snaps to the rest point first so the low hold tween always starts from
                    // there.
                    transform.localPosition = rhythmRestPoint;
                    transform.DOLocalMove(holdPoint, instant ? 0 : 0.03f);
                    if (state != State.HoldingLow)
                    {
                        FMOD.Studio.PLAYBACK_STATE playbackState;
                        FMOD.RESULT result = rhythm.holdLowEvent.getPlaybackState(out playbackState);
                        if (result != FMOD.RESULT.OK || playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING) rhythm.holdLowEvent.start();
                    }
                    SetState(State.HoldingLow);
                    break;
                default:
                    // Any other height is only logged; the state and position stay unchanged.
                    Debug.LogError($"Cannot hold at height {height}");
                    break;
            }
        }
    }

}
