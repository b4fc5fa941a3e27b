/*
 * Drives an animated results screen that lists named score items and counts them up to a total,
 * then reveals a letter grade. Other code fills the item list through the static AddScore and
 * ReplaceScore, which do nothing until Start has registered the instance. Activate starts a
 * coroutine that steps on fixed updates: it waits for the wiggle effect, counts each item into the
 * running total with slowdown and shakes, plays the effect objects, asks the CustomScoreEvaluation
 * on this object for a letter and hands it to CustomScoreLetter. Holding any button shortens most
 * waits. The State property reports progress, and ResetScreen returns the screen to its idle
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;
using System.Collections;
using UnityEngine.Events;

public class CustomResults : MonoBehaviour
{
    [System.Serializable]
    public class ScoreItem
    {
        public string name;
        public int score;

        public ScoreItem(string n, int sc)
        {
            name = n;
            score = sc;
        }
    }

    [SerializeField]
    private float monospaceAmount = 1f;
    public int startDelay = 120;

    public int scoreAddPerTick = 10;
    public int scoreAddSpeedMagnitude = 2;
    [SerializeField]
    private List<ScoreItem> items = new List<ScoreItem>();
    public int itemDelay = 10;
    public int addDelayNearFinish = 10;
    public float nearFinishPercent = 0.95f;
    public float shakeMagnitude = 1f;
    public float finalShakeMagnitude = 1f;

    public static CustomResults Instance;

    public enum ResultsState { isNull, isWaiting, isStarted, isFinished }
    /// <summary>
    /// Checked in order: no instance gives isNull, a finished screen wins over a started one, and a
    /// started but unfinished screen is isStarted.
    /// </summary>
    public static ResultsState State
    {
        get
        {
            if (Instance == null)
            {
                return ResultsState.isNull;
            }
            else
            {
                if (Instance.screenFinished)
                {
                    return ResultsState.isFinished;
                }
                else
                {
                    if (Instance.screenStarted)
                    {
                        return ResultsState.isStarted;
                    }

                    return ResultsState.isWaiting;
                }
            }
        }
    }

    [HideInInspector]
    public bool screenStarted;
    [HideInInspector]
    public bool screenFinished;
    int totalScore;
    int displayScore;

    public GameObject canvas;
    public TMP_Text itemizedText;
    public TMP_Text totalText;
    public UITransformWiggle3D wiggle;

    int displayStage;
    bool displayEnded;

    Player reinputPlayer;

    CustomScoreLetter Letter { get { return gameObject.GetComponent<CustomScoreLetter>(); } }
    CustomScoreEvaluation Eval { get { return gameObject.GetComponent<CustomScoreEvaluation>(); } }

    bool speedInput;

    public bool ScreenActive
    {
        get { return canvas.activeSelf; }
    }

    [SerializeField]
    UnityEvent OnFinalEffect;
    [SerializeField]
    UnityEvent OnFinish;

    private void Start()
    {
        Instance = this;
        screenStarted = false;
        screenFinished = false;
        reinputPlayer = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
        {
            // The B key toggles the canvas, which also decides whether speedInput is sampled
            // below.
            canvas.SetActive(!canvas.activeSelf);
        }

        // After the animation ends, any button press marks the screen finished for State.
        if (displayEnded)
        {
            if (reinputPlayer.GetAnyButtonDown())
            {
                screenFinished = true;
            }
        }

        if (!ScreenActive)
        {
            return;
        }

        // True for every frame a button is held, so the coroutine reads it as a skip-ahead flag.
        speedInput = reinputPlayer.GetAnyButton();
    }


    public static void ScreenStart()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Activate();
    }

    public void Activate()
    {
        // Guards against a second start, which would run two animations on the same fields.
        if (screenStarted)
        {
            return;
        }

        canvas.SetActive(true);
        screenStarted = true;

        StartCoroutine(ScreenAnimation());
    }

    IEnumerator ScreenAnimation()
    {

        // The total is computed once from the items present now; items added later are not in it.
        SimpleTotal();
        while (!wiggle.Started)
        {
            DisplayText("", 0.ToString());
            yield return null;
        }


        string itemization = "";
        for (int i2 = 0; i2 < startDelay; i2++)
        {
            DisplayText("", 0.ToString());
            yield return new WaitForFixedUpdate();

            if (speedInput)
            {
                // With the loop's own increment this advances 11 steps per held step, so a
                // startDelay of 120 ends after about 11 steps.
                i2 += 10;
            }
        }

        int delayNearFinish = 0;
        int shakeTracker = 1;
        for (int i = 0; i < items.Count; i++)
        {
            for (int i3 = 0; i3 < itemDelay; i3++)
            {
                yield return new WaitForFixedUpdate();
            }

            string plus = items[i].score >= 0 ? "+" : "";
            string itemName = items[i].name;
            itemName = itemName.Replace("<br>", "\n");
            // The plus sign is only added for non-negative scores, since negative numbers already
            // print their minus.
            itemization += $"{itemName} {plus}{items[i].score}\n";

            int mathsign = items[i].score >= 0 ? 1 : -1;

            int displayItemScore = 0;
            while (Mathf.Abs(displayItemScore) < Mathf.Abs(items[i].score))
            {
                DisplayText(itemization, (displayScore + displayItemScore).ToString());
                yield return new WaitForFixedUpdate();
                if (!speedInput)
                {
                    for (int i3 = 0; i3 < delayNearFinish; i3++)
                    {
                        yield return new WaitForFixedUpdate();
                    }
                }

                int magnitude = speedInput ? scoreAddSpeedMagnitude : 1;
                int add = scoreAddPerTick * magnitude * mathsign;
                // The fraction of the final total that the next step would reach, used to slow the
                // count near the end.
                float percentAchieved = (float)(displayScore + displayItemScore + add) / (float)totalScore;

                if (percentAchieved >= nearFinishPercent)
                {
                    // Scales the step down as the count approaches the total: with
                    // nearFinishPercent 0.95 and 0.975 reached, closeness is 0.5, so a step of 10
                    // becomes 5.
                    float closeness = 1.0f - ((percentAchieved - nearFinishPercent) / (1f - nearFinishPercent));
                    int closeInt = (int)(add * closeness);
                    // Clamping the magnitude to at least 1, with the sign restored, keeps the
                    // count moving even when closeness reaches zero or below.
                    add = Mathf.Clamp(closeInt * mathsign, 1, 99999) * mathsign;
                }

                displayItemScore += add;

                // Stops the running value from passing the item's own score in either direction.
                displayItemScore = Mathf.Clamp(displayItemScore, -Mathf.Abs(items[i].score), Mathf.Abs(items[i].score));

                if (percentAchieved >= nearFinishPercent)
                {
                    // The extra wait grows on every slow step and is not reset between items, so
                    // with addDelayNearFinish 10 the pauses are 10, 20, 30 steps and so on, unless
                    // a button is held.
                    delayNearFinish += addDelayNearFinish;
                }
                else
                {
                    // shakeTracker starts at 1, so a shake fires each time the running total
                    // passes the next multiple of 10000, starting at 10000.
                    if (displayScore + displayItemScore > shakeTracker * 10000)
                    {
                        wiggle.Shake((displayScore + displayItemScore) * shakeMagnitude, wiggle.heightDecay, wiggle.moveSpeed * 0.25f);
                        shakeTracker++;
                    }
                }

                    
            }

            displayScore += items[i].score;
            // Keeps the running total between 0 and the precomputed total.
            displayScore = Mathf.Clamp(displayScore, 0, totalScore);
        }
        DisplayText(itemization, totalScore.ToString());

        

        // Only totals at or above this threshold play the two effect objects, each for its own
        // number of fixed steps.
        if(totalScore >= 69000)
        {
            FX1.SetActive(true);
            for (int i = 0; i < timingFX1; i++)
            {
                yield return new WaitForFixedUpdate();
            }
            FX1.SetActive(false);
            SmokeRingPooling.PlaySmoke(SmokeRingPooling.Instance.customDistortTarget);
            FX2.SetActive(true);
            for (int i = 0; i < timingFX2; i++)
            {
                yield return new WaitForFixedUpdate();
            }

            FX2.SetActive(false);
        }

        wiggle.Shake(totalScore * finalShakeMagnitude, wiggle.heightDecay, wiggle.moveSpeed);
        OnFinalEffect.Invoke();

        // The wait before the letter comes from the CustomScoreLetter component on this object.
        int bigdelay = Letter.fixedDelay;
        for (int i = 0; i < bigdelay; i++)
        {
            yield return new WaitForFixedUpdate();

            if (speedInput)
            {
                i += 10;
            }
        }

        var displayLetter = Eval.Evaluate(totalScore);

        Letter.ApplyScoreLetter(displayLetter);
        Letter.PlayLetter();

        bigdelay = 360;
        for (int i = 0; i < bigdelay; i++)
        {
            yield return new WaitForFixedUpdate();

            if (speedInput)
            {
                i += 10;
            }

        }

        // The scribble timing is taken after the letter has played for the 360-step wait.
        Letter.scribbleStartTime = Time.time;

        for (int i = 0; i < 360; i++)
        {
            yield return new WaitForFixedUpdate();
            if (speedInput)
            {
                i += 10;
            }
        }

        OnFinish.Invoke();

        // Only from here can a button press in Update set screenFinished.
        displayEnded = true;
    }
    private void DisplayText(string items, string total)
    {
        itemizedText.text = items;

        var monospaceString = "<mspace=" + monospaceAmount + "em>";

        // Totals shorter than five characters get leading zeros inside a monospace tag, so "420"
        // becomes "<mspace=1em>00420</mspace>" with the default monospaceAmount.
        int strlength = 5;
        if (total.Length < strlength)
        {
            int extra = strlength - total.Length;
            for (int i = 0; i < extra; i++)
            {
                monospaceString += "0";
            }
        }
        monospaceString += $"{total}</mspace>";

        totalText.text = monospaceString;
    }

    /// <summary>
    /// Clears the flags and the running total but leaves the item list as it is.
    /// </summary>
    public void ResetScreen()
    {
        StopAllCoroutines();
        canvas.SetActive(false);
        screenStarted = false;
        displayEnded = false;
        screenFinished = false;
        displayScore = 0;
    }

    public static void AddScore(string name, int score, bool append = false)
    {
        if (Instance == null)
        {
            return;
        }

        Instance.InternalAddScore(new ScoreItem(name, score), append);
    }

    public void InternalAddScore(ScoreItem item, bool append = false)
    {
        // Appending always adds a new entry, even if the name exists; otherwise a matching name
        // has its score summed, so "Combo" 100 then 50 gives 150.
        if (append)
        {
            items.Add(item);
        }
        else
        {
            int? check = CheckExistingScore(item.name);
            if (check == null)
            {
                items.Add(item);
            }
            else
            {
                items[check.Value].score += item.score;
            }
        }
    }

    public static void ReplaceScore(string name, int score)
    {
        if (Instance == null)
        {
            return;
        }

        Instance.InternalReplaceScore(new ScoreItem(name, score));
    }

    /// <summary>
    /// Swaps the whole entry for the first one with the same name, or adds it when there is none.
    /// </summary>
    public void InternalReplaceScore(ScoreItem item)
    {
        int? check = CheckExistingScore(item.name);
        if (check == null)
        {
            items.Add(item);
        }
        else
        {
            items[check.Value] = item;
        }
    }

    /// <summary>
    /// Returns the index of the first item with this name, or null when none matches.
    /// </summary>
    int? CheckExistingScore(string name)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].name == name)
            {
                return i;
            }
        }

        return null;
    }

    void SimpleTotal()
    {
        int tot = 0;
        foreach (var item in items)
        {
            tot += item.score;
        }

        totalScore = tot;
    }

    public GameObject FX1;
    public int timingFX1;

    public GameObject FX2;
    public int timingFX2;
}
