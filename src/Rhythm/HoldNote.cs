/*
 * Implements a hold enemy. The player swings to start it, keeps the input pressed at the note's
 * height, and releases within range of the end time to finish. While moving, the note travels
 * along the song path and draws a trail and end cap as long as the hold. A successful swing stuns
 * it in place, starts the player's hold and a looping effect, and moves hitTime to endTime so that
 * later timing targets the release. A release in the end window scores the worse of the start and
 * end attacks. Pressing past the end window, or staying released beyond a short grace period,
 * counts a miss. Camera aim is shared between hold notes through controller.prevHoldNoteHeight,
 * which alternates with each started hold.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace Rhythm
{
    public class HoldNote : BaseKillableNote
    {
        enum State
        {
            Moving,
            Stunned,
            Dead
        }

        State state = State.Moving;

        /// <summary>
        /// Song time at which the hold ends, set from info.GetEndTime() in Init.
        /// </summary>
        [HideInInspector] public float endTime;
        /// <summary>
        /// Set to hitTime in Start and again when the hold begins, so it keeps the original hit
        /// time after hitTime is moved to endTime.
        /// </summary>
        private float prevTime;
        /// <summary>
        /// Attack from the opening swing, later combined with the release attack by Worst.
        /// </summary>
        AttackInfo attack;

        public override bool dead => state == State.Dead;
        /// <summary>
        /// Measured from hitTime, so this reads zero once the swing copies endTime into hitTime.
        /// The stunned drawing uses the remaining length instead.
        /// </summary>
        public float lengthTime => endTime - hitTime;
        /// <summary>
        /// Clamped at zero so it never goes negative after endTime; for example, endTime 12 and
        /// songPosition 11.5 give 0.5.
        /// </summary>
        public float lengthTimeRemaining => Mathf.Max(0f, endTime - songPosition);
        public float lengthDistance => TimeToDistance(lengthTime);
        public float lengthDistanceRemaining => TimeToDistance(lengthTimeRemaining);

        [Header("Misc.")]
        [Space(2)]
        public SpriteRenderer sprite;

        [HideInInspector]
        public Animator spriteAnimator;

        public SpriteRenderer trail;
        public SpriteRenderer end;
        public SpriteRenderer staticCircle, shrinkCircle;
        public SpriteRenderer twinBar;

        public List<ParticleEffects> hitEffects;

        public List<ParticleEffects> holdEffects;
        /// <summary>
        /// Spawned when the hold starts and destroyed on every path that ends a started hold.
        /// </summary>
        ParticleEffects holdEffectInstance;

        private ParticleEffects holdEffect => holdEffects[UnityEngine.Random.Range(0, holdEffects.Count)];
        private ParticleEffects hitEffect => hitEffects[UnityEngine.Random.Range(0, hitEffects.Count)];
        
        /// <summary>
        /// Release grace in unscaled seconds. While stunned, unpressed and outside the end window,
        /// the hold survives until 0.075 s of such frames have passed. The timer is never refilled,
        /// so all releases during one hold share this grace.
        /// </summary>
        private float giveTimer = 0.075f;

        Color defaultColor;

        /// <summary>
        /// Besides the base setup, records whether this note is half of a twin pair, the partner
        /// transform used to size twinBar, and the end time.
        /// </summary>
        public void Init
        (
            NoteInfo info, 
            RhythmController controller,
            GameObject group,
            bool twin = false,
            Transform _linkedTwin = null
        )
        {
            base.Init(info, controller, group);
            twinNote = twin;
            linkedTwin = _linkedTwin;

            endTime = info.GetEndTime();
        }

        private void Start()
        {
            // prevTime starts equal to hitTime so the moving-state circle and range checks can
            // read it before any hit.
            prevTime = hitTime;
            spriteAnimator = sprite.GetComponent<Animator>();
            defaultColor = sprite.color;
            // Top notes flip twinBar vertically; a twin that is not hiding gets a fully opaque
            // bar.
            if (this.height == Height.Top)
            {
                twinBar.flipY = true;
            }
            if (twinNote && !hiding)
            {
                twinBar.color = new Color(twinBar.color.r, twinBar.color.g, twinBar.color.b, 1f);
            }
        }

        /// <summary>
        /// True from the start of the hold onward.
        /// </summary>
        public override bool ShouldUnpause()
        {
            return state == State.Dead || state == State.Stunned;
        }

        float circleTime;
        bool isCircleVisible = false;
        float progressCircleStart = 0.6f;

        /// <summary>
        /// Handles only visuals for each state.
        /// </summary>
        void RhythmUpdateBegin()
        {
            switch (state)
            {
                case State.Moving:
                    transform.localPosition = GetSongTransformPosition(songProgress) + heightOffset;
                    // The trail spans the full hold length behind the note. Its width is negated
                    // by the side's flip scalar, and the end cap is placed the same distance along
                    // -x scaled by that sign, nudged 0.01 toward -z.
                    trail.size = new Vector2(-lengthDistance * side.GetFlipScalar(), trail.size.y);
                    end.transform.localPosition = Vector3.left * (side.GetFlipScalar() * lengthDistance) - 1 / 100f * Vector3.forward;
                    if (side == Side.Left)
                    {
                        sprite.flipX = true;
                        end.flipX = true;
                    }
                    else
                    {
                        sprite.flipX = false;
                        end.flipX = false;
                    }
                    
                    // Checking either hitTime or prevTime gives the same result here, since both
                    // are equal while moving.
                    if (WithinHitRange(hitTime) || WithinHitRange(prevTime))
                    {
                        if(isCircleVisible)
                        {
                            staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b,0.5f);
                            shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b,1f);
                        }
                    }
                    else
                    {
                        if(isCircleVisible)
                        {
                            staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b,0.2f);
                            shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b,0.4f);
                        }
                    }
                    // The circle appears after progress passes 0.6, then shrinks from 4 to 1.5
                    // between circleTime and prevTime; a quarter of the way gives 4 - 2.5 * 0.25 =
                    // 3.375.
                    if (GetSongProgress(prevTime) > progressCircleStart && !hiding)
                    {
                        if(!isCircleVisible)
                        {
                            isCircleVisible = true;
                            circleTime = controller.songTracker.Position;
                        }
                        else
                        {
                            float progress = GetSongProgress(circleTime, prevTime);
                            shrinkCircle.transform.localScale = Vector3.Lerp(4f * Vector3.one, 1.5f * Vector3.one, progress);
                        }
                            
                    }
                    break;
                case State.Stunned:
                    // Stunned, the note is held at targetPoint, offset for its height. The trail
                    // and end cap follow lengthDistanceRemaining, so they shrink to nothing at
                    // endTime. The trail's y scale pulses between 0.95 and 1.05.
                    transform.localPosition = targetPoint + height.GetNoteOffset(0.5f, controller.heightOffset);
                    trail.size = new Vector2(lengthDistanceRemaining * -side.GetFlipScalar(), trail.size.y);
                    trail.transform.localScale = new Vector3(1f, 1f + 0.05f * Mathf.Sin(Time.time % 5 / 5 * 360), 1f);
                    end.transform.localPosition = Vector3.left * (lengthDistanceRemaining * side.GetFlipScalar()) - 1 / 100f * Vector3.forward;

                    // prevTime holds the original hit time and hitTime now holds endTime, so the
                    // circle shrinks from 4 to 1.5 across the hold.
                    float stunnedCircleProgress = GetSongProgress(prevTime, hitTime);
                    shrinkCircle.transform.localScale = Vector3.Lerp(4f * Vector3.one, 1.5f * Vector3.one, stunnedCircleProgress);
                    break;
                case State.Dead:
                    // Collapses the trail and end cap once finished.
                    trail.size = new Vector2(0f, trail.size.y);
                    end.size = Vector2.zero;
                    break;
            }
        }

        void RhythmUpdate()
        {
            switch (state)
            {
                case State.Moving:
                    RhythmUpdate_Moving();
                    break;
                case State.Stunned:
                    RhythmUpdate_Stunned();
                    break;
                case State.Dead:
                    RhythmUpdate_Dead();
                    break;
            }
        }

        void RhythmUpdate_Moving()
        {
            // twinBar is stretched each frame to the distance to linkedTwin, which must be set for
            // twin notes.
            if(twinNote)
                twinBar.transform.localScale = new Vector3(0.25f,Vector3.Distance(this.transform.position, linkedTwin.position), 1f);
            if (WithinHitRange() || controller.showingTutorial)
            {
                if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this))
                    return;
                // Update color.
                if(!hiding)
                    sprite.color = withinRangeColor;
                // Any input while in range hides the twin bar by zeroing its alpha.
                if(twinNote && player.input.any)
                    twinBar.color = new Color(twinBar.color.r, twinBar.color.g, twinBar.color.b, 0);

                // If swing hits, enter state.
                if (IsSwungAt())
                {
                    Hit(true);
                    // Update color.
                    sprite.color = defaultColor;
                    // The camera is aimed from the previous hold height before that height is
                    // toggled, so consecutive holds alternate their aim. For example, after a Top
                    // hold this one aims up and stores Low for the next.
                    GetCameraRot();
                    if (controller.prevHoldNoteHeight == Height.Top)
                    {
                        controller.prevHoldNoteHeight = Height.Low;
                    }
                    else
                    {
                        controller.prevHoldNoteHeight = Height.Top;
                    }
                    state = State.Stunned;
                    spriteAnimator.Play("DefaultHoldEnemyFrontBlock");
                    player.StartHold(this);
                    attack = AttackInfo.Hit(info, songPosition);

                    // Workaround to give this info to state dead
                    prevTime = hitTime;
                    // From here, code reading hitTime, such as the stunned circle, targets the
                    // release, while prevTime keeps the start.
                    hitTime = endTime;

                    // The effect sits at the player's rest point in x and z and at this note's
                    // height. It is registered with SetpieceControl when an instance exists.
                    holdEffectInstance = Instantiate(holdEffect, new Vector3(player.rhythmRestPoint.x, transform.position.y, player.rhythmRestPoint.z), Quaternion.identity);
                    if(SetpieceControl.Instance != null)
                    {
                        SetpieceControl.Instance.rhythmEffects.Add(holdEffectInstance.gameObject);
                    }
                    if (side == Side.Left)
                        holdEffectInstance.flip = true;
                }
            }
            // Otherwise, the note is too far past hit range.
            else if (PastHitRange())
            {
                // A note never swung at is counted as a miss at its initial height and removed.
                CountMiss(initialHeight);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Three cases each update: still pressed at the note's height, released within the end
        /// window, or released anywhere else.
        /// </summary>
        void RhythmUpdate_Stunned()
        {
            // Begin fighting enemy at the right height.
            if (player.input.AnyPressedAt(height))
            {
                // Pressing until past the end window counts as a miss. The camera is restored, the
                // hold and its effect are stopped, and the note is destroyed.
                if (PastHitRange(endTime))
                {
                    RhythmCamera.SetZoomTarget(0f, 0.1f);
                    RhythmCamera.SetRotOffset(0);
                    RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget);
                    RhythmCamera.Shake(0, 0);
                    player.StopHold(this);
                    Destroy(holdEffectInstance.gameObject);
                    CountMiss(endTime);
                    Destroy(gameObject);
                }
                else
                {
                    // While the hold is still in time, this keeps the zoom, roll and shake going
                    // and sets controller.pHNHresetTimer back to 1.
                    RhythmCamera.SetZoomTarget(1.005f, 0.1f);
                    GetCameraRot();
                    ConstantCameraShake();
                    controller.pHNHresetTimer = 1;
                }
            }
            else if (WithinHitRange(endTime))
            {
                RhythmCamera.SetZoomTarget(0f, 0.05f);
                RhythmCamera.SetRotOffset(0);
                RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget);
                RhythmCamera.Shake(0, 0);
                // The release is graded with its offset from endTime scaled by 0.66, so releasing
                // 0.06 s late is rated as 0.0396 s late. The final score is the worse of this
                // attack and the opening one.
                AttackInfo endAttack = AttackInfo.Hit(info, (songPosition - endTime) * 0.66f + endTime, endTime);
                attack = Worst(attack, endAttack);
                CountHit(initialHeight, attack);
                
                // Random.Range with int bounds returns -1 or 0, so each hit animation plays half
                // the time.
                if(Random.Range(-1, 1) < 0)
                {
                    spriteAnimator.Play("DefaultHoldEnemyFrontHit1");
                }
                else
                {
                    spriteAnimator.Play("DefaultHoldEnemyFrontHit2");
                }

                player.StopHold(this);
                Destroy(holdEffectInstance.gameObject);

                ParticleEffects particle = Instantiate(hitEffect, transform.position, Quaternion.identity);
                if (side == Side.Left)
                    particle.flip = true;

                // Dead keeps the object alive, unlike the miss paths, which destroy it.
                state = State.Dead;
            }
            else
            {

                // Released outside the end window: the hold only fails after the grace timer runs
                // out.
                if (giveTimer > 0f)
                {
                    // reduce timer
                    giveTimer -= Time.unscaledDeltaTime;
                }
                else
                {
                    RhythmCamera.SetZoomTarget(0f, 0.05f);
                    RhythmCamera.SetRotOffset(0);
                    RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget);
                    RhythmCamera.Shake(0, 0);
                    player.StopHold(this);
                    Destroy(holdEffectInstance.gameObject);
                    CountMiss(initialHeight, endTime);
                    Destroy(gameObject);
                }
            }
        }

        float constantShakeTimer = 0f;
        /// <summary>
        /// Fires a small shake whenever the countdown reaches zero, then restarts it at 0.01. Each
        /// call subtracts the fixed time step.
        /// </summary>
        void ConstantCameraShake()
        {
            if(constantShakeTimer <= 0)
            {
                RhythmCamera.Shake(0.01f, 0.02f);
                constantShakeTimer = 0.01f;
            }
            else
            {
                constantShakeTimer -= Time.fixedDeltaTime;
            }
        }
        /// <summary>
        /// Aims the camera 0.5 up or down and rolls it by 3, signed +1 for the right side and -1
        /// for the left. A previous Top hold aims up with roll -3 * sign; a previous Low one aims
        /// down with +3 * sign. With neither, the player's height decides and that choice is
        /// stored. For example, right side after Top gives +0.5 up and roll -3.
        /// </summary>
        void GetCameraRot()
        {
            float positionOffsetScalar = 0f;
            float rotScalar = 3;
            if (side == Side.Right)
            {
                positionOffsetScalar = 1f;
            }
            else
            {
                positionOffsetScalar = -1f;
            }
            if (controller.prevHoldNoteHeight == Height.Top)
            {
                RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget + Vector3.up * 0.5f);
                RhythmCamera.SetRotTarget(-rotScalar * positionOffsetScalar, 0.2f);
            }
            else if (controller.prevHoldNoteHeight == Height.Low)
            {
                RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget - Vector3.up * 0.5f);
                RhythmCamera.SetRotTarget(rotScalar * positionOffsetScalar, 0.2f);
            }
            else if (player.height == Height.Top)
            {
                RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget - Vector3.up * 0.5f);
                RhythmCamera.SetRotTarget(rotScalar * positionOffsetScalar, 0.2f);
                controller.prevHoldNoteHeight = Height.Top;
            }
            else
            {
                RhythmCamera.instance.SetTargetPoint(RhythmCamera.instance.cameraPositionTarget + Vector3.up * 0.5f);
                RhythmCamera.SetRotTarget(-rotScalar * positionOffsetScalar, 0.2f);
                controller.prevHoldNoteHeight = Height.Low;
            }
        }
    }
}
