/*
 * A note that is hit repeatedly. While Moving, it travels along the song path. The first swing
 * within hit range stuns it and moves its hit time to the note's end time. Each later swing plays
 * one of three hit animations, spawns a particle effect, and pushes camera zoom, rotation and
 * horizontal offset further. When a swing lands with endTime inside hit range, or the song passes
 * endTime, the camera resets, the hit is counted with the attack info stored at the first hit, and
 * the note becomes Dead. If the hit range passes while it is still Moving, the note counts a miss
 * and destroys itself. A shrinking circle shows timing once progress passes 0.6.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rhythm
{
    public class SpamNote : BaseKillableNote
    {
        public override bool dead => state == State.Dead;
        public bool stunned => state == State.Stunned;

        /// <summary>
        /// endTime is set from the note info by Init, and it marks where the stunned phase ends.
        /// </summary>
        [HideInInspector]
        public float endTime;
        [HideInInspector]
        public Animator animator;

        [Header("Misc."), Space(2)]
        public SpriteRenderer sprite;
        public SpriteRenderer staticCircle;
        public SpriteRenderer shrinkCircle;
        public List<ParticleEffects> hitEffects;

        private State state;
        private float prevTime;
        private float prevSongProgress => GetSongProgress(prevTime);
        private AttackInfo attack;

        /// <summary>
        /// hitNum counts every landed swing, including the first, and sets how much rotTarget grows
        /// per hit.
        /// </summary>
        private int hitNum;
        /// <summary>
        /// Selects which of the three hit animations plays next, in a repeating cycle.
        /// </summary>
        private int hitAnimIndex;
        /// <summary>
        /// rotTarget is the accumulated camera rotation. It only grows while stunned and is not
        /// reset by this class.
        /// </summary>
        private float rotTarget;

        private Color defaultColor;

        /// <summary>
        /// The timing circles appear once the song progress at prevTime exceeds this value.
        /// </summary>
        private float progressCircleStart = .6f;
        /// <summary>
        /// circleTime is the song tracker position when the circle became visible, and it is the
        /// start point of the shrink interpolation.
        /// </summary>
        private float circleTime;
        private bool isCircleVisible;

        /// <summary>
        /// Random.Range with ints excludes the maximum, so any index from 0 to Count - 1 can be
        /// picked. The list must not be empty.
        /// </summary>
        private ParticleEffects hitEffect
        { get { return hitEffects[Random.Range(0, hitEffects.Count)]; } }

        /// <summary>
        /// The base Init is called first, then endTime is taken from the same note info.
        /// </summary>
        public void Init(NoteInfo info, RhythmController controller, GameObject group)
        {
            Init(info, controller, group, false);
            endTime = info.GetEndTime();
        }

        void Start()
        {
            // prevTime starts as the hit time. After the first hit it keeps the original hit time
            // while hitTime moves to endTime.
            prevTime = hitTime;
            animator = sprite.GetComponent<Animator>();
            defaultColor = sprite.color;
        }

        /// <summary>
        /// Returns true once the note has been hit at least once (Stunned) or has finished (Dead).
        /// </summary>
        public override bool ShouldUnpause()
        {
            return state == State.Dead || state == State.Stunned;
        }

        /// <summary>
        /// Only a moving note is repositioned and has its circles updated here.
        /// </summary>
        private void RhythmUpdateBegin()
        {
            switch (state)
            {
                case State.Moving:
                    RhythmUpdateBegin_Moving();
                    break;
            }
        }

        private void RhythmUpdateBegin_Moving()
        {
            transform.localPosition = GetSongTransformPosition(songProgress, 0) + heightOffset;

            if (side == Side.Left)
            {
                sprite.flipX = true;
            }
            else
            {
                sprite.flipX = false;
            }

            // Checking at prevTime as well keeps the circles bright through the stunned window,
            // where hitTime has moved away from the original hit time. In range, the static circle
            // shows at alpha 0.5 and the shrinking circle at 1; out of range, they show at 0.2 and
            // 0.4.
            if (WithinHitRange() || WithinHitRange(prevTime))
            {
                if (isCircleVisible)
                {
                    staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, .5f);
                    shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, 1);
                }
            }
            else
            {
                if (isCircleVisible)
                {
                    staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, .2f);
                    shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, .4f);
                }
            }

            // The first qualifying step only marks the circle visible and records circleTime.
            // Later steps shrink it from a scale of 3.6 to 1.35 as the judgement progress runs
            // from 0 to 1.
            if (GetSongProgress(prevTime) > progressCircleStart && !hiding)
            {
                if (isCircleVisible)
                {
                    float judgementProgress = GetSongProgress(circleTime, prevTime);
                    shrinkCircle.transform.localScale = Vector3.Lerp(3.6f * Vector3.one, 1.35f * Vector3.one, judgementProgress);
                }
                else
                {
                    isCircleVisible = true;
                    circleTime = controller.songTracker.Position;
                }
            }
        }

        private void RhythmUpdate()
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

            // A note that has just died snaps its shrinking circle to the final 1.35 scale.
            if (state == State.Dead)
            {
                shrinkCircle.transform.localScale = 1.35f * Vector3.one;
            }
        }

        private void RhythmUpdate_Moving()
        {
            // While the tutorial is showing, the note only reacts if the controller lists it in
            // missedPauseNotes. The miss branch below is skipped in that case.
            if (WithinHitRange() || controller.showingTutorial)
            {
                if (controller.showingTutorial)
                {
                    if (!controller.missedPauseNotes.Contains(this)) return;
                }

                sprite.color = withinRangeColor;

                if (IsSwungAt())
                {
                    // The first landed swing starts the stunned phase rather than ending the note.
                    GetHitAnim();
                    
                    Hit();
                    sprite.color = defaultColor;
                    RhythmCamera.ZoomOffset(1.0025f, .15f);

                    var effect = Instantiate(hitEffect, transform.position, Quaternion.identity);
                    if (side == Side.Left)
                    {
                        effect.flip = true;
                    }

                    hitNum++;

                    // prevTime keeps the original hit time, and hitTime moves to endTime, so
                    // WithinHitRange now tests the end of the spam window. The attack info
                    // captured here is the one credited when the note dies.
                    prevTime = hitTime;
                    hitTime = endTime;
                    attack = AttackInfo.Hit(info, songPosition);

                    state = State.Stunned;
                }
            }
            else if (PastHitRange())
            {
                // A note that passes its hit range without being hit counts a miss and is removed
                // at once.
                CountMiss();

                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Hits 0, 3, 6... play Hit1; hits 1, 4... play Hit2; hits 2, 5... play Hit3.
        /// </summary>
        private void GetHitAnim()
        {
            if (hitAnimIndex % 3 == 0)
            {
                animator.Play("DefaultSpamEnemyHit1");
            }
            else if (hitAnimIndex % 3 == 1)
            {
                animator.Play("DefaultSpamEnemyHit2");
            }
            else
            {
                animator.Play("DefaultSpamEnemyHit3");
            }
            hitAnimIndex++;
        }

        private void RhythmUpdate_Stunned()
        {
            // The stunned phase lasts until the song tracker reaches endTime.
            if (controller.songTracker.Position < endTime)
            {
                sprite.color = withinRangeColor;
                var judgementProgress = GetSongProgress(prevTime, hitTimeFirst);
                hitTime = controller.songTracker.TimelinePosition;
                var scale = Vector3.Lerp(3.6f * Vector3.one, 1.35f * Vector3.one, judgementProgress);
                // The NaN check stops an undefined judgement progress from writing a NaN scale
                // onto the circle.
                if (!float.IsNaN(scale.x)) shrinkCircle.transform.localScale = scale;

                if (IsSwungAt())
                {
                    sprite.color = defaultColor;
                    GetHitAnim();

                    Hit();

                    var effect = Instantiate(hitEffect, transform.position, Quaternion.identity);
                    if (side == Side.Left)
                    {
                        effect.flip = true;
                    }

                    hitNum++;

                    // This adds 4 / hitNum. Because the first hit already made hitNum 1, the first
                    // stunned hit makes it 2 and adds 2. The fourth hit adds 1, and the eighth
                    // adds 0.5, so the total keeps growing by smaller steps.
                    rotTarget += 1f / (hitNum / 4f);

                    // Zoom scales with the accumulated rotation. A rotTarget of 3 sets a zoom
                    // target of 0.075.
                    RhythmCamera.SetZoomTarget(.025f * rotTarget, .01f);

                    // Rotation follows the note's side in both cases. The horizontal shift matches
                    // the rotation's sign when the camera is centered and is opposite to it
                    // otherwise.
                    if (controller.cameraIsCentered)
                    {
                        if (side == Side.Right)
                        {
                            RhythmCamera.SetRotOffset(rotTarget);
                            RhythmCamera.HorizontalOffset(.1f * rotTarget, .2f);
                        }
                        else
                        {
                            RhythmCamera.SetRotOffset(-rotTarget);
                            RhythmCamera.HorizontalOffset(.1f * -rotTarget, .2f);
                        }
                    }
                    else
                    {
                        if (side == Side.Right)
                        {
                            RhythmCamera.SetRotOffset(rotTarget);
                            RhythmCamera.HorizontalOffset(.1f * -rotTarget, .2f);
                        }
                        else
                        {
                            RhythmCamera.SetRotOffset(-rotTarget);
                            RhythmCamera.HorizontalOffset(.1f * rotTarget, .2f);
                        }
                    }

                    // While endTime is still outside hit range, each swing knocks the note back
                    // and fires the extend event. Once endTime is within range, the swing finishes
                    // the note.
                    if (!WithinHitRange(endTime))
                    {
                        DoStunKnockback();
                        if (controller.onHitExtendEvent != null) controller.onHitExtendEvent.Invoke(attack);
                    }
                    else
                    {
                        // Camera zoom, rotation and offset return to neutral before the stored
                        // attack is counted.
                        RhythmCamera.SetZoomTarget(0f, .15f);
                        RhythmCamera.SetRotOffset(0);
                        RhythmCamera.HorizontalOffset(0f, 0f);
                        CountHit(attack);
                        state = State.Dead;
                    }
                }
            }
            else
            {
                // When the song reaches endTime without a final swing, the camera still resets and
                // the hit is counted with the attack from the first hit.
                RhythmCamera.SetZoomTarget(0f, .15f);
                RhythmCamera.SetRotOffset(0);
                RhythmCamera.HorizontalOffset(0f, 0f);
                CountHit(attack);
                state = State.Dead;
            }
        }

        private enum State
        {
            Moving,
            Stunned,
            Dead,
        }
    }
}
