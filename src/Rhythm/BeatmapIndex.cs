/*
 * Keeps the catalogue of songs, each with one chart per difficulty and a stage scene, plus a
 * master list that ranks difficulty names. Unity stores only the plain lists. After loading, the
 * lists are rebuilt into dictionaries keyed by song name and, for each song, by difficulty. Before
 * saving, the dictionary contents are copied back into the lists. The index's rebuild sorts each
 * song's Difficulties, so it relies on every Song having run its own OnAfterDeserialize first.
 * Lookups split a "song/difficulty" path with Beatmap.TrySplitPath and then look up the song, then
 * the difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rhythm {
    public class BeatmapIndex : ScriptableObject, ISerializationCallbackReceiver {
        /// <summary>
        /// Calls Resources.Load on every access instead of caching the result, so callers that read
        /// it often repeat the load.
        /// </summary>
        public static BeatmapIndex defaultIndex {
            get {
                return Resources.Load<BeatmapIndex>("BeatmapIndex");
            }
        }

        [SerializeField] List<Song> songs = new List<Song>();
        /// <summary>
        /// The master order used to sort every song's difficulties, and the only list
        /// DifficultyIsSelectable checks.
        /// </summary>
        [SerializeField] List<string> difficulties = new List<string>();

        /// <summary>
        /// Unity stores only the beatmaps list; the dictionary and difficulty list are rebuilt from
        /// it after loading and are null on a Song built by the constructor until then.
        /// </summary>
        [Serializable] public class Song : ISerializationCallbackReceiver {
            [SerializeField] public string name = "";
            [SerializeField] public string stageScene = "";
            [SerializeField] List<BeatmapInfo> beatmaps = new List<BeatmapInfo>();

            [NonSerialized] Dictionary<string, BeatmapInfo> _beatmaps;
            [NonSerialized] List<string> _difficulties;

            public Dictionary<string, BeatmapInfo> Beatmaps { get { return _beatmaps; } }
            public List<string> Difficulties { get { return _difficulties; } }

            public Song(string name) {
                this.name = name;
            }

            public void OnAfterDeserialize() {
                _beatmaps = new Dictionary<string, BeatmapInfo>();
                _difficulties = new List<string>();
                foreach (var beatmapInfo in beatmaps) {
                    // With duplicate difficulties, the later entry wins in the dictionary but the
                    // name is listed twice: two "Hard" entries give one dictionary value and
                    // ["Hard", "Hard"].
                    _beatmaps[beatmapInfo.difficulty] = beatmapInfo;
                    _difficulties.Add(beatmapInfo.difficulty);
                }
            }

            /// <summary>
            /// Writes back only dictionary values, so duplicate difficulties collapse to one entry
            /// when saved.
            /// </summary>
            public void OnBeforeSerialize() {
                if (_beatmaps == null) return;   // a new song, not yet built from its list
                beatmaps.Clear();
                foreach (var pair in _beatmaps) {
                    beatmaps.Add(pair.Value);
                }
            }
        }

        [NonSerialized] Dictionary<string, Song> _songs;
        [NonSerialized] List<string> _songNames;

        /// <summary>
        /// Returns a new array each call, so callers cannot change the index's list through it.
        /// </summary>
        public string[] SongNames { get { return _songNames.ToArray(); } }

        [NonSerialized] HashSet<string> _difficulties;

        public string[] Difficulties { get { return difficulties.ToArray(); } }

        public void OnAfterDeserialize() {
            _songs = new Dictionary<string, Song>();
            _songNames = new List<string>();
            _difficulties = new HashSet<string>();

            // Maps each master difficulty name to its position; if a name repeats, its last index
            // is kept.
            var diffOrder = new Dictionary<string, int>();
            for (int i = 0; i < difficulties.Count; i++) {
                diffOrder[difficulties[i]] = i;
            }

            foreach (var song in songs) {
                // Dictionary.Add throws on a duplicate song name, which stops the rebuild at that
                // song.
                _songs.Add(song.name, song);
                _songNames.Add(song.name);
                // Known difficulties follow master order and come before unknown ones; unknown
                // ones compare equal. For example, master ["Easy", "Hard"] sorts ["X", "Hard",
                // "Easy"] to ["Easy", "Hard", "X"]. List.Sort is unstable, so unknown names may
                // change places with each other.
                song.Difficulties.Sort((lhs, rhs) => {
                    int lhsIndex;
                    int rhsIndex;
                    if (diffOrder.TryGetValue(lhs, out lhsIndex)) {
                        if (diffOrder.TryGetValue(rhs, out rhsIndex)) {
                            return lhsIndex.CompareTo(rhsIndex);
                        } else {
                            return -1;
                        }
                    } else {
                        if (diffOrder.TryGetValue(rhs, out rhsIndex)) {
                            return 1;
                        } else {
                            return 0;
                        }
                    }
                });
            }

            foreach (var diff in difficulties) {
                _difficulties.Add(diff);
            }
        }

        public void OnBeforeSerialize() {
            if (_songs == null) return;   // a new index, not yet built from its lists
            songs.Clear();
            foreach (var pair in _songs) {
                songs.Add(pair.Value);
            }
        }

        /// <summary>
        /// Returns null if the path does not split, the song is absent, or the song lacks that
        /// difficulty. songName keeps what TrySplitPath wrote even when a later lookup fails.
        /// </summary>
        public BeatmapInfo FindByPath(string path, out string songName) {
            string diff;
            Song song;
            BeatmapInfo beatmapInfo;
            if (Beatmap.TrySplitPath(path, out songName, out diff) &&
                _songs.TryGetValue(songName, out song) &&
                song.Beatmaps.TryGetValue(diff, out beatmapInfo)) {
                return beatmapInfo;
            }
            return null;
        }

        public BeatmapInfo FindByPath(string path) {
            string songName;
            string diff;
            Song song;
            BeatmapInfo beatmapInfo;
            if (Beatmap.TrySplitPath(path, out songName, out diff) &&
                _songs.TryGetValue(songName, out song) &&
                song.Beatmaps.TryGetValue(diff, out beatmapInfo)) {
                return beatmapInfo;
            }
            return null;
        }

        /// <summary>
        /// Succeeds once the song exists; the difficulty half of the path is split but never
        /// checked.
        /// </summary>
        public bool TryFindStageByPath(string path, out string stageScene) {
            string songName;
            string diff;
            Song song;
            if (Beatmap.TrySplitPath(path, out songName, out diff) &&
                _songs.TryGetValue(songName, out song)) {
                stageScene = song.stageScene;
                return true;
            }
            stageScene = "";
            return false;
        }

        /// <summary>
        /// Builds the "song/difficulty" path that TrySplitPath takes apart and discards the song
        /// name it returns.
        /// </summary>
        public BeatmapInfo Find(string songName, string difficulty) {
            string itsBestLeftUntouched;
            return FindByPath(songName + "/" + difficulty, out itsBestLeftUntouched);
        }

        public bool Exists(string songName, string difficulty) {
            return Find(songName, difficulty) != null;
        }
        /// <summary>
        /// An unknown song gets a lone "Easy", whether or not "Easy" is in the master list.
        /// </summary>
        public string[] DifficultiesBySong(string songName) {
            Song song;
            if(_songs.TryGetValue(songName, out song)) {
                return song.Difficulties.ToArray();
            }
            return new string[] { "Easy" };
        }

        /// <summary>
        /// Checks only the master list, not whether any given song has a chart for this difficulty.
        /// </summary>
        public bool DifficultyIsSelectable(string difficulty) {
            return _difficulties.Contains(difficulty);
        }

        /// <summary>
        /// Indexes the serialized list, not the dictionary; an index out of range throws.
        /// </summary>
        public Song GetSong(int Index)
        {
            return songs[Index];
        }

    }
}
