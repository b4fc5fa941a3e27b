/*
 * Runs a fixed sequence of beatmaps, each paired by position with a stage scene, using a cursor
 * index and one score slot per beatmap. After each song, Finish stores the controller's last score
 * and loads the intermission scene, or the given scene if there is none. GotoNextStage then moves
 * the cursor, refreshes the song name and difficulty, and loads the next stage, or the finish
 * scene once past the last one. Retry sends play back to the first stage.
 */
using UnityEngine;

namespace Rhythm
{
    public class CircuitProgression : IProgression
    {
        /// <summary>
        /// beatmapPaths and stageScenes are parallel arrays read at the same index, so stageScenes
        /// needs at least as many entries as beatmapPaths.
        /// </summary>
        public string[] beatmapPaths;
        public string[] stageScenes;
        public string interScene;
        public string finishScene;
        /// <summary>
        /// Holds one slot per beatmap, filled by Finish. Slots for stages not yet played stay 0.
        /// </summary>
        public int[] scores;

        public string songName;
        public string difficulty;

        private int index = 0;

        public CircuitProgression(string[] beatmapPaths, string[] stageScenes, string interScene, string finishScene)
        {
            this.beatmapPaths = beatmapPaths;
            this.stageScenes = stageScenes;
            this.interScene = interScene;
            this.finishScene = finishScene;

            scores = new int[beatmapPaths.Length];

            // The constructor reads index 0, so beatmapPaths must contain at least one entry.
            Beatmap.TrySplitPath(beatmapPaths[0], out songName, out difficulty);
            index = 0;
        }

        public string GetBeatmapPath()
        {
            return beatmapPaths[index];
        }

        public string GetNextBeatmapPath()
        {
            // The result is clamped to the last entry. With 3 paths and index 2, Min(3, 2) is 2,
            // so on the final stage the next path is the current one.
            int nextIndex = Mathf.Min(index + 1, beatmapPaths.Length - 1);
            return beatmapPaths[nextIndex];
        }

        public string GetStageScene()
        {
            return stageScenes[index];
        }

        public string GetSongName()
        {
            return songName;
        }

        public string GetDifficulty()
        {
            return difficulty;
        }

        public int GetScore()
        {
            return scores[index];
        }

        /// <summary>
        /// Adds every slot, so stages not yet played add 0 to the sum.
        /// </summary>
        public int GetScoreSum()
        {
            int sum = 0;
            foreach (var score in scores)
            {
                sum += score;
            }
            return sum;
        }

        public int GetIndex()
        {
            return index;
        }

        public void Finish(string sceneIndex)
        {
            // The score comes from QuaroRaController.prevScore, so that value must be set before
            // Finish is called.
            scores[index] = QuaroRaController.prevScore;

            // A configured intermission scene takes precedence over the scene passed in. If both
            // are empty or null, no scene loads.
            if (interScene != "" && interScene != null)
            {
                LevelManager.LoadLevel(interScene);
            }
            else if (sceneIndex != "" && sceneIndex != null)
            {
                LevelManager.LoadLevel(sceneIndex);
            }
        }

        public void GotoNextStage()
        {
            index++;
            // index equals Length only after the last stage. In that case the finish scene loads
            // if one is set, and index stays at Length.
            if (index == beatmapPaths.Length)
            {
                if (finishScene != "" && finishScene != null)
                {
                    LevelManager.LoadLevel(finishScene);
                }
            }
            else
            {
                Beatmap.TrySplitPath(beatmapPaths[index], out songName, out difficulty);
                LevelManager.LoadLevel(stageScenes[index]);
            }
        }

        /// <summary>
        /// Retry resets only the cursor and the song labels, then loads the first stage scene.
        /// </summary>
        public void Retry()
        {
            index = 0;
            Beatmap.TrySplitPath(beatmapPaths[index], out songName, out difficulty);
            LevelManager.LoadLevel(stageScenes[index]);
        }

        public void Back()
        {
            LevelManager.LoadLevel(QuaroRaController.mainMenuScene);
        }
    }
}
