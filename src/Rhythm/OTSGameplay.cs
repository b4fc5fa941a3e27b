/*
 * Plays the animations of a player character and a drone for one setpiece, picking each clip from
 * note events and button presses. OnNoteSpawn, OnNoteHit and OnNoteMiss map setpiece notes to
 * drone intro, attack and damage clips by side and by hit order. Update plays a whiff clip when
 * Low or Top is pressed without the press counting for a QTE. The whiff check reads
 * isInQteAndInputIsPressed and qteIndex from the shared Setpiece, which SetpieceQTEController
 * updates earlier in the frame because of its execution order of -1.
 */
using Rewired;
using UnityEngine;

namespace Rhythm
{
    public class OTSGameplay : BaseSetpieceController
    {
        public Setpiece setpiece;
        
        public Animator drone;
        public Animator animator;

        Player rewired;
        /// <summary>
        /// Seconds left before another whiff can play; at or below zero, presses are checked again.
        /// </summary>
        float resetTimer;

        void Start()
        {
            rewired = ReInput.players.GetPlayer(0);
        }
        
        // Update is called once per frame
        void Update()
        {
            if (!ReInput.isReady)
                return;
            if (resetTimer <= 0)
            {
                if (rewired.GetButtonDown("Low") || rewired.GetButtonDown("Top"))
                {
                    // Presses that SetpieceQTEController accepted this frame set this flag, so a
                    // whiff plays only for presses it did not accept, such as presses outside a
                    // QTE window or repeat presses in a Timed QTE.
                    if (!setpiece.isInQteAndInputIsPressed)
                    {
                        resetTimer = 0.9f;
                        // qteIndex is -1 before the first QTE and gets the right whiff, as do even
                        // indices; odd ones get the left, so index 3 plays OTS_whiff_left.
                        if (setpiece.qteIndex < 0 || setpiece.qteIndex % 2 == 0)
                            animator.Play("OTS_whiff_right");
                        else
                            animator.Play("OTS_whiff_left");
                    }
                }
            }
            else
            {
                resetTimer -= Time.deltaTime;
            }
        }

        public void DroneIntroLeft()
        {
            drone.Play("OTS_drone_intro_left");
        }

        public void DroneIntroRight()
        {
            drone.Play("OTS_drone_intro_right");
        }

        public void MissLeft()
        {
            animator.Play("OTS_damage_left");
            drone.Play("OTS_drone_attack_left");
        }

        public void MissRight()
        {
            animator.Play("OTS_damage_right");
            drone.Play("OTS_drone_attack_right");
        }

        public void HitOne()
        {
            animator.Play("OTS_attack_1");
            drone.Play("OTS_drone_explode_right");
        }

        public void HitTwo()
        {
            animator.Play("OTS_attack_2");
            drone.Play("OTS_drone_explode_left");
        }
        
        public void HitThree()
        {
            animator.Play("OTS_attack_1");
            drone.Play("OTS_drone_explode_right");
        }
        
        public void HitFour()
        {
            animator.Play("OTS_attack_4");
            drone.Play("OTS_drone_explode_left");
        }
        
        public void HitFive()
        {
            animator.Play("OTS_attack_1");
            drone.Play("OTS_drone_explode_right");
        }
        
        public void HitSix()
        {
            animator.Play("OTS_attack_6");
            drone.Play("OTS_drone_explode_left");
        }
        
        public void HitSeven()
        {
            animator.Play("OTS_attack_7");
            drone.Play("OTS_drone_explode_final");
        }

        // Each setpiece note brings a drone in from its side; hits play HitOne to HitSeven in turn
        // (HitSeven again after that), and a miss is the drone's attack from its side.
        int hitCount;

        public override void OnNoteSpawn(SetpieceNote note)
        {
            // Any side other than Left, Side.None included, brings the drone in from the right.
            if (note.side == Side.Left)
                DroneIntroLeft();
            else
                DroneIntroRight();
        }

        public override void OnNoteHit(SetpieceNote note)
        {
            // Post-increment means the first hit switches on 0 and plays HitOne; hitCount is never
            // reset here.
            switch (hitCount++)
            {
                case 0: HitOne(); break;
                case 1: HitTwo(); break;
                case 2: HitThree(); break;
                case 3: HitFour(); break;
                case 4: HitFive(); break;
                case 5: HitSix(); break;
                default: HitSeven(); break;
            }
        }

        public override void OnNoteMiss(SetpieceNote note)
        {
            if (note.side == Side.Left)
                MissLeft();
            else
                MissRight();
        }

        /// <summary>
        /// Returns the array position of the first trigger whose index field equals Index, or -1
        /// when none matches.
        /// </summary>
        int GetTriggerIndexByQTEIndex(int Index)
        {
            for (int i = 0; i < setpiece.qteTriggers.Length; ++i)
                if (setpiece.qteTriggers[i].index == Index)
                    return i;
            return -1;
        }
    }
}
