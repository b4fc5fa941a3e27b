/*
 * Shows the last score and lets the player submit it with an email or skip, reading Unity's legacy
 * Input rather than Rewired. Submitting appends a line to highscores.txt in the persistent data
 * folder. Both choices go to DEMO_LevelSelect, and 30 idle seconds return to DEMO_MainMenu. While
 * the email field has focus, the choice buttons ignore input.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using System.IO;

public class RecordHighScore : MonoBehaviour
{
    public TMP_InputField emailTextInput;
    public TextMeshProUGUI score;
    public TextMeshProUGUI statistics;
    public TextMeshProUGUI submitButton;
    public TextMeshProUGUI nothanksButton;
    private enum Choice {
        Submit,
        NoThanks
    }
    /// <summary>
    /// Starts on NoThanks, so pressing Interact without moving skips submission.
    /// </summary>
    private Choice highlighted = Choice.NoThanks;

    float scoreDisplay;
    float _scoreVelocity;
    /// <summary>
    /// Set by the first RecordScore so a second press cannot write the score twice.
    /// </summary>
    bool sent;

    float backTimer = 30;
    /// <summary>
    /// Set after a choice switch and cleared when neither axis is at full deflection, so one held
    /// push switches only once and keeps the idle timer full.
    /// </summary>
    bool reset;


    void Update()
    {
        // Typing in the field also keeps the idle timer from running.
        if(reset || emailTextInput.isFocused)
            backTimer = 30f;

        if(Mathf.Abs(Input.GetAxisRaw("Horizontal")) != 1 && Mathf.Abs(Input.GetAxisRaw("Vertical")) != 1)
            reset = false;

        scoreDisplay = Mathf.SmoothDamp(scoreDisplay, QuaroRaController.prevScore, ref _scoreVelocity, .25f);

        // Eight digits here, e.g. 4321 shows as 00004321.
        score.text = ((int)scoreDisplay).ToString().PadLeft(8, '0');
        statistics.text = "ACCURACY: " + string.Format("{0:0.00}", QuaroRaController.prevAccuracy * 100) + "%" +
                                        "\nmax Combo: " + QuaroRaController.prevMaxCombo.ToString() + "<size=80%>x<size=100%>" +
                                    "\n<size=75%>PERFECT: " + QuaroRaController.prevPerfect.ToString() +
                                    "\nGOOD: " + QuaroRaController.prevGood.ToString() +
                                    "\nOK: " + QuaroRaController.prevOk.ToString() +
                                    "\nMISS: " + QuaroRaController.prevMiss.ToString();

        if(!emailTextInput.isFocused) {
            
            if(!reset)
                backTimer -= Time.deltaTime;

            if(backTimer < 0) {
                LevelManager.LoadLevel("DEMO_MainMenu");
            }

            if(highlighted == Choice.Submit) {
                if(Input.GetButtonDown("Interact")) {
                    RecordScore(QuaroRaController.prevScore, emailTextInput.text);
                } else if(Input.GetAxisRaw("Horizontal") == 1 && !reset) {
                    SetSelectedChoice(Choice.NoThanks);
                    reset = true;
                }
            } else if(highlighted == Choice.NoThanks) {
                if(Input.GetButtonDown("Interact")) {
                    LevelManager.LoadLevel("DEMO_LevelSelect");                        
                } else if(Input.GetAxisRaw("Horizontal") == -1 && !reset) {
                    SetSelectedChoice(Choice.Submit);
                    reset = true;
                }
            }
        }

        // Interact while typing drops focus from the field; the choice block above was skipped
        // this frame, so the same press does not also submit or skip.
        if(emailTextInput.isFocused) {
            if(Input.GetButtonDown("Interact")) {
                EventSystem ev = EventSystem.current;
                // alreadySelecting guards against changing the selection while the EventSystem is
                // in the middle of a selection change, which it does not allow.
                if(!ev.alreadySelecting)
                    ev.SetSelectedGameObject(null);
            }
        } else {
            // Pushing up moves focus into the email field.
            if(Input.GetAxisRaw("Vertical") == 1 && !reset) {
                emailTextInput.Select();
            }
        }
    }

    /// <summary>
    /// Enlarges the chosen button to 1.3x and returns the other to normal size.
    /// </summary>
    void SetSelectedChoice(Choice choice) {
        highlighted = choice;

        switch (choice) {
            case Choice.Submit:
                submitButton.rectTransform.localScale = new Vector3(1.3f,1.3f,1.3f);
                nothanksButton.rectTransform.localScale = Vector3.one;
            break;

            case Choice.NoThanks:
                nothanksButton.rectTransform.localScale = new Vector3(1.3f,1.3f,1.3f);
                submitButton.rectTransform.localScale = Vector3.one;
            break;
        }
    }

    /// <summary>
    /// Returns false without writing if a score was already recorded.
    /// </summary>
    bool RecordScore(int score, string email) {
        if(sent)
            return false;

        sent = true;
        

        // The true argument opens the file for appending, so earlier entries are kept; each line
        // is the score, then "email:" and the typed text.
        using (StreamWriter outputFile = new StreamWriter(Path.Combine(Application.persistentDataPath, "highscores.txt"), true))
        {
            outputFile.WriteLine(string.Format("{0} email: {1}", score, email));
        }

        LevelManager.LoadLevel("DEMO_LevelSelect");

        return true;
    }
}
