/*
 * Runs one arcade-mode song. The constructor splits the song name and difficulty out of the
 * beatmap path and looks up that beatmap's stage scene in the default index. Finish, Retry and
 * Back then each load a scene through LevelManager.
 */
namespace Rhythm
{
    public class ArcadeProgression : IProgression
    {
        private enum State
        {
            OpeningMemory,
            PlayingSong,
            ClosingMemory
        }

        private State state;

        public string beatmapPath;
        public string songName;
        public string difficulty;
        public string stageScene = "TrainStationRhythm";

        public ArcadeProgression(string beatmapPath)
        {
            state = State.OpeningMemory;
            this.beatmapPath = beatmapPath;
            Beatmap.TrySplitPath(beatmapPath, out songName, out difficulty);
            BeatmapIndex.defaultIndex.TryFindStageByPath(beatmapPath, out stageScene);
        }

        public string GetBeatmapPath()
        {
            return beatmapPath;
        }

        public string GetSongName()
        {
            return songName;
        }

        public string GetDifficulty()
        {
            return difficulty;
        }

        /// <summary>
        /// A non-empty sceneIndex replaces the default arcade score screen. An empty string loads
        /// ScoreScreenArcade.
        /// </summary>
        public void Finish(string sceneIndex)
        {
            if (sceneIndex != "")
            {
                LevelManager.LoadLevel(sceneIndex);
            }
            else
            {
                LevelManager.LoadLevel("ScoreScreenArcade");
            }
        }

        /// <summary>
        /// Retry reloads the stage scene that the constructor found for this beatmap, not the score
        /// screen.
        /// </summary>
        public void Retry()
        {
            LevelManager.LoadLevel(stageScene);
        }

        public void Back()
        {
            LevelManager.LoadLevel(QuaroRaController.mainMenuScene);
        }
    }
}
