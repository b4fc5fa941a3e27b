/*
 * Draws the current logo from the shared LogoScreen, moves to the next one once its display time
 * passes, and fades each logo in and out. It changes the same currentLogo, timeOnCurrentLogo and
 * isDone fields as the key handler, and its later execution order lets it draw a key skip in the
 * same frame.
 */
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(1)] // Runs after scripts with the default execution order
public class LogoScreenUIController : MonoBehaviour {
    public Image image;

    public LogoScreen logoScreen;

    void Start() {
        image.sprite = logoScreen.logos[logoScreen.currentLogo].sprite;
    }

    void Update() {
        // Calculate if we need to move to the next logo
        logoScreen.timeOnCurrentLogo += Time.deltaTime;
        if (logoScreen.timeOnCurrentLogo >= logoScreen.logos[logoScreen.currentLogo].displayTime) {
            if (logoScreen.currentLogo < logoScreen.logos.Length - 1) {
                logoScreen.currentLogo++;
                logoScreen.timeOnCurrentLogo = 0;
            } else {
                logoScreen.isDone = true;
            }
        }

        // Calculate logo size
        Vector2 size = logoScreen.logos[logoScreen.currentLogo].sprite.rect.size;

        // Both caps keep the aspect ratio: a 3840x1080 sprite with a 1920 width cap becomes
        // 1920x540.
        if (size.x > logoScreen.maximumLogoWidth) {
            size = size * logoScreen.maximumLogoWidth / size.x;
        }

        if (size.y > logoScreen.maximumLogoHeight) {
            size = size * logoScreen.maximumLogoHeight / size.y;
        }

        if (Screen.height < logoScreen.minimumReferenceHeight) {
            float scale = Screen.height / logoScreen.minimumReferenceHeight;
            size = size * scale;
        }

        // Calculate logo transparency:
        float t = Mathf.Min(1f,
                            logoScreen.timeOnCurrentLogo / 
                            logoScreen.logos[logoScreen.currentLogo].displayTime);

        // The sine of PI times t fades from 0 up to 255 at mid-display and back to 0; for example,
        // t=0.5 gives 255.
        byte alpha = (byte) Mathf.Floor(Mathf.Sin(Mathf.PI * t) * 255.0f);

        // Assigns Variables:
        image.rectTransform.sizeDelta = size;
        image.sprite = logoScreen.logos[logoScreen.currentLogo].sprite;
        image.color = new Color32(255, 255, 255, (byte) (logoScreen.isDone ? 0 : alpha));
    }
}
