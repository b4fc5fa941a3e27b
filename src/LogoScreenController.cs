/*
 * Loads the configured next scene in the background after a quarter-second delay and holds its
 * activation until the shared LogoScreen is done; any key press skips to the next logo or, on the
 * last one, marks the screen done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LogoScreenController : MonoBehaviour {
    public LogoScreen logoScreen;

    void Start() {
        StartCoroutine(LoadSceneUntilLogosAreDoneThenGoToNextScene());
    }

    void Update() {
        if (Input.anyKeyDown) {
            if (logoScreen.currentLogo < logoScreen.logos.Length - 1) {
                logoScreen.currentLogo++;
                logoScreen.timeOnCurrentLogo = 0;
            } else {
                logoScreen.isDone = true;
            }
        }
    }

    IEnumerator LoadSceneUntilLogosAreDoneThenGoToNextScene() {
        yield return new WaitForSeconds(0.25f);
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(logoScreen.goToScene);
        asyncLoad.allowSceneActivation = false;

        // Keeps looping until activation is allowed, because Unity stops load progress at 0.9
        // while activation is off.
        while (!asyncLoad.isDone || !asyncLoad.allowSceneActivation) {
            if (asyncLoad.progress >= 0.9f && logoScreen.isDone) {
                asyncLoad.allowSceneActivation = true;
            }

            yield return null;
        }
    }
}
