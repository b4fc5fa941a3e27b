/*
 * Loads the main menu scene at once or after a delay; WaitForSeconds counts the delay in scaled
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoToMainMenu : MonoBehaviour
{
    public void GoBaby()
    {
        LevelManager.LoadLevel(QuaroRaController.mainMenuScene, 0, true, false);
    }

    public void GoBabyDelayed(float delay)
    {
        StartCoroutine(GoBabyDelayedCo(delay));
    }

    private IEnumerator GoBabyDelayedCo(float delay)
    {
        yield return new WaitForSeconds(delay);
        LevelManager.LoadLevel(QuaroRaController.mainMenuScene, 0, true, false);
    }
}
