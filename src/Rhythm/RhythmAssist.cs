/*
 * A secondary character that follows a RhythmPlayer. It borrows the player's gravity, jump speed
 * and dead flag, and registers itself as player.assist in Awake. It starts fully transparent;
 * TopAttack and LowAttack fade it in, play one of two alternating attack animations, and then
 * jump, attack or hold depending on whether a hold note at that height is active. RhythmUpdate
 * dispatches on the state each update and flips the sprite by side. The rest and hold-release
 * handlers end each action by fading the sprite out again.
 */
using UnityEngine;
using DG.Tweening;
using FMODUnity;

namespace Rhythm
{

    public class RhythmAssist : RhythmBaseCharacter
    {
        /// <summary>
        /// Must be assigned before Awake runs, because Awake writes player.assist; gravity,
        /// jumpSpeed and dead all read from it.
        /// </summary>
        public RhythmPlayer player;
        /// <summary>
        /// Set by ChangeSide and cleared by the next AtRest update, which moves the character to
        /// the new rest point.
        /// </summary>
        private bool sideChanged = false;

        public override float gravity => player.gravity;
        public override float jumpSpeed => player.jumpSpeed;

        [HideInInspector] public SpriteRenderer sprite;
        Animator animator;

        public float fadeInTime = 0.15f;
        public float fadeOutTime = 0.3f;

        /// <summary>
        /// Its parity picks the animation: even plays Attack01 and odd plays Attack02. Every attack
        /// increments it, so consecutive attacks alternate.
        /// </summary>
        int attackVariation;

        public bool dead => player.dead;

        void Awake()
        {
            // Binds to the first RhythmController found; ChangeSide and the base class's side
            // points read from it.
            Init(FindObjectOfType<RhythmController>());
            sprite = GetComponentInChildren<SpriteRenderer>();
            animator = GetComponentInChildren<Animator>();
            player.assist = this;
        }

        void Start()
        {
            // restPoint stays at zero until ChangeSide supplies one, and alpha 0 keeps the sprite
            // hidden until the first attack fades it in.
            restPoint = Vector3.zero;
            sprite.color = new Color(1f, 1f, 1f, 0f);
        }

        void RhythmUpdate()
        {
            switch (state)
            {
                case State.AtRest: RhythmUpdate_AtRest(); break;
                case State.Airborne: RhythmUpdate_Airborne(); break;
                case State.Attacking: RhythmUpdate_Attacking(); break;
                case State.AttackingWide: RhythmUpdate_AttackingWide(); break;
                case State.HoldingTop: RhythmUpdate_HoldingTop(); break;
                case State.HoldingLow: RhythmUpdate_HoldingLow(); break;
            }

            if (side == Side.Left)
            {
                sprite.flipX = true;
            }
            else
            {
                sprite.flipX = false;
            }
        }

        void RhythmUpdate_AtRest()
        {
            if (sideChanged)
            {
                transform.DOLocalMove(restPoint, 0.02f).SetEase(Ease.InQuad);
                sideChanged = false;
            }

            // The timer counts down once, and the fade-out fires on the step where it crosses
            // zero; after that it stays negative and this block is skipped. SetState(AtRest, 0.3f)
            // fades after about 0.3 s. Landing in UpdateFalling sets it to 0, so the fade fires on
            // the next update.
            if (stateTimer >= 0)
            {
                stateTimer -= Time.deltaTime;
                if (stateTimer <= 0)
                {
                    transform.DOLocalMove(restPoint, 0.03f).SetEase(Ease.InQuad);
                    sprite.DOFade(0f, fadeOutTime).SetEase(Ease.OutQuad);
                }
            }
        }

        void RhythmUpdate_Airborne()
        {
            UpdateFalling();
        }

        void RhythmUpdate_Attacking()
        {
            // The 0.03 s timer set by Attack runs out, and the 0.3 s rest timer then drives the
            // fade-out in RhythmUpdate_AtRest.
            if (stateTimer > 0)
            {
                stateTimer -= Time.deltaTime;
                if (stateTimer <= 0)
                {
                    SetState(State.AtRest, 0.3f);
                }
            }
        }

        void RhythmUpdate_AttackingWide()
        {
            UpdateFalling();
        }

        void RhythmUpdate_HoldingTop()
        {
            // When the hold note is released or dead, it attacks and launches with half jump
            // speed. With the timer at 0, UpdateFalling waits just over 0.05 s before it starts
            // moving it.
            if (!heldTop && !heldLow)
            {
                if (attackVariation % 2 == 0)
                {
                    animator.Play("QuaverCombatAttack01");
                }
                else
                {
                    animator.Play("QuaverCombatAttack02");
                }
                attackVariation += 1;

                SetState(State.Airborne, 0.0f);
                fallSpeed = jumpSpeed / 2;
                sprite.DOFade(0f, fadeOutTime).SetEase(Ease.OutQuad);
            }
        }

        void RhythmUpdate_HoldingLow()
        {
            // A released low hold goes straight to rest, and the 0.3 s rest timer then fades the
            // sprite out.
            if (!heldLow && !heldTop)
            {
                if (attackVariation % 2 == 0)
                {
                    animator.Play("QuaverCombatAttack01");
                }
                else
                {
                    animator.Play("QuaverCombatAttack02");
                }
                attackVariation += 1;

                SetState(State.AtRest, 0.3f);
            }
        }

        /// <summary>
        /// Only the target is stored here: the rest point is the controller's side point shifted
        /// 0.25 along z. The move happens in the next AtRest update.
        /// </summary>
        public void ChangeSide(Side side)
        {
            switch (side)
            {
                case Side.Left: restPoint = rhythm.leftRestPoint + 0.25f * Vector3.forward; break;
                case Side.Right: restPoint = rhythm.rightRestPoint + 0.25f * Vector3.forward; break;
            }
            sideChanged = true;
            this.side = side;
        }

        public void TopAttack()
        {
            // Kills any running fade, such as the rest fade-out, so it cannot override this
            // fade-in.
            sprite.DOKill();
            sprite.DOFade(1.0f, fadeInTime).SetEase(Ease.OutQuad);

            // An active top hold note turns the press into a hold; the early return skips the
            // attack animation and leaves the counter unchanged.
            if (heldTop)
            {
                animator.Play("QuaverCombatAirBlockLoop");
                Hold(Height.Top);
                return;
            }

            if (attackVariation % 2 == 0)
            {
                animator.Play("QuaverCombatAttack01");
            }
            else
            {
                animator.Play("QuaverCombatAttack02");
            }
            attackVariation += 1;

            Jump();
        }

        public void LowAttack()
        {
            sprite.DOKill();
            sprite.DOFade(1.0f, fadeInTime).SetEase(Ease.OutQuad);

            // Same as the top case, but for a low hold note.
            if (heldLow)
            {
                animator.Play("QuaverCombatAirBlockLoop");
                Hold(Height.Low);
                return;
            }

            if (attackVariation % 2 == 0)
            {
                animator.Play("QuaverCombatAttack01");
            }
            else
            {
                animator.Play("QuaverCombatAttack02");
            }
            attackVariation += 1;

            Attack();
        }
    }
}
