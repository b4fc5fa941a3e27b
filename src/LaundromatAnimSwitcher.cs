/*
 * Runs two characters' animators, beat and quaver, through a small stand, crouch, talk and
 * funny-face state machine. Each AnimTracker keeps flags for its current pose. Play asks GetClip
 * for the state name that fits the request and those flags, plays it on every animator in the
 * list, then updates the flags. An empty name marks a redundant request: nothing plays and the
 * flags stay. ResetTrackers clears both trackers' flags without touching the animators.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaundromatAnimSwitcher : MonoBehaviour
{
    [System.Serializable]
    public class AnimTracker
    {
        public bool crouching = false;
        public bool speaking = false;
        public bool funnyFace = false;

        public List<Animator> animators = new List<Animator>();

        public void OdinToggleStanding()
        {
            Play(crouching ? PlayType.stand : PlayType.crouch);
        }

        public void OdinToggleSpeaking()
        {
            Play(speaking ? PlayType.silent : PlayType.talk);
        }

        public void OdinFunnyFace()
        {
            Play(PlayType.funnyface);
        }
        
        public void Play(PlayType type)
        {
            string clip = GetClip(type);
            // Returning here before the switch keeps the flags unchanged when a toggle would
            // repeat the current pose.
            if(clip == "") return;
            foreach(var anim in animators) anim.Play(clip);
            switch(type)
            {
                case PlayType.talk:
                    speaking = true;
                    break;
                case PlayType.silent:
                    speaking = false;
                    break;
                case PlayType.stand:
                    crouching = false;
                    speaking = false;
                    break;
                case PlayType.crouch:
                    crouching = true;
                    speaking = false;
                    break;
                // The funny face starts from a crouch clip, so crouching becomes true while
                // speaking is left as it was.
                case PlayType.funnyface:
                    crouching = true;
                    break;
            }
            // Any played action other than funnyface clears this flag. For example, crouch during
            // a funny face plays Crouch-Idle and clears funnyFace.
            funnyFace = type == PlayType.funnyface;
        }
        protected string GetClip(PlayType type)
        {   
            switch(type)
            {
                case PlayType.talk:
                    // Talk is skipped only when already speaking without a funny face, so after a
                    // funny face talking replays and replaces the face.
                    if(speaking && !funnyFace) return "";
                    return !crouching ? "C2L_Beat_Ref_Stand-Talk" : "C2L_Beat_Ref_Crouch-Talk";
                case PlayType.stand:
                    if(!crouching) return "";
                    return "C2L_Beat_Ref_CrouchToStand";
                case PlayType.crouch:
                    // This check comes before the crouching test, because after a funny face
                    // crouching is already true and would otherwise return empty.
                    if(funnyFace) return "C2L_Beat_Ref_Crouch-Idle";
                    if(crouching) return "";
                    return "C2L_Beat_Ref_StandToCrouch";
                case PlayType.silent:
                    // Silent plays only when speaking or a funny face is active, and picks the
                    // standing or crouching idle from the crouching flag.
                    if(!speaking && !funnyFace) return "";
                    return !crouching ? "C2L_Beat_Ref_Stand-Idle" : "C2L_Beat_Ref_Crouch-Idle";
                case PlayType.funnyface:
                    return "C2L_Beat_Ref_Crouch-FF-Start";
                default:
                    return "";

            }
        }
    }

    public AnimTracker beat = new AnimTracker();
    public AnimTracker quaver = new AnimTracker();
    public enum PlayType
    {
        talk,
        silent,
        crouch,
        stand,
        funnyface,
        /// <summary>
        /// A request of none falls to the default case and returns an empty name, so Play does
        /// nothing.
        /// </summary>
        none
    }
    public void ResetTrackers()
    {
        beat.crouching = false;
        beat.speaking = false;
        beat.funnyFace = false;
        quaver.crouching = false;
        quaver.speaking = false;
        quaver.funnyFace = false;
    }
}
