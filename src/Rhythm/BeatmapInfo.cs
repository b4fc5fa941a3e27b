/*
 * Pairs a chart's text asset with its difficulty name; text reads the asset on every access, so
 * textAsset must be set.
 */
using System;
using UnityEngine;

namespace Rhythm {
    [Serializable]
    public class BeatmapInfo {
        public TextAsset textAsset;
        public string text {
            get {
                return textAsset.text;
            }
        }

        public string difficulty;
        public BeatmapInfo(TextAsset textAsset, string difficulty) {
            this.textAsset = textAsset;
            this.difficulty = difficulty;
        }
    }
}
