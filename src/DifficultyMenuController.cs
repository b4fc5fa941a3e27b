/*
 * Menu for picking a song's difficulty: once Rewired is ready and no level is preloading, vertical
 * input moves the selected row with a sound, and Interact stores a rhythm progression for the
 * chosen chart and loads the stage scene.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using Rewired;

public class DifficultyMenuController : UINavigator
{

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuSelectEvent;

    public string songName;
    public string[] difficulties;
    public string stageScene;
    public string finishScene;

    void Update()
    {
        if (!ReInput.isReady || LevelManager.GetPreloadingState() != LevelManager.LoadState.None) {
            return;
        }
        Selected();
        Player rewired = ReInput.players.GetPlayer(0);

        bool changedThisFrame = false;
        if (rewired.GetButtonDown("Vertical") || rewired.GetButtonDown("Interact Down")) {
            changedThisFrame = ChangeResultMethods.Changed(DecrRow());
        }
        else if (rewired.GetNegativeButtonDown("Vertical") || rewired.GetButtonDown("Interact Up")) {
            changedThisFrame = ChangeResultMethods.Changed(IncrRow());
        }

        if (changedThisFrame) {
            RuntimeManager.PlayOneShot(menuSelectEvent);
        }
        else if (rewired.GetButtonDown("Interact")) {
            // The chart path is songName, a slash and the selected row's entry in difficulties,
            // e.g. "X" and row 1 give "X/" + difficulties[1].
            QuaroRaController.rhythmProgression = new Rhythm.DefaultProgression(songName + "/" + difficulties[Row], stageScene, finishScene);
            LevelManager.LoadLevel(stageScene, 0, true, false);
            RuntimeManager.PlayOneShot(menuAcceptEvent);
        }
    }
}
