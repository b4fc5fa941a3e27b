/*
 * Implements a multi-hit rhythm enemy: a leading note that may own an ordered list of child notes,
 * which must be struck one by one after the leading note is hit. RhythmUpdateBegin handles only
 * per-frame visuals: placement, sprite facing and the shrinking timing circle. RhythmUpdate
 * dispatches on the private state to the per-state handlers. A hit on a note with no children ends
 * it at once. Otherwise the note becomes Stunned, and each later swing consumes the next child
 * through hitSubNoteCount while worstAttack keeps the poorest result, which is counted once the
 * last child is hit. A miss at the leading note or at any child destroys the leading note together
 * with all its children.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace Rhythm
{
    public class FreestyleNote : BaseKillableNote
    {
        private enum State
        {
            Moving,
            Stunned,
            Child,
            Dead
        }

        /// <summary>
        /// Starts in Moving. The handlers move it to Stunned on a first hit when there are
        /// children, and to Dead once the note is fully hit.
        /// </summary>
        private State state = State.Moving;

        /// <summary>
        /// Null for leading notes; AddChildNote sets it on each child it receives.
        /// </summary>
        [HideInInspector] public FreestyleNote parent;
        /// <summary>
        /// Ordered follow-up notes; they must be hit in the order they were added.
        /// </summary>
        [HideInInspector] public List<FreestyleNote> childNotes = new List<FreestyleNote>();

        /// <summary>
        /// Number of child notes already hit, which is also the index of the next child expected.
        /// </summary>
        private int hitSubNoteCount = 0;
        /// <summary>
        /// Poorest of the opening hit and each sub-hit, passed to CountHit only when the last child
        /// is struck.
        /// </summary>
        private AttackInfo worstAttack;
        [HideInInspector] public Animator animator;

        public bool stunned => state == State.Stunned;
        public override bool dead => state == State.Dead;
        public bool hasChildNotes => childNotes.Count > 0;
        public bool hasNoChildNotes => childNotes.Count == 0;
        public bool isParent => parent == null;
        public bool isChild => parent != null;
        /// <summary>
        /// True while at least one child is unhit; for example, 3 children with hitSubNoteCount 2
        /// still leave one.
        /// </summary>
        public bool hasSubNote => hitSubNoteCount < childNotes.Count;

        /// <summary>
        /// Next child to hit. It returns null only for a note with no children. Callers test
        /// hasSubNote first, since a hitSubNoteCount equal to the count would index past the end of
        /// the list.
        /// </summary>
        public FreestyleNote subNote
        {
            get
            {
                if (!hasChildNotes)
                {
                    return null;
                }

                return childNotes[hitSubNoteCount];
            }
        }

        [Header("Misc.")]
        [Space(2)]
        public SpriteRenderer sprite;
        public SpriteRenderer staticCircle;
        public SpriteRenderer shrinkCircle;

        public List<ParticleEffects> hitEffects;
        
        /// <summary>
        /// Picks one of hitEffects at random on each read; Random.Range with int bounds excludes
        /// the upper bound, so every entry can be chosen.
        /// </summary>
        private ParticleEffects hitEffect => hitEffects[UnityEngine.Random.Range(0, hitEffects.Count)];
        
        /// <summary>
        /// Fraction of song progress toward hitTime after which the timing circle appears.
        /// </summary>
        float progressCircleStart = 0.6f;
        
        /// <summary>
        /// Counts hits so GetHitAnim can cycle through its three animations.
        /// </summary>
        int hitnum = 0;

        /// <summary>
        /// Sprite color captured in Start, restored after the in-range tint when a swing lands.
        /// </summary>
        Color defaultColor;

        private void Start()
        {
            animator = sprite.GetComponent<Animator>();
            // Child notes play their own idle animation and mirror the sprite relative to its
            // prefab facing.
            if (isChild)
            {
                animator.Play("DefaultFreestyleEnemyChild");
                sprite.flipX = !sprite.flipX;
            }
            defaultColor = sprite.color;
        }
        
        /// <summary>
        /// Reports true from the first successful swing on, whether the note then became stunned or
        /// dead.
        /// </summary>
        public override bool ShouldUnpause()
        {
            return state == State.Dead || state == State.Stunned;
        }


        float circleTime;
        bool isCircleVisible = false;

        /// <summary>
        /// Handles only visuals; scoring and state changes are left to RhythmUpdate and its
        /// handlers.
        /// </summary>
        void RhythmUpdateBegin()
        {
            switch (state)
            {
                case State.Moving:
                    // Faces the sprite by side on every frame while moving.
                    if (side == Side.Left)
                    {
                        sprite.flipX = true;
                    }
                    else
                    {
                        sprite.flipX = false;
                    }
                    transform.localPosition = GetSongTransformPosition(songProgress) + heightOffset;
                    
                    // Once the circle has been shown, it is brightened (alphas 0.5 and 1) while
                    // the note is within hit range and dimmed (0.2 and 0.4) otherwise.
                    if (WithinHitRange(hitTime))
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
                    // Leading notes that are not hiding show the circle once progress toward
                    // hitTime passes progressCircleStart. The first such frame only records
                    // circleTime. Later frames map progress from circleTime to hitTime onto a
                    // scale from 3.6 down to 1.35, so halfway gives 3.6 + (1.35 - 3.6) * 0.5 =
                    // 2.475. Vector3.Lerp clamps progress to 0..1, so the scale stops at 1.35.
                    if (GetSongProgress(hitTime) > progressCircleStart && !hiding && !isChild)
                    {
                        if(!isCircleVisible)
                        {
                            isCircleVisible = true;
                            circleTime = controller.songTracker.Position;
                        }
                        else
                        {
                            float progress = GetSongProgress(circleTime, hitTime);
                            shrinkCircle.transform.localScale = Vector3.Lerp(3.6f * Vector3.one, 1.35f * Vector3.one, progress);
                        }
                    }
                    break;
                case State.Stunned:
                    // While stunned, the circle is retimed to each child. The first child is timed
                    // by GetSongProgress on its own hitTime, and each later child from the
                    // previous child's hitTime to its own. childNotes[hitSubNoteCount - 1] is only
                    // read when hitSubNoteCount is above zero.
                    if (!isChild) // Copypaste, but oh well
                    {
                        float progress;
                        if(hitSubNoteCount == 0)
                        {
                            progress = GetSongProgress(subNote.hitTime);
                        }
                        else
                        {
                            progress = GetSongProgress(childNotes[hitSubNoteCount - 1].hitTime,subNote.hitTime);
                        }
                        shrinkCircle.transform.localScale = Vector3.Lerp(3.6f * Vector3.one, 1.35f * Vector3.one, progress);
                    }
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
                case State.Child:
                    RhythmUpdate_Child();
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
            // During the tutorial the range check is bypassed, but only notes listed in
            // controller.missedPauseNotes may react; all other notes return unchanged.
            if (WithinHitRange() || controller.showingTutorial)
            {
                if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this))
                    return;
                
                sprite.color = withinRangeColor;
                if (IsSwungAt())
                {
                    sprite.color = defaultColor;
                    Hit(height);
                    GetHitAnim();

                    ParticleEffects particle = Instantiate(hitEffect, transform.position, Quaternion.identity);
                    if (side == Side.Left)
                        particle.flip = true;
                    // A note without children is finished by this single hit: shake, count, Dead.
                    // Otherwise the swing only opens the sequence: it stores the attack for the
                    // later worst-of comparison and stuns the note.
                    if (hasNoChildNotes)
                    {
                        RhythmCamera.Shake(0.15f, 0.01f);
                        CountHit();
                        state = State.Dead;
                    }
                    else
                    {
                        worstAttack = AttackInfo.Hit(info, songPosition);
                        state = State.Stunned;
                        RhythmCamera.SetZoomTarget(1.005f, 0.15f);
                        // The camera roll is reset, then tilted toward +1 when the player is at
                        // Low height and toward -1 otherwise.
                        if(player.height == Height.Low)
                        {
                            RhythmCamera.SetRotOffset(0);
                            RhythmCamera.RotOffset(1f, 0.2f, false);
                        }
                        else
                        {
                            RhythmCamera.SetRotOffset(0);
                            RhythmCamera.RotOffset(-1f, 0.2f, false);
                        }
                    }
                }
            }
            else if (PastHitRange())
            {
                // Missing the leading note also removes every child, since none of them can be hit
                // on its own.
                CountMiss();
                DestroyLeadingAndChildren(this);
            }
        }

        void RhythmUpdate_Child()
        {
            // A child removes itself once its leading note is gone or dead.
            if (!parent || parent.dead)
            {
                Destroy(gameObject);
            }

            // If too far past Hit Range.
            if (PastHitRange())
            {
                RhythmCamera.SetZoomTarget(0, 0.15f);
                RhythmCamera.SetRotOffset(0);
                CountMiss();
                // Passing the parent removes the whole group, including this child, because it is
                // in the parent's list.
                DestroyLeadingAndChildren(parent);
            }
        }
        /// <summary>
        /// Cycles Hit1, Hit2, Hit3 by hitnum modulo 3, so the fourth hit (hitnum 3) plays Hit1
        /// again.
        /// </summary>
        void GetHitAnim()
        {
            if(hitnum%3 == 0)
            {
                animator.Play("DefaultFreestyleEnemyHit1");
            }
            else if(hitnum%3 == 1)
            {
                animator.Play("DefaultFreestyleEnemyHit2");
            }
            else
            {
                animator.Play("DefaultFreestyleEnemyHit3");
            }
            hitnum +=1;
        }

        /// <summary>
        /// Rotates the note about z at 2 * 40 = 80 degrees per second, signed by side. It then
        /// waits for the current child to come into range and treats each swing as a hit on that
        /// child.
        /// </summary>
        void RhythmUpdate_Stunned()
        {
            // Rotate note over time.
            transform.Rotate(side.GetFlipScalar() * new Vector3(0f, 0f, 2f) * Time.deltaTime * 40);

            // Same tutorial gate as in the moving state, applied to the current child instead of
            // this note.
            if (hasSubNote && (subNote.WithinHitRange() || controller.showingTutorial))
            {
                if (controller.showingTutorial && 
                    !controller.missedPauseNotes.Contains(subNote))
                    return;
                
                sprite.color = withinRangeColor;
                if (subNote.sprite)
                    subNote.sprite.color = withinRangeColor;

                // The swing is graded against the child's time with its offset scaled by 0.66. A
                // swing 0.1 s after the child's hitTime is rated as 0.066 s late, so a sub-hit's
                // offset counts for only two thirds of its size.
                if (IsSwungAt())
                {
                    AttackInfo subAttack = AttackInfo.Hit(subNote.info,
                        (songPosition - subNote.hitTime) * 0.66f + subNote.hitTime);
                    worstAttack = Worst(worstAttack, subAttack);
                    DoStunKnockback();

                    // The child's object is destroyed before the index advances, so subNote now
                    // refers to the following child.
                    Destroy(subNote.gameObject);
                    hitSubNoteCount++;
                    GetHitAnim();

                    ParticleEffects particle = Instantiate(hitEffect, transform.position, Quaternion.identity);
                    if (side == Side.Left)
                        particle.flip = true;

                    if(player.height == Height.Low)
                    {
                        RhythmCamera.SetRotOffset(0);
                        RhythmCamera.RotOffset(1f, 0.2f, false);
                    }
                    else
                    {
                        RhythmCamera.SetRotOffset(0);
                        RhythmCamera.RotOffset(-1f, 0.2f, false);
                    }

                    sprite.color = defaultColor;
                    // After the last child, the stored worst attack is counted once and the note
                    // dies. Otherwise Hit(false) runs for the intermediate hit.
                    if (!hasSubNote)
                    {
                        RhythmCamera.ZoomOffset(-1.030f, 0.15f, false);
                        RhythmCamera.SetRotOffset(0);
                        CountHit(worstAttack);
                        state = State.Dead;
                    }
                    else
                    {
                        Hit(false);
                    }
                    // Both returns skip the miss check below while the current child is within
                    // range.
                    return;
                }
                return;
            }

            // If too far past Hit Range.
            if (!hasSubNote || subNote.PastHitRange())
            {
                // A stunned note whose current child has passed its range fails as a whole. The
                // zoom and roll are undone, one miss is counted and the group is destroyed.
                RhythmCamera.ZoomOffset(-1.030f, 0.15f, false);
                RhythmCamera.SetRotOffset(0);
                CountMiss();
                DestroyLeadingAndChildren(this);
            }
        }

        /// <summary>
        /// Links both ways: appends to this list, which fixes the hit order, and points the child
        /// back at this note.
        /// </summary>
        public void AddChildNote(FreestyleNote childNote)
        {
            childNotes.Add(childNote);
            childNote.parent = this;
        }

        /// <summary>
        /// Some children may already be destroyed by sub-note hits, so each one goes through
        /// Unity's object truth check before Destroy. The leading note is destroyed last.
        /// </summary>
        void DestroyLeadingAndChildren(FreestyleNote leadingNote)
        {
            foreach (var note in leadingNote.childNotes)
            {
                if (note)
                {
                    Destroy(note.gameObject);
                }
            }

            if (leadingNote)
            {
                Destroy(leadingNote.gameObject);
            }
        }

        /// <summary>
        /// Each call shrinks x and y by 0.6 for a child and by 0.1 for a leading note; z is
        /// unchanged.
        /// </summary>
        void TempGraphics()
        {
            if (parent != null)
            {
                transform.localScale += new Vector3(-0.6f, -0.6f, 0f);
            }
            else
            {
                transform.localScale += new Vector3(-0.1f, -0.1f, 0f);
            }
        }
    }

}
