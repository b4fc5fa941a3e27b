/*
 * Reads a chart in the osu! text format, mania style, into a Beatmap. [General], [Metadata],
 * [Events], [TimingPoints] and [HitObjects] are read field for field; other sections, "//"
 * comments and storyboard command lines are skipped. Numbers are read in the invariant culture.
 *
 * Charts have five columns; a hit object's x gives its lane, floor(x * 5 / 512):
 * - Lane 0, flips. A plain flip turns the player, and the notes after it come from the other side
 *   (the first notes come from the right, where the player starts). With whistle it centres or
 *   un-centres the camera instead and the side stays. With clap the camera zooms out ahead of the
 *   swap (swapMode ZoomOut, otherwise None).
 * - Lane 1, commands, each a CommandInfo with the current side: a plain circle pauses the tutorial
 *   on the notes at its time, a hold opens a set-piece QTE window as long as the hold (finish:
 *   repeated presses), whistle switches to the minigame and a command without whistle returns to
 *   the rhythm view.
 * - Lanes 2, 3 and 4, notes at height Low, Mid and Top (the lane minus one), from the current side.
 *   A circle is a Default note; with whistle a Freestyle note (freestyle notes following each other
 *   on one side make one chain), with clap a Dodge note, with whistle and clap a Setpiece note.
 *   A hold is a Hold note; with whistle a Double note (hit at its height at the start, at the
 *   opposite height at the end), with clap a Spam note (mashed until the end). Finish hides the
 *   note before it arrives; a new combo spawns it at mid height.
 * - From a whistle command to the next command without whistle the minigame runs: objects on the
 *   note lanes there are not notes. The batting minigame pitches each circle among them as a ball,
 *   which scores into the song, so they count in the significant note count.
 * Objects at the same time are taken lane by lane, so a flip or a command applies to the notes at
 * its own time. Two notes at one time are twins. countdownEnd is the start of the first
 * uninherited timing point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhythm {
    public class BeatmapParserEngine {
        const int laneCount = 5;

        public void ReadBeatmap(string text, ref Beatmap beatmap) {
            beatmap.general = new GeneralInfo();
            beatmap.metadata = new MetadataInfo();
            beatmap.events = new List<EventInfo>();
            beatmap.timingPoints = new List<TimingPointInfo>();
            beatmap.hitObjects = new List<HitObjectInfo>();

            string section = "";
            foreach (string rawLine in text.Split('\n')) {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("//")) {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    section = line;
                    continue;
                }

                switch (section) {
                    case "[General]":
                        ReadGeneral(line, beatmap.general);
                        break;
                    case "[Metadata]":
                        ReadMetadata(line, beatmap.metadata);
                        break;
                    case "[Events]":
                        // Storyboard commands are indented under their sprite.
                        if (!rawLine.StartsWith(" ") && !rawLine.StartsWith("_")) {
                            beatmap.events.Add(ReadEvent(line));
                        }
                        break;
                    case "[TimingPoints]":
                        beatmap.timingPoints.Add(ReadTimingPoint(line));
                        break;
                    case "[HitObjects]":
                        beatmap.hitObjects.Add(ReadHitObject(line));
                        break;
                }
            }

            BuildPlay(beatmap);
        }

        static void BuildPlay(Beatmap beatmap) {
            beatmap.notes = new List<NoteInfo>();
            beatmap.flips = new List<FlipInfo>();
            beatmap.commands = new List<CommandInfo>();
            beatmap.minigameNoteCount = 0;

            Side side = Side.Right;
            bool minigame = false;
            foreach (HitObjectInfo hitObject in beatmap.hitObjects.OrderBy(h => h.time).ThenBy(h => h.laneNumber)) {
                bool whistle = (hitObject.hitSound & HitObjectInfo.HitSound.Whistle) != 0;
                bool clap = (hitObject.hitSound & HitObjectInfo.HitSound.Clap) != 0;
                switch (hitObject.laneNumber) {
                    case 0:
                        FlipInfo flip = new FlipInfo();
                        flip.time = hitObject.time;
                        flip.toggleCenter = whistle;
                        flip.swapMode = clap ? CameraSwapMode.ZoomOut : CameraSwapMode.None;
                        if (!flip.toggleCenter) {
                            side = side.GetOpposite();
                        }
                        beatmap.flips.Add(flip);
                        break;
                    case 1:
                        beatmap.commands.Add(new CommandInfo(hitObject, side));
                        minigame = whistle;
                        break;
                    default:
                        if (!minigame) {
                            beatmap.notes.Add(new NoteInfo(hitObject, side));
                        } else if (hitObject.IsNormalNote()) {
                            beatmap.minigameNoteCount++;
                        }
                        break;
                }
            }

            foreach (FlipInfo flip in beatmap.flips) {
                int next = beatmap.notes.FindIndex(n => n.time >= flip.time);
                if (next < 0) {
                    continue;
                }
                flip.nextNote = beatmap.notes[next];
                if (next + 1 < beatmap.notes.Count) {
                    NoteInfo twin = beatmap.notes[next + 1];
                    if (twin.time == flip.nextNote.time && twin.type != NoteType.Dodge && flip.nextNote.type != NoteType.Dodge) {
                        flip.twinNote = twin;
                    }
                }
            }

            TimingPointInfo first = beatmap.timingPoints.FirstOrDefault(tp => tp.uninherited);
            beatmap.countdownEnd = first != null ? first.time : 0f;
        }

        static void ReadGeneral(string line, GeneralInfo general) {
            string key, value;
            if (!SplitPair(line, out key, out value)) return;
            switch (key) {
                case "AudioFilename": general.audioFilename = value; break;
                case "AudioLeadIn": general.audioLeadIn = ParseInt(value); break;
                case "PreviewTime": general.previewTime = ParseInt(value); break;
                case "Countdown": general.countdown = ParseInt(value); break;
            }
        }

        static void ReadMetadata(string line, MetadataInfo metadata) {
            string key, value;
            if (!SplitPair(line, out key, out value)) return;
            switch (key) {
                case "Title": metadata.title = value; break;
                case "TitleUnicode": metadata.titleUnicode = value; break;
                case "Artist": metadata.artist = value; break;
                case "ArtistUnicode": metadata.artistUnicode = value; break;
                case "Creator": metadata.creator = value; break;
                case "Version": metadata.version = value; break;
                case "Source": metadata.source = value; break;
            }
        }

        // eventType,startTime,eventParams...
        static EventInfo ReadEvent(string line) {
            string[] fields = line.Split(',');
            EventInfo info = new EventInfo();
            info.eventType = fields[0].Trim();
            // A storyboard object has its layer here instead, and no start time.
            float startTime;
            if (fields.Length > 1 && float.TryParse(fields[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out startTime)) {
                info.startTime = (int)startTime;
            }
            info.eventParams = fields.Skip(2).Select(f => f.Trim()).ToArray();
            return info;
        }

        // time,beatLength,meter,sampleSet,sampleIndex,volume,uninherited,effects
        static TimingPointInfo ReadTimingPoint(string line) {
            string[] fields = line.Split(',');
            TimingPointInfo info = new TimingPointInfo();
            info.time = ParseInt(fields[0]);
            info.beatLength = ParseFloat(fields[1]);
            info.meter = fields.Length > 2 ? ParseInt(fields[2]) : 4;
            info.sampleSet = fields.Length > 3 ? ParseInt(fields[3]) : 0;
            info.sampleIndex = fields.Length > 4 ? ParseInt(fields[4]) : 0;
            info.volume = fields.Length > 5 ? ParseInt(fields[5]) : 100;
            info.uninherited = fields.Length > 6 ? ParseInt(fields[6]) != 0 : true;
            info.effects = fields.Length > 7 ? ParseInt(fields[7]) : 0;
            return info;
        }

        // x,y,time,type,hitSound,objectParams,hitSample; a mania hold writes endTime:hitSample.
        static HitObjectInfo ReadHitObject(string line) {
            string[] fields = line.Split(',');
            HitObjectInfo info = new HitObjectInfo();
            info.laneNumber = Math.Min(laneCount - 1, Math.Max(0, ParseInt(fields[0]) * laneCount / 512));
            info.time = ParseInt(fields[2]);
            info.type = ParseInt(fields[3]);
            info.hitSound = (HitObjectInfo.HitSound)ParseInt(fields[4]);
            if (info.IsHoldType()) {
                info.objectParams = fields[5].Split(':');
            } else {
                info.objectParams = fields.Skip(5).Take(Math.Max(0, fields.Length - 6)).ToArray();
            }
            return info;
        }

        static bool SplitPair(string line, out string key, out string value) {
            int colon = line.IndexOf(':');
            if (colon < 0) {
                key = value = null;
                return false;
            }
            key = line.Substring(0, colon).Trim();
            value = line.Substring(colon + 1).Trim();
            return true;
        }

        static int ParseInt(string text) {
            return (int)ParseFloat(text);
        }

        static float ParseFloat(string text) {
            return float.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
