/*
 * Shows the player's circuit total as a count-up and saves it as a best score per circuit id.
 * Awake resolves the input player, the progression and the score file path. Start reads every
 * stored record into two parallel lists, which must happen before SubmitHighScore, because
 * submitting rewrites the whole file from those lists. Update animates the number, moves the
 * highlight and submits on the Interact button. SubmitHighScore merges the new score, writes the
 * file back and loads the next scene; LoadScoreFromId reads one score on its own without an
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;
using UnityEngine.UI;
using System.IO;
using Rhythm;

public class CircuitHighScoreController : MonoBehaviour
{

    public TextMeshProUGUI scoreDisplay;
    public TMP_InputField emailInput;
    public Image emailBackground;
    public Image submitBackground;
    public Color selectColor;

    private Player rewired;
    private float displayedScore;
    private float scoreVel;
    private float scoreTarget;
    private int selection = 0; //0 = email, 1 = submit
    private string scoreFilePath;

    private CircuitProgression progression;

    public static string circuitId = "";

    public string afterSubmitScene = QuaroRaController.mainMenuScene;

    private void Awake()
    {
        rewired = ReInput.players.GetPlayer(0);
        // The cast gives null when the progression is not a CircuitProgression, and Start and
        // SubmitHighScore then use a fixed fallback score.
        progression = QuaroRaController.rhythmProgression as CircuitProgression;
        scoreFilePath = GetScoreFilePath();
    }
    // Start is called before the first frame update
    void Start()
    {

        if (progression != null)
        {
            scoreTarget = progression.GetScoreSum();
        }
        else
        {
            scoreTarget = 3000000;
        }

        circuitIds.Clear();
        circuitScores.Clear();
        // The file is binary despite its extension: an Int32 record count, then per record a
        // length-prefixed string id and an Int32 score, the same layout SubmitHighScore writes.
        if (File.Exists(scoreFilePath))
        {
            using (FileStream fs = File.Open(scoreFilePath, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    int size = reader.ReadInt32();
                    for(int i = 0; i < size; i++)
                    {
                        string id = reader.ReadString();
                        int score = reader.ReadInt32();
                        circuitIds.Add(id);
                        circuitScores.Add(score);
                    }

                }
            }
        }


    }

    // Update is called once per frame
    void Update()
    {

        // Both backgrounds are reset each frame so that exactly one ends up highlighted by the
        // check below.
        submitBackground.color = Color.black;
        emailBackground.color = Color.black;
        if (rewired.GetButtonDown("Interact"))
        {
            SubmitHighScore();
        }
        
        // SmoothDamp only approaches its target, so the value is snapped once it is within 100 to
        // land exactly on the total.
        if(displayedScore >= scoreTarget - 100f)
        {
            displayedScore = scoreTarget;
        }
        displayedScore = Mathf.SmoothDamp(displayedScore, scoreTarget, ref scoreVel, 0.25f);
        // Pads to seven digits, so 4210 shows as 0004210.
        scoreDisplay.text = ((int)displayedScore).ToString().PadLeft(7, '0');

        // The email field is highlighted while it has focus, or while a non-mouse controller is in
        // use and selection is 0; otherwise submit is.
        if (emailInput.isFocused || (selection == 0 && QuaroRaController.currentControllerType != ControllerType.Mouse))
        {
            emailBackground.color = selectColor;
        }
        else
        {
            submitBackground.color = selectColor;
        }
    }

    /// <summary>
    /// Parallel lists: the score at each index belongs to the id at the same index.
    /// </summary>
    List<string> circuitIds = new List<string>();
    List<int> circuitScores = new List<int>();

    public static string GetProfilePath()
    {
        string savePath = Application.persistentDataPath + "/DEMO_PROFILE";
        return savePath;
    }
    public static string GetScoreFilePath()
    {
        return  GetProfilePath() + "/TournamentScores.txt";
    }

    /// <summary>
    /// Scans every record and returns -1 when the file is absent or the id is not found; if an id
    /// occurred twice, the later record would win.
    /// </summary>
    public static int LoadScoreFromId(string Id)
    {
        string path = GetScoreFilePath();
        int score = -1;
        if (File.Exists(path))
        {
            
            using (FileStream fs = File.Open(path, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    
                    int size = reader.ReadInt32();
                    for (int i = 0; i < size; i++)
                    {
                        string id = reader.ReadString();
                        int s = reader.ReadInt32();

                        if(id == Id)
                        {
                            score = s;
                        }
                    }

                }
            }
        }
        else
        {
            return -1;
        }
        return score;
    }

    public void SubmitHighScore()
    {

        int score = (progression != null) ? progression.GetScoreSum() : 3000000;

        bool foundId = false;
        // Keeps the higher value for a known id: stored 1200 with a new 1500 becomes 1500, while a
        // new 900 leaves 1200.
        for(int i = 0; i < circuitIds.Count; i++)
        {
            if(circuitIds[i] == circuitId)
            {
                if (score > circuitScores[i])
                {
                    circuitScores[i] = score;
                }
                foundId = true;
                break;
            }
        }
        if (!foundId)
        {
            circuitIds.Add(circuitId);
            circuitScores.Add(score);
        }

        // Creates the profile folder on first save; FileMode.Create then truncates any existing
        // file before all records are written.
        Directory.CreateDirectory(GetProfilePath());

        using (FileStream fs = File.Open(scoreFilePath, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
            
                writer.Write(circuitIds.Count);
                for(int i = 0; i < circuitIds.Count; i++)
                {
                    writer.Write(circuitIds[i]);
                    writer.Write(circuitScores[i]);
                }
            }
        }

        LevelManager.LoadLevel(afterSubmitScene);
    }
}
