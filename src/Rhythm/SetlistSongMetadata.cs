/*
 * Pairs the song name and difficulty that identify a beatmap with a separate display name and
 * display artist name.
 */
using UnityEngine;

namespace Rhythm
{
    public struct SetlistSongMetadata
    {
        public string beatmapSongName;
        public string beatmapDifficulty;
        
        public string displayName;
        public string displayArtistName;
    }
}
