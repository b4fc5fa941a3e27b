/*
 * Serializable record of a chart's title, artist, creator, version and source text.
 */
using System;
using UnityEngine;

namespace Rhythm {
    [Serializable]
    public class MetadataInfo {
        public String title, titleUnicode, artist, artistUnicode, creator, version, source;
    }
}
