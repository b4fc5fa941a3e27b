/*
 * When the setlist enters StartingShow, builds metadata for each block's song from the current
 * song list and the default beatmap index. It asks LevelManager to load the venue scene, and if
 * that call returns true it stores a new SetlistProgression as the shared rhythmProgression.
 */
using UnityEngine;
using Rhythm;

public class SetlistShowStartController : MonoBehaviour
{
    //Setup
    public Setlist setlist;

    // Update is called once per frame
    void Update()
    {
        if (setlist.mode == SetlistMode.StartingShow)
        {
            SongDefinition[] definitions = setlist.currentSongList.definitions;

            // Metadata and song names have one entry per block, in block order; each block's
            // songIndex picks its song definition.
            SetlistSongMetadata[] meta = new SetlistSongMetadata[setlist.blocks.Count];
            string[] songs = new string[setlist.blocks.Count];

            // Every song in the show uses the one difficulty read from stored variables.
            string difficulty = FileStorage.variables.difficulty;

            for (int i = 0; i < songs.Length; i++)
            {
                SongDefinition def = definitions[setlist.blocks[i].songIndex];
                BeatmapIndex.Song song = BeatmapIndex.defaultIndex.GetSong(def.beatmapIndex);

                meta[i] = new SetlistSongMetadata()
                {
                    beatmapSongName = song.name,
                    beatmapDifficulty = difficulty,
                    displayName = def.title,
                    displayArtistName = def.description,
                };
                songs[i] = song.name;

                Debug.Log(songs[i]);
            }
            // Update repeats this every frame the mode stays StartingShow; the progression is
            // assigned only on a frame where the load call returns true.
            if(LevelManager.LoadLevel(setlist.venueSceneName, 0, true, false))
                QuaroRaController.rhythmProgression = new SetlistProgression(meta, setlist.venueSceneName, setlist.intermissionSceneName, setlist.endScoreSceneName);
        }
    }
}
