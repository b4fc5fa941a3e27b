/*
 * Implements a single-swing note for set pieces that reports its outcome to
 * controller.setpieceController. While moving it follows the song path; hiding notes fade out once
 * progress passes hideTime. A swing within range counts a hit, calls OnNoteHit, turns the note
 * Dead and spawns a particle. Passing the range unhit counts a miss once, calls OnNoteMiss and
 * fades the sprite. The object is destroyed only when PlayerCanHit returns true.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using FMODUnity;

namespace Rhythm
{
    public class SetpieceNote : BaseKillableNote
    {
        enum State
        {
            Moving,
            Dead
        }

        State state = State.Moving;

        public bool moving => state == State.Moving;
        public override bool dead => state == State.Dead;

        [Header("Misc.")]
        [Space(2)]
        public SpriteRenderer sprite;

        private Animator animator;

        public List<ParticleEffects> hitEffects;

        private ParticleEffects hitEffect => hitEffects[UnityEngine.Random.Range(0, hitEffects.Count)];

        void Start()
        {
            animator = sprite.GetComponent<Animator>();
        }

        /// <summary>
        /// Only a hit note reports true; a missed note stays in Moving.
        /// </summary>
        public override bool ShouldUnpause()
        {
            return state == State.Dead;
        }

        void RhythmUpdateBegin()
        {
            switch (state)
            {
                case State.Moving:
                    transform.localPosition = GetSongTransformPosition(songProgress) + heightOffset;
                    // hidden guards the fade so the tween starts only once.
                    if (hiding && !hidden && songProgress > hideTime)
                    {
                        DOTweenModuleSprite.DOFade(sprite, 0f, hideLength);
                        hidden = true;
                    }
                    break;
                case State.Dead:
                    // A hiding note that was hit is set back to white on each frame.
                    if (hiding)
                    {
                        sprite.color = Color.white;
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
                case State.Dead:
                    RhythmUpdate_Dead();
                    break;
            }
        }

        void RhythmUpdate_Moving()
        {
            if (WithinHitRange(hitTime) || controller.showingTutorial)
            {
                if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this))
                    return;
                
                // Hidden notes skip the in-range tint so they stay faded.
                if (!hidden)
                {
                    sprite.color = BaseNote.withinRangeColor;
                }
                
                if (IsSwungAt())
                {
                    sprite.color = Color.white;
                    RhythmCamera.Shake(0.01f, 0.01f);

                    CountHit();
                    controller.setpieceController.OnNoteHit(this);
                    state = State.Dead;

                    ParticleEffects particle = Instantiate(hitEffect, transform.position, Quaternion.identity);
                    if (side == Side.Left)
                        particle.flip = true;
                }
            }
            else if (PastHitRange() && !isPast)
            {
                // isPast ensures the miss is counted and reported once, even when the object is
                // kept because PlayerCanHit returned false.
                CountMiss();
                controller.setpieceController.OnNoteMiss(this);
                DOTweenModuleSprite.DOFade(sprite, 0f, hideLength);
                if (PlayerCanHit())
                {
                    Destroy(gameObject);
                }

                isPast = true;
            }
        }
    }
}
