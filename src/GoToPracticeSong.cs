using System.Collections.Generic;
using UnityEngine;

public class GoToPracticeSong : MonoBehaviour
{
    private readonly Dictionary<int, string> difficulties = new Dictionary<int, string>
    {
        { 0, "Familiar/Tutorial" },
        { 1, "Familiar/Beginner" },
        { 2, "Familiar/Easy" },
        { 3, "Familiar/Normal" },
        { 4, "Familiar/Hard" },
        { 5, "Familiar/UNBEATABLE" }
    };

    public DialogueVariableStorageController storage;

    private void Update()
    {
        QuaroRaController.canPause = false;
    }

    public void GoBaby()
    {
        // use dictionary instead as weird cases mean the difficulty index doesn't always change linearly
        if (difficulties.TryGetValue(storage.introDifficulty, out var path))
        {
            QuaroRaController.mainDialogueView = null;
            QuaroRaController.playerCanMove = true;
            LevelManager.LoadBeatmap("PracticeRoomRhythm", path, 0, true);
        }
        else
        {
            // no valid player progress, make fallback go to tutorial
            LevelManager.LoadBeatmap("PracticeRoomRhythm", "Familiar/Tutorial", "ScoreScreenArcade", 0, 0, true);
        }
    }
}
