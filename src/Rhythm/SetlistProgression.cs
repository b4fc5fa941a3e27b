/*
 * Runs a setlist of songs described by metadata. It keeps a cursor index, one score per song, and
 * health, hype and audience points shared by the whole run. The constructor builds each beatmap
 * path as song name and difficulty joined by a slash. Finish with a score and health records the
 * result and loads the intermission scene until the last song, then the end score scene. Retry
 * resets all run state and reloads the venue; Back loads a fixed scene.
 */
namespace Rhythm
{
    public class SetlistProgression : IProgression
    {
        public SetlistSongMetadata[] songMetadatas;
        /// <summary>
        /// readonly fixes only the array references. Retry clears the scores in place rather than
        /// replacing the array.
        /// </summary>
        public readonly int[] scores;
        public readonly string[] beatmapPaths;

        public string venueSceneName;
        public string intermissionSceneName;
        public string endScoreSceneName;

        public int index;
        public int health;
        public float hype;
        public int audiencePoints;

        public SetlistProgression(SetlistSongMetadata[] BeatmapMetadatas, string VenueSceneName, string IntermissionSceneName, string EndScoreSceneName)
        {
            songMetadatas = BeatmapMetadatas;
            venueSceneName = VenueSceneName;
            intermissionSceneName = IntermissionSceneName;
            endScoreSceneName = EndScoreSceneName;

            index = 0;
            // A run starts at full health of 100, with no hype and no audience points.
            health = 100;
            hype = 0f;
            audiencePoints = 0;

            beatmapPaths = new string[songMetadatas.Length];
            for (int i = 0; i < songMetadatas.Length; i++)
            {
                // A song named Intro at difficulty Hard gives the path "Intro/Hard".
                beatmapPaths[i] = string.Format("{0}/{1}", songMetadatas[i].beatmapSongName, songMetadatas[i].beatmapDifficulty);
            }

            scores = new int[songMetadatas.Length];
        }

        public string GetBeatmapPath()
        {
            return beatmapPaths[index];
        }

        public string GetSongName()
        {
            return songMetadatas[index].beatmapSongName;
        }

        public string GetDifficulty()
        {
            return songMetadatas[index].beatmapDifficulty;
        }

        /// <summary>
        /// This string overload does nothing. Results are recorded through the overload that takes
        /// a score and health.
        /// </summary>
        public void Finish(string SceneName)
        {
        }

        /// <summary>
        /// index is not advanced here. With 3 songs, index 0 and 1 load the intermission scene, and
        /// index 2 loads the end score scene.
        /// </summary>
        public void Finish(int Score, int Health)
        {
            scores[index] = Score;
            health = Health;

            if (index < songMetadatas.Length - 1)
            {
                LevelManager.LoadLevel(intermissionSceneName);
            }
            else
            {
                LevelManager.LoadLevel(endScoreSceneName);
            }
        }

        /// <summary>
        /// Retry restores the same starting values as the constructor before reloading the venue.
        /// </summary>
        public void Retry()
        {
            index = 0;
            health = 100;
            hype = 0f;
            audiencePoints = 0;
            System.Array.Clear(scores, 0, scores.Length);
            LevelManager.LoadLevel(venueSceneName);
        }

        public void Back()
        {
            LevelManager.LoadLevel("DOTD_Shack");
        }
    }
}
