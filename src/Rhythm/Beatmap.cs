/*
 * A parsed chart. BeatmapParserEngine fills the sections as read (general, metadata, events,
 * timing points, hit objects in file order) and what the rhythm game plays from them: notes,
 * flips and commands, each in time order. Charts are found by "song/difficulty" paths, which
 * TrySplitPath takes apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rhythm {
    public class Beatmap : ScriptableObject {
        public GeneralInfo general = new GeneralInfo();
        public MetadataInfo metadata = new MetadataInfo();
        public List<EventInfo> events = new List<EventInfo>();
        public List<TimingPointInfo> timingPoints = new List<TimingPointInfo>();
        public List<HitObjectInfo> hitObjects = new List<HitObjectInfo>();

        public List<NoteInfo> notes = new List<NoteInfo>();
        public List<FlipInfo> flips = new List<FlipInfo>();
        public List<CommandInfo> commands = new List<CommandInfo>();

        /// <summary>
        /// Song time in ms of the first beat after the count-in: the start of the first
        /// uninherited timing point, 0 without one.
        /// </summary>
        public float countdownEnd;

        /// <summary>
        /// Balls the batting minigame pitches from the chart's minigame sections; each hit one
        /// scores into the song.
        /// </summary>
        [HideInInspector]
        public int minigameNoteCount;

        /// <summary>
        /// Splits "song/difficulty" at its last '/'. Without one, songName is the whole path,
        /// difficulty is empty and the result is false.
        /// </summary>
        public static bool TrySplitPath(string path, out string songName, out string difficulty) {
            int split = path == null ? -1 : path.LastIndexOf('/');
            if (split < 0) {
                songName = path;
                difficulty = "";
                return false;
            }
            songName = path.Substring(0, split);
            difficulty = path.Substring(split + 1);
            return true;
        }

        /// <summary>
        /// The number of scored attacks a whole run makes: one per note, except that a freestyle
        /// chain (freestyle notes following each other on one side, which RhythmController joins
        /// under one parent) scores once, plus one per minigame ball. Score weighs the combo
        /// against it, so an all-perfect run makes the full base score.
        /// </summary>
        public int GetSignificantNoteCount() {
            int count = minigameNoteCount;
            NoteInfo previous = null;
            foreach (NoteInfo note in notes) {
                bool chained = note.type == NoteType.Freestyle && previous != null &&
                    previous.type == NoteType.Freestyle && previous.side == note.side;
                if (!chained) {
                    count++;
                }
                previous = note;
            }
            return count;
        }
    }
}
