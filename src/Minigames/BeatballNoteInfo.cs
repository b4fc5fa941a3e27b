/*
 * Turns a note's start time into the time it must be hit, by ball type: Normal lands one offset
 * later, Slow three offsets, Fast half an offset, where offset is one beat in milliseconds.
 */
using Rhythm;
using UnityEngine;

namespace Minigames
{
    public class BeatballNoteInfo
    {
        public float startTime;
        public float hitTime;
        public BeatballNoteType type;
        public bool homerun;
        public NoteInfo noteInfo;

        /// <summary>
        /// Makes a new note using the default note types 
        /// </summary>
        public BeatballNoteInfo(float startTime, BeatballNoteType type, float offset, bool homerun)
        {
            this.startTime = startTime;
            this.type = type;
            this.homerun = homerun;

            switch (type)
            {
                case BeatballNoteType.Normal:
                    this.hitTime = startTime + offset;
                    break;

                case BeatballNoteType.Slow:
                    this.hitTime = startTime + 3 * offset;
                    break;

                case BeatballNoteType.Fast:
                    this.hitTime = startTime + offset / 2f;
                    break;
            }
        }

        /// <summary>
        /// Makes a new note using a beatmap note
        /// </summary>
        public BeatballNoteInfo(HitObjectInfo info, float offset, NoteInfo noteInfo = null)
        {
            startTime = info.time;
            // The Finish hit sound marks a home run.
            homerun = ((info.hitSound & HitObjectInfo.HitSound.Finish) != 0);
            // Only the Whistle and Clap bits choose the type; a masked value matching none of the
            // three cases leaves type and hitTime at their defaults.
            switch (info.hitSound & (HitObjectInfo.HitSound.Whistle | HitObjectInfo.HitSound.Clap))
            {
                case HitObjectInfo.HitSound.Normal: // Fast ball
                    type = BeatballNoteType.Fast;
                    this.hitTime = startTime + offset / 2f;
                    break;
                case HitObjectInfo.HitSound.Whistle: // Slow ball
                    type = BeatballNoteType.Slow;
                    this.hitTime = startTime + 3 * offset;
                    break;
                case HitObjectInfo.HitSound.Clap: // Normal Ball
                    type = BeatballNoteType.Normal;
                    this.hitTime = startTime + offset;
                    break;
            }

            this.noteInfo = noteInfo;
        }
    }
}
