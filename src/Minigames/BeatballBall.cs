/*
 * Holds one ball note, placed by parenting and animated by an Animator clip chosen from its note
 * type and side. It judges player input times against the note's hitTime. Init must run before the
 * timing methods, because it sets noteInfo and hitLeniency. CanHit and PastHit use the wider
 * window scaled by note type, while GetHitTiming grades against the narrower perfectLeniency. The
 * two effect methods spawn one of three prefabs at the ball, turned and mirrored by side.
 */
using UnityEngine;

namespace Minigames
{
    public class BeatballBall : MonoBehaviour
    {
        /// <summary>
        /// Half-width of the Perfect window around noteInfo.hitTime, in the same time units callers
        /// pass to the timing methods. It is also the base that the three factors below scale.
        /// </summary>
        public float perfectLeniency = 100;

        /// <summary>
        /// Multipliers on perfectLeniency that give the hittable window for each note type; with
        /// the defaults a Normal note gets 100 × 1.5 = 150.
        /// </summary>
        public float fastLeniencyFactor = 1;
        public float normalLeniencyFactor = 1.5f;
        public float slowLeniencyFactor = 2;

        /// <summary>
        /// Interchangeable prefabs; one is picked at random for each hit.
        /// </summary>
        public GameObject hitEffect1;
        public GameObject hitEffect2;
        public GameObject hitEffect3;

        public GameObject weakHit1;
        public GameObject weakHit2;
        public GameObject weakHit3;

        /// <summary>
        /// Set by Init and read by every timing method, so it must be assigned before they are
        /// called.
        /// </summary>
        [HideInInspector]
        public BeatballNoteInfo noteInfo;
        /// <summary>
        /// Written only in Init's switch; a note type that none of its cases match leaves it
        /// unchanged.
        /// </summary>
        private float hitLeniency;

        [HideInInspector]
        public bool rightSide;
        [HideInInspector]
        public int index;

        public void CreateHitEffect(bool right)
        {
            GameObject effect;
            // Random.Range with int arguments excludes the upper bound, so the pick is 0, 1 or 2
            // with equal odds.
            switch (Random.Range(0, 3))
            {
                case 0:
                    effect = Instantiate(hitEffect1, transform.position, transform.rotation);
                    break;
                case 1:
                    effect = Instantiate(hitEffect2, transform.position, transform.rotation);
                    break;
                default:
                    effect = Instantiate(hitEffect3, transform.position, transform.rotation);
                    break;
            }
            // Turned 45° about local Y toward the hit side; for a left hit, negative Y and Z scale
            // also mirror the effect.
            effect.transform.Rotate(new Vector3(0, right ? 45 : -45, 0));
            effect.transform.localScale = new Vector3(0.5f, right ? 0.5f : -0.5f, right ? 0.5f : -0.5f);
        }

        /// <summary>
        /// Same random pick, turn and mirroring as CreateHitEffect, using the weak prefabs.
        /// </summary>
        public void CreateWeakHitEffect(bool right)
        {
            GameObject effect;
            switch (Random.Range(0, 3))
            {
                case 0:
                    effect = Instantiate(weakHit1, transform.position, transform.rotation);
                    break;
                case 1:
                    effect = Instantiate(weakHit2, transform.position, transform.rotation);
                    break;
                default:
                    effect = Instantiate(weakHit3, transform.position, transform.rotation);
                    break;
            }
            effect.transform.Rotate(new Vector3(0, right ? 45 : -45, 0));
            effect.transform.localScale = new Vector3(0.5f, right ? 0.5f : -0.5f, right ? 0.5f : -0.5f);
        }

        public void Init(Transform parent, BeatballNoteInfo noteInfo, float speed, int index, bool rightSide)
        {
            transform.SetParent(parent);
            this.noteInfo = noteInfo;
            this.index = index;
            Animator animator = GetComponent<Animator>();
            animator.speed = speed;
            // Side alternates with index, even meaning right, and a true rightSide argument
            // inverts it. For example, index 3 gives false, and a true argument flips that to
            // true.
            this.rightSide = index % 2 == 0;
            if (rightSide)
                this.rightSide = !this.rightSide;
            // Chooses the clip for the side and the hit window together; with the defaults a Slow
            // note gets 100 × 2 = 200.
            switch (noteInfo.type)
            {
                case BeatballNoteType.Fast:
                    animator.Play(this.rightSide ? "Baseball_fast_right" : "Baseball_fast_left");
                    hitLeniency = perfectLeniency * fastLeniencyFactor;
                    break;
                case BeatballNoteType.Normal:
                    animator.Play(this.rightSide ? "Baseball_normal_right" : "Baseball_normal_left");
                    hitLeniency = perfectLeniency * normalLeniencyFactor;
                    break;
                case BeatballNoteType.Slow:
                    animator.Play(this.rightSide ? "Baseball_slow_right" : "Baseball_slow_left");
                    hitLeniency = perfectLeniency * slowLeniencyFactor;
                    break;
            }
        }

        /// <summary>
        /// Inclusive on both sides. With hitTime 1000 and a Normal window of 150, any time from 850
        /// through 1150 is accepted.
        /// </summary>
        public bool CanHit(float time)
        {
            return Mathf.Abs(noteInfo.hitTime - time) <= hitLeniency;
        }

        /// <summary>
        /// True only beyond the late edge; with the same numbers, 1150 can still be hit but 1150.1
        /// is past.
        /// </summary>
        public bool PastHit(float time)
        {
            return time > noteInfo.hitTime + hitLeniency;
        }

        /// <summary>
        /// Grades against perfectLeniency only, so a hit that CanHit accepts can still be Early or
        /// Late. With hitTime 1000, 880 is Early, 950 is Perfect and 1120 is Late.
        /// </summary>
        public BeatballTiming GetHitTiming(float time)
        {
            if (Mathf.Abs(time - noteInfo.hitTime) <= perfectLeniency)
                return BeatballTiming.Perfect;

            if (time < noteInfo.hitTime - perfectLeniency)
                return BeatballTiming.Early;

            return BeatballTiming.Late;
        }

        /// <summary>
        /// Unsigned distance from hitTime, so it loses which side the hit fell on; GetHitTiming
        /// gives that.
        /// </summary>
        public float GetTimingOffset(float time)
        {
            return Mathf.Abs(time - noteInfo.hitTime);
        }

        public void Early() { }
        public void OnBeat() { }
        public void Late() { }
        public void Miss() { }

        /// <summary>
        /// Removes the ball's whole GameObject; the call with an argument resolves to the static
        /// Object.Destroy.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
