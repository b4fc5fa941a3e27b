/*
 * Turns a chart into a Beatmap instance. It finds the chart in the index by path and passes its
 * text to BeatmapParserEngine.ReadBeatmap. The component form also records the song name from the
 * path as audioKey. The static forms do the same for raw text or for any index and path.
 */
using UnityEngine;

namespace Rhythm {
    public class BeatmapParser : MonoBehaviour {
        [BeatmapPath]
        public string beatmapPath = "";

        /// <summary>
        /// When set, the path from the progression replaces beatmapPath, but only if that path is
        /// neither null nor empty.
        /// </summary>
        public bool loadFromQuaroRa;

        [HideInInspector]
        public BeatmapIndex beatmapIndex;
        [HideInInspector]
        public Beatmap beatmap;
        [HideInInspector]
        public string audioKey;

        void Start() {
            beatmapIndex = BeatmapIndex.defaultIndex;
        }

        public void ParseBeatmap()
        {
            if (loadFromQuaroRa)
            {
                string progressionBeatmapPath = QuaroRaController.rhythmProgression.GetBeatmapPath();

                if (progressionBeatmapPath != null && progressionBeatmapPath != "") {
                    beatmapPath = progressionBeatmapPath;
                }
            }
            // Loaded again here, so ParseBeatmap also works when called before Start has run.
            beatmapIndex = BeatmapIndex.defaultIndex;
            string songName;
            // beatmapPath must name a chart in the index; otherwise beatmapInfo is null and
            // reading its text on the parse line throws.
            BeatmapInfo beatmapInfo = beatmapIndex.FindByPath(beatmapPath, out songName);
            BeatmapParserEngine parser = new BeatmapParserEngine();
            beatmap = ScriptableObject.CreateInstance<Beatmap>();
            parser.ReadBeatmap(beatmapInfo.text, ref beatmap);
            audioKey = songName;
        }

        /// <summary>
        /// Parses raw chart text without the index, so there is no song name or audioKey.
        /// </summary>
        public static Beatmap ParseBeatmap(string contents) {
            BeatmapParserEngine parser = new BeatmapParserEngine();
            Beatmap outputBeatmap = ScriptableObject.CreateInstance<Beatmap>();
            parser.ReadBeatmap(contents, ref outputBeatmap);
            return outputBeatmap;
        }

        /// <summary>
        /// Same lookup as the instance method, with the same rule: the path must resolve, or
        /// beatmapInfo.text throws.
        /// </summary>
        public static void ParseBeatmap(
            BeatmapIndex beatmapIndex, string beatmapPath,
            out BeatmapInfo beatmapInfo, out Beatmap beatmap, out string songName
        ) {
            BeatmapParserEngine parser = new BeatmapParserEngine();
            beatmapInfo = beatmapIndex.FindByPath(beatmapPath, out songName);
            beatmap = ScriptableObject.CreateInstance<Beatmap>();
            parser.ReadBeatmap(beatmapInfo.text, ref beatmap);
        }
    }
}
