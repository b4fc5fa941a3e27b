/*
 * Waits two seconds of scaled game time, then fades in the escape prompt and returns to the main
 * menu on any button press.
 */
using Rewired;
using TMPro;
using UnityEngine;

public class CloseGame : MonoBehaviour
{
    private Rewired.Player rewired;
    public TextMeshPro thankYouMessage;
    public TextMeshPro escapePrompt; 
    float alphaVelocity;

    // Start is called before the first frame update
    void Start()
    {
        rewired = ReInput.players.GetPlayer(0);
    }

    // Update is called once per frame
    void Update()
    {
        // MoveTowards stops exactly at 0, so the comparison below holds from then on and the
        // prompt keeps fading in.
        textRevealTimer = Mathf.MoveTowards(textRevealTimer, 0, Time.deltaTime);
        if (textRevealTimer == 0)
        {
            escapePrompt.alpha = Mathf.SmoothDamp(escapePrompt.alpha, 1, ref alphaVelocity, 0.25f);

            if (rewired.GetAnyButtonDown())
            {
                LevelManager.LoadLevel(QuaroRaController.mainMenuScene, 0, true, false);
            }
        }
    }

    float textRevealTimer = 2;
}
