/*
 * Serializable record of a chart's general settings: audio file name, lead-in, preview time and
 * countdown.
 */
using System;
using UnityEngine;

namespace Rhythm {
    [Serializable]
    public class GeneralInfo {
        public string audioFilename;
        public int audioLeadIn;
        public int previewTime;
        public int countdown;
    }
}
