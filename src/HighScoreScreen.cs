/*
 * Shows the result of the last rhythm song from QuaroRaController's prev* statics and records it
 * in the local high score file. Start looks up the text children by name, merges the result into
 * the list loaded from wl-highscores.json and writes the list back. Update counts the score up,
 * then fills in the combo banner and letter grade, and handles retry, back and a 30 second idle
 * return. GetLetterGrade, GetModifierMask and the load and save helpers are static and use no
 * instance state.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using Rewired;
using FMODUnity;

public class HighScoreScreen : MonoBehaviour
{
    TextMeshProUGUI score;
    TextMeshProUGUI no;
    TextMeshProUGUI info;
    TextMeshProUGUI grade;
    TextMeshProUGUI avgDelay;
    TextMeshProUGUI songTitle;
    TextMeshProUGUI difficulty;
    TextMeshProUGUI modifiers;
    TextMeshProUGUI FC;

    float scoreDisplay;
    float scoreVel;

    /// <summary>
    /// Seconds left before the screen leaves on its own; held at 30 while reset is true.
    /// </summary>
    float backTimer = 30;
    /// <summary>
    /// Set when a horizontal input is at full deflection and cleared once neither axis is, so
    /// holding the stick keeps the idle timer full.
    /// </summary>
    bool reset;
    public EventReference thumpEvent;

    public string loadLevel;

    bool sent;

    /// <summary>
    /// Whether ReplaceHighScore stored this run; it adds the NEW HIGH SCORE line.
    /// </summary>
    bool replacedHighScore;

    /// <summary>
    /// True when there was no Miss and no Barely hit, which also holds for a run with zero notes.
    /// </summary>
    public bool fullCombo {
        get {
            return QuaroRaController.prevMiss == 0 && QuaroRaController.prevBarely == 0;
        }
    }

    public bool noMiss {
        get {
            return QuaroRaController.prevMiss == 0;
        }
    }
    
    private Player rewired; //rewired player object
    Dictionary<string, int> notes;
    
    // Start is called before the first frame update
    void Start()
    {
        QuaroRaController.returnFromArcade = true;

        // Children are found by exact name; a missing one makes GetComponent throw and the rest of
        // Start is skipped.
        score = transform.Find("Score").GetComponent<TextMeshProUGUI>();
        no = transform.Find("No").GetComponent<TextMeshProUGUI>();
        info = transform.Find("Info").GetComponent<TextMeshProUGUI>();
        grade = transform.Find("Grade").GetComponent<TextMeshProUGUI>();
        avgDelay = transform.Find("AvgDelay").GetComponent<TextMeshProUGUI>();
        songTitle = transform.Find("SongTitle").GetComponent<TextMeshProUGUI>();
        difficulty = transform.Find("Difficulty").GetComponent<TextMeshProUGUI>();
        modifiers = transform.Find("Modifiers").GetComponent<TextMeshProUGUI>();
        FC = transform.Find("FullCombo").GetComponent<TextMeshProUGUI>();

        rewired = ReInput.players.GetPlayer(0);

        HighScoreList highScores = LoadHighScores("wl-highscores");
        // These keys become the timing names saved with the score through NoteCount.
        notes = new Dictionary<string, int>();
        notes.Add("Perfect", QuaroRaController.prevPerfect);
        notes.Add("Great", QuaroRaController.prevGreat);
        notes.Add("Good", QuaroRaController.prevGood);
        notes.Add("Ok", QuaroRaController.prevOk);
        notes.Add("Barely", QuaroRaController.prevBarely);
        notes.Add("Miss", QuaroRaController.prevMiss);
        // The beatmap path is the key, so each beatmap keeps one entry; runs with modifiers other
        // than none or double time leave the stored list unchanged.
        replacedHighScore = highScores.ReplaceHighScore(QuaroRaController.rhythmProgression.GetBeatmapPath(), QuaroRaController.prevScore, QuaroRaController.prevAccuracy, QuaroRaController.prevMaxCombo, notes, GetModifierMask());
        SaveHighScores("wl-highscores", highScores);
        PlayerPrefs.Save();
    }

    // Update is called once per frame
    void Update()
    {
        if(reset)
            backTimer = 30f;
        else
            backTimer -= Time.deltaTime;
        
        // The axes are compared with exactly 1, so a partial tilt counts as released.
        if(Mathf.Abs(rewired.GetAxisRaw("Horizontal")) != 1 && Mathf.Abs(rewired.GetAxisRaw("Vertical")) != 1)
            reset = false;

        // Checked before this frame's SmoothDamp, so it uses last frame's value; within 3 points
        // the display snaps to the exact score, which SmoothDamp only approaches.
        if(scoreDisplay >= (QuaroRaController.prevScore - 3)) {
            scoreDisplay = QuaroRaController.prevScore;
        }

        // The banner and grade appear once the counter is within 500 points of the final score;
        // for 100000 that is from 99500 on.
        if(scoreDisplay >= (QuaroRaController.prevScore - 500)) {
            // True only when no note was judged anything but Barely and the average delay lies
            // strictly between -70 and 70 ms.
            bool onlyBarelyHits = 
            QuaroRaController.prevPerfect == 0 && 
            QuaroRaController.prevGreat == 0 &&
            QuaroRaController.prevGood == 0 &&
            QuaroRaController.prevOk == 0 &&
            QuaroRaController.prevMiss == 0 &&
            QuaroRaController.prevAvgLatency > -70 &&
            QuaroRaController.prevAvgLatency < 70;

            // A full combo has no Barely hits, so it is tested first and never shows the
            // onlyBarelyHits text.
            if(fullCombo) {
                FC.text = "FULL COMBO!";
            } else if(onlyBarelyHits) {
                FC.text = "<size=80%>YOUR FINGERS HAVE ASCENDED\nBEYOND MORTAL COMPREHENSION.";
            }else if(noMiss) {
                FC.text = "NO MISSES!";
            }else{
                FC.text = "";
            } 

            // FC.text is reassigned above every frame, so this line is added only once despite
            // running each frame.
            if(replacedHighScore) {
                if(FC.text == "")
                    FC.text += "NEW HIGH SCORE!";
                else
                    FC.text += "\nNEW HIGH SCORE!";
            }

            // The grade starts empty, so the thump plays and the grade is set on the first
            // qualifying frame only.
            if(grade.text == "") {
                RuntimeManager.PlayOneShot(thumpEvent, Vector3.zero);
                grade.text = GetLetterGrade(QuaroRaController.prevAccuracy, noMiss);
            }
        }

        songTitle.text = QuaroRaController.prevSongName;
        difficulty.text = QuaroRaController.prevSongDiff;

        avgDelay.text = "AVG. DELAY: " + string.Format("{0:0.00}", QuaroRaController.prevAvgLatency) + " MS";
        // The speed labels match only exactly 1.5 and 0.75, while GetModifierMask uses >= and <=.
        modifiers.text = "MODIFERS USED:<size=60%>" + (FileStorage.beatmapOptions.useAssistMode ? " |ASSIST MODE|" : "") +
                                                     (FileStorage.beatmapOptions.noFail ? " |NO FAIL|" : "") +
                                                    (FileStorage.beatmapOptions.songSpeed == 1.5f ? " |DOUBLE TIME|" : 
                                                        (FileStorage.beatmapOptions.songSpeed == .75f ? " |HALF TIME|" : ""));

        scoreDisplay = Mathf.SmoothDamp(scoreDisplay, QuaroRaController.prevScore, ref scoreVel, .25f);
        // Pads to seven digits, e.g. 4321 shows as 0004321.
        score.text = ((int)scoreDisplay).ToString().PadLeft(7, '0');

        info.text = "ACCURACY: " + string.Format("{0:0.00}", QuaroRaController.prevAccuracy * 100) + "%" +
                    "\nmax Combo: " + QuaroRaController.prevMaxCombo.ToString() + "<size=80%>x<size=100%>" +
                    "\n<size=75%>PERFECT: " + QuaroRaController.prevPerfect.ToString() +
                    "\nGREAT: " + QuaroRaController.prevGreat.ToString() +
                    "\nGOOD: " + QuaroRaController.prevGood.ToString() +
                    "\nOKAY: " + QuaroRaController.prevOk.ToString() +
                    "\nBARELY: " + QuaroRaController.prevBarely.ToString() +
                    "\nMISS: " + QuaroRaController.prevMiss.ToString();

        // Jump takes priority over Interact and the idle timeout in the same frame.
        if (rewired.GetButtonDown("Jump")) {
            QuaroRaController.rhythmProgression.Retry();
        } else if (rewired.GetButtonDown("Interact") || backTimer < 0) {
            // An empty loadLevel hands control back to the progression's Back.
            if(loadLevel != "") {
                LevelManager.LoadLevel(loadLevel);
            } else {
                QuaroRaController.rhythmProgression.Back();
            }
        }

        if(rewired.GetAxisRaw("Horizontal") == 1 && !reset) {
            reset = true;
        }

        if(rewired.GetAxisRaw("Horizontal") == -1 && !reset) {
            reset = true;
        }
    }

    /// <summary>
    /// Maps accuracy (1 is 100%) to a grade, with a lower bar at each tier when there were no
    /// misses. For example, 0.86 gives A with no misses, being above 0.84, but B with one miss,
    /// being only above 0.79. A failed run returns FAIL before accuracy is looked at.
    /// </summary>
    public static string GetLetterGrade(float accuracy, bool noMiss) {
        if(QuaroRaController.prevFail) {
            return "<size=40%>FAIL";
        }

        if(accuracy > 1) {
            return "C++\n<size=10%>CODE WIZARD";
        } else if(accuracy == 1) {
            return "<size=60%>S++";
        } else if(accuracy > .99f && noMiss) {
            return "<size=80%>S+";
        }else if(accuracy > .99f || ((accuracy > .94f && noMiss))) {
            return "S";
        } else if(accuracy > .89f || ((accuracy > .84f && noMiss))) {
            return "A";
        } else if(accuracy > .79f || ((accuracy > .74f && noMiss))) {
            return "B";
        } else if(accuracy > .69f || ((accuracy > .64f && noMiss))) {
            return "C";
        } else if(accuracy > .59f || ((accuracy > .54f && noMiss))) {
            return "D";
        } else
            return "<size=40%>HOW?";
    }

    /// <summary>
    /// Adds one flag per active option, so no fail at speed 1.5 gives NoFail | DoubleTime. Speeds
    /// between 0.75 and 1.5 add no speed flag.
    /// </summary>
    public static Modifiers GetModifierMask() {
        Modifiers mask = Modifiers.None;
        mask = FileStorage.beatmapOptions.noFail ? mask | Modifiers.NoFail : mask;
        mask = FileStorage.beatmapOptions.useAssistMode ? mask | Modifiers.AssistMode : mask;
        mask = FileStorage.beatmapOptions.songSpeed >= 1.5f ? mask | Modifiers.DoubleTime : mask;
        mask = FileStorage.beatmapOptions.songSpeed <= .75f ? mask | Modifiers.HalfTime : mask;
        return mask;
    }

    /// <summary>
    /// Any failure while reading or parsing, including a missing file on first run, yields an empty
    /// list instead of an exception.
    /// </summary>
    public static HighScoreList LoadHighScores(string filename) {
        try{
            string path = Path.Combine(Application.persistentDataPath, filename + ".json");
            string json = File.ReadAllText(path);
            HighScoreList data = JsonUtility.FromJson<HighScoreList>(json);
            return data; 
        } catch {
            return new HighScoreList();
        } 
    }

    /// <summary>
    /// Overwrites the whole file with compact JSON; unlike loading, errors here are not caught.
    /// </summary>
    public static void SaveHighScores(string filename, HighScoreList highScores) {
        string path = Path.Combine(Application.persistentDataPath, filename + ".json");
        string json = JsonUtility.ToJson(highScores, false);
        File.WriteAllText(path, json);
    }
}
