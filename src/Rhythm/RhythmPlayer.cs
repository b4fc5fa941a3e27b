/*
 * Drives the player character through the controller's three per-update phases. RhythmUpdateBegin
 * turns button input and assist-mode auto presses into the current height. RhythmUpdate resolves
 * presses against upcoming notes according to the state. RhythmUpdateEnd picks animations and
 * effects, then stores the previous-update values. Each phase forwards itself to assist by
 * SendMessage after its own work. A press that may belong to a paired note waits in a short twin
 * window so the other button can complete a wide attack or a two-height hold, and hold notes are
 * split between this character and assist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using FMODUnity;

namespace Rhythm {
    [SelectionBase]
    public class RhythmPlayer : RhythmBaseCharacter
    {
        /// <summary>
        /// Gravity and launch speed for jumps and falls; falling out of a top hold starts at
        /// jumpSpeed / 2 = 5.
        /// </summary>
        public override float gravity { get; } = 60;
        public override float jumpSpeed { get; } = 10;

        [HideInInspector]
        public RhythmPlayerInput input;
        [HideInInspector]
        public RhythmAssist assist;

        [HideInInspector]
        public bool dead = false;

        /// <summary>
        /// Seconds the first press of a pair waits for the other button before it is resolved
        /// alone; the twin timer is counted down by Time.deltaTime.
        /// </summary>
        public float twinNoteLeniency = 0.05f;

        /// <summary>
        /// Written in RhythmUpdateEnd after Animation, so comparing it with height detects
        /// take-offs and landings.
        /// </summary>
        [HideInInspector]
        public Height prevHeight = Height.Low;
        /// <summary>
        /// Heights hit during the current update; RhythmUpdateEnd clears it, so a hit counts only
        /// in the update it happened.
        /// </summary>
        [HideInInspector]
        public HashSet<Height> alreadyHitHeights = new HashSet<Height>();
        /// <summary>
        /// Twin window: twinTimer counts down, twinHeight is the button that opened it and twinKind
        /// is what the pair would become.
        /// </summary>
        OnceCounter twinTimer = 0;

        Height twinHeight;
        TwinKind twinKind;

        /// <summary>
        /// Set by ChangeSide and consumed by the next at-rest update, which tweens to the new rest
        /// point.
        /// </summary>
        bool sideChanged = false;

        SpriteRenderer sprite;
        Animator animator;

        State prevState;
        /// <summary>
        /// Whether the ground or air block intro has played; it stays set until the block ends so
        /// the intro is not replayed every update.
        /// </summary>
        bool currHoldingLow;
        bool currHoldingTop;

        /// <summary>
        /// True until the countdown intro plays or the player leaves rest; while true, idle, run
        /// and side-jump clips are skipped.
        /// </summary>
        bool introIdle = true;

        public enum ActionStates
        {
            DEFAULT, RUNNING, FALLING
        }

        public ActionStates actionState = new ActionStates();

        /// <summary>
        /// Rotate through clip variants: jumpVariation moves on at each landing, attackVariation at
        /// each attack and when a hurt ends.
        /// </summary>
        int jumpVariation = 0;
        int attackVariation = 0;

        /// <summary>
        /// Which of CheckLowAttack and CheckTopAttack runs first in CheckAttack; flipped each time
        /// a two-height hold is formed.
        /// </summary>
        bool lowAttackFirst = true;

        /// <summary>
        /// Seconds left before the at-rest idle, run or fall clip may replace the current clip.
        /// </summary>
        float idleResetTimer = 0;

        public GameObject landingEffect;
        public GameObject dustCloud;

        bool hurt;
        /// <summary>
        /// heldAny from the previous update, so a released hold shows as prevHeld true with heldAny
        /// false.
        /// </summary>
        bool prevHeld;

        /// <summary>
        /// Component lookups happen in Awake so they are in place before Start and the first rhythm
        /// update.
        /// </summary>
        private void Awake() {
            Init(FindObjectOfType<RhythmController>());
            input = GetComponent<RhythmPlayerInput>();

            sprite = GetComponentInChildren<SpriteRenderer>();
            animator = GetComponentInChildren<Animator>();
        }

        private void Start() {
            // The player starts on the right side, on the ground.
            restPoint = rhythm.rightRestPoint;
            height = Height.Low;
        }

        void RhythmUpdateBegin() {
            if (rhythm.assistMode) {
                // An assist button still down while neither this character nor assist holds at
                // that height is released, ending auto presses that kept a finished hold going.
                if (!heldTop && !assist.heldTop && input.topAssist.state) {
                    input.topAssist.Release();
                }
                if (!heldLow && !assist.heldLow && input.lowAssist.state) {
                    input.lowAssist.Release();
                }
                
                // Notes are tested at their hit time shifted by the normal leniency widened by
                // assistLeniency. Example: leniencyMilliseconds 100 and assistLeniency 0.5 give
                // 150, while dodges use 0.8 × 100 = 80.
                float fullLeniency = (1 + rhythm.assistLeniency) * rhythm.leniencyMilliseconds;
                float dodgeLeniency = 0.8f * rhythm.leniencyMilliseconds;

                foreach (KeyValuePair<Lane, BaseKillableNote> item in rhythm.upcoming) {
                    BaseKillableNote note = item.Value;

                    // Single, double, setpiece and non-stunned spam notes press the button for
                    // their height; GetAssistAction maps Mid to the low button.
                    if (note.WithinHitRange(note.hitTime + fullLeniency)) {
                        switch (note) {
                            case DefaultNote n: 
                                input.GetAssistAction(n.height).Press();
                                break;
                            case DoubleNote n: 
                                input.GetAssistAction(n.height).Press();
                                break;
                            case SetpieceNote n: 
                                input.GetAssistAction(n.height).Press();
                                break;
                            case SpamNote n: 
                                if (!n.stunned) input.GetAssistAction(n.height).Press();
                                break;
                        }
                    }

                    // Freestyle notes are pressed for the main note unless stunned, and again for
                    // a sub note at its own hit time, both at the note's height.
                    if (note is FreestyleNote freestyle) {
                        if (!freestyle.stunned && freestyle.WithinHitRange(freestyle.hitTime + fullLeniency)) {
                            input.GetAssistAction(freestyle.height).Press();
                        }
                        if (freestyle.hasSubNote && freestyle.subNote.WithinHitRange(freestyle.subNote.hitTime + fullLeniency)) {
                            input.GetAssistAction(freestyle.height).Press();
                        }
                    }

                    // Hold notes are pressed at their start and released at their end time, both
                    // with the same widened leniency.
                    if (note is HoldNote hold) {
                        if (hold.WithinHitRange(hold.hitTime + fullLeniency)) {
                            input.GetAssistAction(hold.height).Press();
                        }
                        if (hold.WithinHitRange(hold.endTime + fullLeniency)) {
                            input.GetAssistAction(hold.height).Release();
                        }
                    }
                }

                DodgeNote dodgeLow = rhythm.upcomingDodgeLow;
                DodgeNote dodgeTop = rhythm.upcomingDodgeTop;
                
                // Dodges are answered with the opposite button: a low dodge presses top and a top
                // dodge presses low.
                if (dodgeLow != null && dodgeLow.WithinHitRange(dodgeLow.hitTime + dodgeLeniency)) {
                    input.GetAssistAction(Height.Top).Press();
                }
                if (dodgeTop != null && dodgeTop.WithinHitRange(dodgeTop.hitTime + dodgeLeniency)) {
                    input.GetAssistAction(Height.Low).Press();
                }
            }

            // Low wins when both buttons go down in the same update; with no new press the height
            // keeps its value.
            if (input.anyLow) {
                height = Height.Low;
            } else if (input.anyTop) {
                height = Height.Top;
            }
            
            // Assist gets this phase only after the height and the assist presses above are set.
            assist.SendMessage("RhythmUpdateBegin", SendMessageOptions.DontRequireReceiver);
        }

        void RhythmUpdate()
        {
            // When Decr reports the window has run out, the lone first press is resolved by
            // itself: a twin becomes a jump or a low attack, a hold becomes a plain, tweened hold.
            // Example: low is pressed with a twin upcoming and no top press follows within
            // 0.05 s, so Attack runs here.
            if (twinTimer.Decr(Time.deltaTime)) {
                switch (twinKind) {
                    case TwinKind.Twin:
                        if (twinHeight == Height.Top) {
                            Jump();
                        } else if (twinHeight == Height.Low) {
                            Attack();
                        }
                        break;
                    case TwinKind.Hold:
                        Hold(twinHeight, instant: false);
                        break;
                }
                ResetTwinTimer();
            }

            // Each state decides which presses count: Airborne and AttackingWide refuse jumps
            // without a hit, and Attacking and AttackingWide refuse attacks without a hit.
            switch (state)
            {
                case State.AtRest: RhythmUpdate_AtRest(); break;
                case State.Airborne: RhythmUpdate_Airborne(); break;
                case State.Attacking: RhythmUpdate_Attacking(); break;
                case State.AttackingWide: RhythmUpdate_AttackingWide(); break;
                case State.HoldingTop: RhythmUpdate_HoldingTop(); break;
                case State.HoldingLow: RhythmUpdate_HoldingLow(); break;
            }

            assist.SendMessage("RhythmUpdate", SendMessageOptions.DontRequireReceiver);
        }

        void RhythmUpdateEnd() {
            // Animation runs before the previous values are overwritten and before
            // alreadyHitHeights is cleared, because it compares the current height with the
            // previous one and reads this update's hits.
            Animation();
            
            prevHeight = height;
            prevState = state;
            prevHeld = heldAny;
            alreadyHitHeights.Clear();
            
            assist.SendMessage("RhythmUpdateEnd", SendMessageOptions.DontRequireReceiver);
        }

        void RhythmUpdate_AtRest() {
            CheckAttack();

            // Changing sides tween
            if (sideChanged) {
                // Short tween to the new side's rest point after ChangeSide.
                transform.DOLocalMove(restPoint, 0.02f).SetEase(Ease.OutSine);
                sideChanged = false;
            }

            // Ground tween
            if (stateTimer > 0) {
                stateTimer -= Time.deltaTime;
                if (stateTimer <= 0) {
                    transform.DOLocalMove(restPoint, 0.03f).SetEase(Ease.OutSine);
                }
            }
            
            // Assisted holding
            if (!heldAny && assist.heldAny) {
                heldNote = assist.heldNote;
                assist.heldNote = null;
                Hold(heldNote.height, instant: true);
            }
        }

        void RhythmUpdate_Airborne() {
            CheckAttack(allowEmptyJump: false);
            UpdateFalling();
        }

        void RhythmUpdate_Attacking() {
            CheckAttack(allowEmptyAttack: false);

            // When the attack timer runs out, the player returns to rest, passing 0.3 to SetState.
            if (stateTimer > 0) {
                stateTimer -= Time.deltaTime;
                if (stateTimer <= 0) {
                    SetState(State.AtRest, 0.3f);
                }
            }
        }

        void RhythmUpdate_AttackingWide() {
            CheckAttack(false, false);
            UpdateFalling();
        }

        void RhythmUpdate_HoldingTop() {
            // Releasing top lets a low press become a low attack; otherwise the player drops,
            // starting the fall at jumpSpeed / 2.
            if (!heldTop) {
                if (!CheckLowAttack()) {
                    SetState(State.Airborne);
                    fallSpeed = jumpSpeed / 2;
                }
            } else {
                // While top stays held, a low press is handed to assist as its low attack and this
                // character keeps the top hold.
                Hold(Height.Top, false);
                if (input.anyLow) {
                    assist.LowAttack();
                }
            }
        }

        void RhythmUpdate_HoldingLow() {
            // Releasing low lets a top press become a jump; otherwise the player returns to rest.
            if (!heldLow) {
                if (!CheckTopAttack()) {
                    SetState(State.AtRest, 0.3f);
                }
            } else {
                Hold(Height.Low, false);
                if (input.anyTop) {
                    assist.TopAttack();
                }
            }
        }

        void SetTwinTimer(Height twinHeight, float twinTimer, TwinKind twinKind) {
            this.twinHeight = twinHeight;
            this.twinTimer = twinTimer;
            this.twinKind = twinKind;
        }

        void ResetTwinTimer() {
            // With height None no later press can match twinHeight, so nothing pairs with a
            // cleared window.
            SetTwinTimer(Height.None, -1, TwinKind.None);
        }

        /// <summary>
        /// Returns true when the top press produced an action or opened a twin window, and false
        /// when top was not pressed or the press neither hit nor may jump empty.
        /// </summary>
        bool CheckTopAttack(bool allowEmptyJump = true) {
            if (input.anyTop) {
                switch (rhythm.UpcomingTwins()) {
                    case TwinKind.Twin:
                        // A low press still waiting in the window completes the pair as a wide
                        // attack; otherwise this press opens the window and waits for low.
                        if (!twinTimer.Done && twinHeight == Height.Low) {
                            AttackWide();
                            ResetTwinTimer();
                        } else {
                            SetTwinTimer(Height.Top, twinNoteLeniency, TwinKind.Twin);
                        }
                        break;
                    case TwinKind.Hold:
                        if (!twinTimer.Done && twinHeight == Height.Low) {
                            // If this character's note is not the top one, it swaps notes with
                            // assist, so this character holds top and assist holds low.
                            // lowAttackFirst then flips, so the next CheckAttack tests top first.
                            if (heldNote.height != Height.Top) {
                                HoldNote temp = heldNote;
                                heldNote = assist.heldNote;
                                assist.heldNote = temp;
                            }
                            Hold(Height.Top, false);
                            assist.LowAttack();
                            lowAttackFirst = !lowAttackFirst;
                            ResetTwinTimer();
                        } else {
                            SetTwinTimer(Height.Top, twinNoteLeniency, TwinKind.Hold);
                        }
                        break;
                    case TwinKind.None:
                        // With no pair upcoming, assist resolves its own top hold first. The order
                        // that follows is: finish a waiting low twin, keep this character's top
                        // hold, then jump on a hit or when empty jumps are allowed.
                        if (assist.heldTop) {
                            assist.TopAttack();
                        }
                        // Twin
                        if (!twinTimer.Done && twinHeight == Height.Low) {
                            AttackWide();
                            ResetTwinTimer();
                        } 
                        // Hold
                        else if (heldTop) {
                            Hold(Height.Top, false);
                        }
                        // Attack
                        else if (DidHitAtHeight(Height.Top) || allowEmptyJump) {
                            Jump();
                        } 
                        // Assist/autoplay
                        else return false;
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as CheckTopAttack for the low button: a pair completes a wide attack or the low
        /// side of a two-height hold, and a plain press becomes Attack.
        /// </summary>
        bool CheckLowAttack(bool allowEmptyAttack = true) {
            if (input.anyLow) {
                switch (rhythm.UpcomingTwins()) {
                    case TwinKind.Twin:
                        if (!twinTimer.Done && twinHeight == Height.Top) {
                            AttackWide();
                            ResetTwinTimer();
                        } else {
                            SetTwinTimer(Height.Low, twinNoteLeniency, TwinKind.Twin);
                        }
                        break;
                    case TwinKind.Hold:
                        if (!twinTimer.Done && twinHeight == Height.Top) {
                            if (heldNote.height != Height.Low) {
                                HoldNote temp = heldNote;
                                heldNote = assist.heldNote;
                                assist.heldNote = temp;
                            }
                            Hold(Height.Low, false);
                            assist.TopAttack();
                            lowAttackFirst = !lowAttackFirst;
                            ResetTwinTimer();
                        } else {
                            SetTwinTimer(Height.Low, twinNoteLeniency, TwinKind.Hold);
                        }
                        break;
                    case TwinKind.None:
                        if (assist.heldLow) {
                            assist.LowAttack();
                        }
                        // Twin
                        if (!twinTimer.Done && twinHeight == Height.Top) {
                            AttackWide();
                            ResetTwinTimer();
                        } 
                        // Hold
                        else if (heldLow) {
                            Hold(Height.Low, false);
                        }
                        // Attack
                        else if (DidHitAtHeight(Height.Low) || allowEmptyAttack) {
                            Attack();
                        } 
                        // Assist/autoplay
                        else return false;
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both checks run every update. The second sees any twin window the first just opened, so
        /// when both buttons go down in one update they pair at once. Example: the low check sets
        /// the window to Low, then the top check finds it and calls AttackWide.
        /// </summary>
        void CheckAttack(bool allowEmptyAttack = true, bool allowEmptyJump = true) {
            if (lowAttackFirst) {
                CheckLowAttack(allowEmptyAttack);
                CheckTopAttack(allowEmptyJump);
            } else {
                CheckTopAttack(allowEmptyJump);
                CheckLowAttack(allowEmptyAttack);
            }
        }
        /// <summary>
        /// Called once per update from RhythmUpdateEnd. It picks block, hurt, attack, jump and
        /// landing clips by comparing this update's state and hits with the previous update.
        /// </summary>
        async void Animation() {
            // Checks if the player has stopped holding low. We're using
            // currHoldingLow since we want to trigger the outro even if the
            // state is something else now.
            if (currHoldingLow && !holdingLow && !assist.holdingLow) {
                currHoldingLow = false;
            }
            
            // Ends top block early, if previous block needs to be egded out _or_
            // it ended early, just in case.
            if (currHoldingTop && state != State.HoldingTop) {
                currHoldingTop = false;
            }

            // The sprite is flipped on the left side; dust clouds copy this flip.
            if (side == Side.Left) {
                sprite.flipX = true;
            } else {
                sprite.flipX = false;
            }

            // During the miss penalty hurt stays set and normal clip selection is skipped. The
            // first update after the penalty bumps attackVariation, so the next attack or hurt
            // uses a different clip.
            if (!input.pastMissPenalty) {
                hurt = true;
            }
            else if (hurt) {
                attackVariation++;
                hurt = false;
            } else {
                // Any non-rest state ends the intro idle and restarts the 0.25 s delay before idle
                // clips return.
                if (state != State.AtRest) {
                    introIdle = false;
                    idleResetTimer = 0.25f;
                }

                switch (state) {
                    case State.HoldingTop:
                        if (!currHoldingTop) {
                            animator.Play("BeatCombatAirBlockIntro");
                            currHoldingTop = true;
                        }
                        break;
                    case State.HoldingLow:
                        if (!currHoldingLow) {
                            animator.Play("BeatCombatGroundBlockIntro");
                            currHoldingLow = true;
                        }
                        break;
                    case State.AtRest:
                        if (!introIdle) {
                            // Idle, run or falling clips play only after idleResetTimer has run
                            // down; while it is positive it only counts down.
                            if (idleResetTimer <= 0) {
                                if (actionState == ActionStates.RUNNING) {
                                    animator.Play("BeatCombatRun01");
                                } else if (actionState == ActionStates.FALLING) {
                                    animator.Play("BeatCombatJump01Down");
                                }
                                else 
                                    animator.Play("BeatCombatIdle01");
                            } else if (idleResetTimer > 0) {
                                idleResetTimer -= Time.deltaTime;
                            }
                        }
                        break;
                }

                if (state == State.HoldingTop) {
                    if (!currHoldingTop) {
                        animator.Play("BeatCombatAirBlockIntro");
                        currHoldingTop = true;
                    }
                } else if (state == State.HoldingLow) {
                    if (!currHoldingLow) {
                        animator.Play("BeatCombatGroundBlockIntro");
                        currHoldingLow = true;
                    }
                } else if (DidHitAtHeight(Height.None) || DidHitAtHeight(Height.Top) || (prevHeld && !heldAny)) {
                    //double notes | hold is released
                    int attackV = attackVariation % 7;
                    switch(attackV)
                    {
                        case 0:
                            animator.Play("BeatCombatAttack05");
                            break;
                        case 1:
                            animator.Play("BeatCombatAttack01");
                            break;
                        case 2:
                            animator.Play("BeatCombatAttack02");
                            break;
                        case 3:
                            animator.Play("BeatCombatAttack03");
                            break;
                        case 4:
                            animator.Play("BeatCombatAttack08");
                            break;
                        case 5:
                            animator.Play("BeatCombatAttack09");
                            break;
                        case 6:
                            animator.Play("BeatCombatAttack10");
                            break;
                    }
                    attackVariation++;
                } else if (input.anyLow) {
                    //low attack
                    if (height == Height.Low && prevHeight != Height.Low) {
                        if (attackVariation % 2 == 0) {
                            animator.Play("BeatCombatAttack04");
                            if(attackVariation % 7 == 3) {
                                attackVariation++;
                            }
                        } else {
                            animator.Play("BeatCombatAttack02");
                            if (attackVariation % 7 == 1) {
                                attackVariation++;
                            } 
                        }
                    } else {
                        //normal attack
                        int attackV = attackVariation % 7;
                        switch(attackV)
                        {
                            case 0:
                                animator.Play("BeatCombatAttack01");
                                break;
                            case 1:
                                animator.Play("BeatCombatAttack02");
                                break;
                            case 2:
                                animator.Play("BeatCombatAttack03");
                                break;
                            case 3:
                                animator.Play("BeatCombatAttack04");
                                break;
                            case 4: 
                                animator.Play("BeatCombatAttack05");
                                break;
                            case 5:
                                animator.Play("BeatCombatAttack06");
                                break;
                            case 6:
                                animator.Play("BeatCombatAttack07");
                                break;
                        }
                        attackVariation++;
                        // The dust cloud is placed at the character's x, at the rest point's
                        // height and depth.
                        Vector3 dustAt = transform.position;
                        dustAt.y = rhythmRestPoint.y;
                        dustAt.z = rhythmRestPoint.z;
                        GameObject spawnedDust = Instantiate(dustCloud, dustAt, Quaternion.identity);
                        spawnedDust.GetComponentInChildren<SpriteRenderer>().flipX = sprite.flipX;
                    }
                }

                // Jump clips play only when not holding. The take-off clip plays on leaving low
                // without a top hit, and the landing clip on returning to low without a low press.
                // jumpVariation moves on at each landing so jumps alternate between the two clip
                // sets.
                if (!holdingAny) {
                    if (state == State.Airborne && height != Height.Low && prevHeight == Height.Low && !DidHitAtHeight(Height.Top)) {
                        if (jumpVariation % 2 == 0) {
                            animator.Play("BeatCombatJump01Up");
                        } else {
                            animator.Play("BeatCombatJump02Up");
                        }
                    }

                    if (!input.anyLow && height == Height.Low && prevHeight != Height.Low) {
                        if (jumpVariation % 2 == 0) {
                            animator.Play("BeatCombatJump01Land");
                        } else {
                            animator.Play("BeatCombatJump02Land");
                        }
                        jumpVariation++;
                    }
                }
            }

            // Hurt clips rotate over three by attackVariation and are skipped while a hold is
            // kept.
            if (hurt && !holdingAny) {
                switch(attackVariation % 3) {
                    case 0: 
                        animator.Play("BeatCombatHurt01"); 
                        break;
                    case 1: 
                        animator.Play("BeatCombatHurt02");
                        break;
                    case 2:
                        animator.Play("BeatCombatHurt03");
                        break;
                }
            }

            // The intro clip plays once, the first time countdownPhase drops below 5 while the
            // intro idle is still on.
            if (rhythm.countdownPhase < 5 && introIdle) {
                introIdle = false;
                animator.Play("BeatCombatIntro");
            }

            // Every return to low spawns the landing effect at the rest point's height and depth,
            // whether or not the player is hurt.
            if (height == Height.Low && prevHeight != Height.Low) {
                Vector3 landVfxAt = transform.position;
                landVfxAt.y = rhythmRestPoint.y;
                landVfxAt.z = rhythmRestPoint.z;
                Instantiate(landingEffect, landVfxAt, Quaternion.identity);
            }
        }

        public bool DidHitAtHeight(Height height) {
            return alreadyHitHeights.Contains(height);
        }

        /// <summary>
        /// A hold that starts while another is held goes to assist, so two holds at once are split
        /// between the two.
        /// </summary>
        public void StartHold(HoldNote holdNote) {
            if (heldAny) {
                assist.heldNote = holdNote;
            } else {
                heldNote = holdNote;
            }
        }

        /// <summary>
        /// Clears the note from whichever of this character and assist holds it; a note that
        /// neither holds changes nothing.
        /// </summary>
        public void StopHold(HoldNote holdNote) {
            bool stopped = false;
            if (heldAny && heldNote == holdNote) {
                heldNote = null;
                stopped = true;
            } else if (assist.heldAny && assist.heldNote == holdNote) {
                assist.heldNote = null;
                stopped = true;
            }

            if (stopped) {
                // The hold sound at the note's height is stopped at once, released and replaced by
                // a new instance of holdSFX for the next hold; Mid notes leave both sounds as they
                // are.
                if (holdNote.height == Height.Top) {
                    rhythm.holdTopEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    rhythm.holdTopEvent.release();
                    rhythm.holdTopEvent = RuntimeManager.CreateInstance(rhythm.holdSFX);
                } else if (holdNote.height == Height.Low) {
                    rhythm.holdLowEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    rhythm.holdLowEvent.release();
                    rhythm.holdLowEvent = RuntimeManager.CreateInstance(rhythm.holdSFX);
                }
            }
        }

        /// <summary>
        /// Moves the rest point, plays the side jump unless the intro idle is still on, mirrors the
        /// change on assist and flags the at-rest update to tween there.
        /// </summary>
        public void ChangeSide(Side side) {
            switch (side) {
                case Side.Left: restPoint = rhythm.leftRestPoint; break;
                case Side.Right: restPoint = rhythm.rightRestPoint; break;
            }

            if (!introIdle)
            {
                animator.Play("BeatCombatJumpSide01");
                // 0.3 s before idle clips may replace the side jump.
                idleResetTimer = 0.3f;
            }

            assist.ChangeSide(side);
            sideChanged = true;
            this.side = side;
        }
    }
}
