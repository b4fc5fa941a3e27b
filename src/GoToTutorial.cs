/*
 * Blocks pausing every frame and, on GoBaby, clears the dialogue view, frees player movement and
 * loads the beach level.
 */
using UnityEngine;

public class GoToTutorial : MonoBehaviour
{
    public DialogueVariableStorageController storage;

    void Update()
    {
        QuaroRaController.canPause = false;
    }

    public void GoBaby()
    {
        QuaroRaController.mainDialogueView = null;
        QuaroRaController.playerCanMove = true;
        LevelManager.LoadLevel("DOTD_Beach", 0, true, false);
    }
}
