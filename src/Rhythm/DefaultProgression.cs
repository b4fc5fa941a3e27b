/*
 * Plays a single beatmap in a given stage scene and can then move to a chosen finish scene at a
 * chosen spawn index. The three constructors each set more of the fields; a field a constructor
 * does not set stays null or 0. Finish prefers finishScene, falls back to the caller's scene, and
 * loads nothing when the caller's scene is an empty string.
 */
namespace Rhythm
{
    public class DefaultProgression : IProgression
    {
        public string beatmapPath;
        public string stageScene;
        public string finishScene;
        /// <summary>
        /// Passed to LevelManager.LoadLevel in both Finish branches. It is 0 unless the
        /// four-argument constructor is used.
        /// </summary>
        public int finishSpawn;
        public string songName;
        public string difficulty;

        public DefaultProgression(string beatmapPath, string stageScene)
        {
            this.beatmapPath = beatmapPath;
            this.stageScene = stageScene;
            Beatmap.TrySplitPath(beatmapPath, out songName, out difficulty);
        }

        public DefaultProgression(string beatmapPath, string stageScene, string finishScene)
        {
            this.beatmapPath = beatmapPath;
            this.stageScene = stageScene;
            this.finishScene = finishScene;
            Beatmap.TrySplitPath(beatmapPath, out songName, out difficulty);
        }

        public DefaultProgression(string beatmapPath, string stageScene, string finishScene, int finishSpawn)
        {
            this.beatmapPath = beatmapPath;
            this.stageScene = stageScene;
            this.finishScene = finishScene;
            this.finishSpawn = finishSpawn;
            Beatmap.TrySplitPath(beatmapPath, out songName, out difficulty);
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

        public void Finish(string sceneIndex)
        {
            // finishScene is null when either of the first two constructors was used, so this test
            // falls through to the caller's scene.
            if (finishScene != null && finishScene != "")
            {
                LevelManager.LoadLevel(finishScene, finishSpawn);
            }
            else if (sceneIndex != "")
            {
                LevelManager.LoadLevel(sceneIndex, finishSpawn);
            }
        }

        /// <summary>
        /// Retry reloads only the stage scene. The beatmap path and song labels are unchanged.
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
