/*
 * Presents dialogue as speech bubbles over the speakers' heads. Each line gets a bubble that follows
 * the DialogueSpeaker named before the line's colon; the earlier bubbles close unless the previous
 * line asked for the next one side by side ([sidebyside /] or [interrupt /]). Options appear in one
 * option bubble over the player, browsed with ChoiceUp / ChoiceDown and chosen with Next; after
 * <<time_limit seconds>> the next options run out of time and take their last option, which is
 * then not offered. While eventID holds ids of walks still under way the bubbles wait and Next does
 * nothing. The view sits on its DialogueRunner's object or below it.
 */
using System;
using System.Collections.Generic;
using QuaroRa;
using UnityEngine;
using Yarn.Unity;

public class DialogueSpeechBubbleView : DialogueViewBase
{
    [Tooltip("Copied for every bubble; the copy is switched on, so the original may be kept inactive")]
    public SpeechBubbleController speechBubblePrefab;

    [Header("Advancing")]
    [Tooltip("Lines move on by themselves once shown, after autoAdvanceDelay seconds")]
    public bool autoAdvancing;
    public float autoAdvanceDelay = 0.5f;
    [Tooltip("Hides the arrow that asks the player to continue")]
    public bool inCutscene;

    [HideInInspector]
    public List<SpeechBubbleController> speechBubbles = new List<SpeechBubbleController>();
    [HideInInspector]
    public SpeechBubbleController optionBubble;
    [HideInInspector]
    public bool nextSpeechBubbleSideBySide;
    [HideInInspector]
    public bool nextSpeechBubbleInFront;

    /// <summary>
    /// Ids of the walks the dialogue waits on; each character removes its id when it arrives.
    /// </summary>
    public HashSet<string> eventID = new HashSet<string>();
    public bool waitingOnEvent => eventID.Count > 0;

    private DialogueRunner runner;
    private bool defaultAutoAdvancing;

    private SpeechBubbleController currentBubble;
    private Action onLineFinished;
    private int lineFrame = -1;
    private float autoAdvanceTimer;

    private Action<int> onOptionSelected;
    private float nextOptionsTimeLimit;
    private float optionsTimeLimit;
    private float optionsTimer;

    private HashSet<DialogueSpeaker> shownSpeakers = new HashSet<DialogueSpeaker>();

    private void Awake()
    {
        defaultAutoAdvancing = autoAdvancing;

        runner = GetComponentInParent<DialogueRunner>();
        runner.AddCommandHandler<float>("time_limit", Yarn_TimeLimit);
    }

    private void Update()
    {
        if (currentBubble != null && currentBubble.finished)
        {
            FinishLine();
        }

        if (optionBubble != null && optionsTimeLimit > 0 && !waitingOnEvent)
        {
            optionsTimer += Time.deltaTime;
            optionBubble.SetTimeLimitProgress(Mathf.Clamp01(optionsTimer / optionsTimeLimit));
            if (optionsTimer >= optionsTimeLimit)
            {
                SelectOption(optionBubble.lastOption);
            }
        }
        else if (autoAdvancing && currentBubble != null && onLineFinished == null && !waitingOnEvent)
        {
            autoAdvanceTimer += Time.deltaTime;
            if (autoAdvanceTimer >= autoAdvanceDelay)
            {
                currentBubble = null;
                ReadyForNextLine();
            }
        }
    }

    #region Input

    /// <summary>
    /// Chooses the shown option, or shows the whole line, or moves on from a line already shown.
    /// A press in the frame a line or options appeared is the one that started them, so it is not
    /// taken again.
    /// </summary>
    public void Next()
    {
        if (Time.frameCount == lineFrame || waitingOnEvent)
        {
            return;
        }

        if (optionBubble != null)
        {
            SelectOption(optionBubble.optionDisplay);
        }
        else if (currentBubble != null)
        {
            if (!currentBubble.finished)
            {
                currentBubble.Next();
            }
            else if (!autoAdvancing)
            {
                FinishLine();
                currentBubble = null;
                ReadyForNextLine();
            }
        }
    }

    public void ChoiceUp()
    {
        if (optionBubble != null && optionBubble.optionDisplay > 0)
        {
            optionBubble.optionDisplay--;
            optionBubble.direction = -1;
        }
    }

    public void ChoiceDown()
    {
        if (optionBubble != null && optionBubble.optionDisplay < optionBubble.optionCount - 1)
        {
            optionBubble.optionDisplay++;
            optionBubble.direction = 1;
        }
    }

    /// <summary>
    /// Moves on at once, leaving the current bubble to finish beside the next one when
    /// nextSpeechBubbleSideBySide is set.
    /// </summary>
    public void ForceNext()
    {
        FinishLine();
        currentBubble = null;
        ReadyForNextLine();
    }

    #endregion

    #region Yarn

    public override void DialogueStarted()
    {
        nextSpeechBubbleSideBySide = false;
        nextSpeechBubbleInFront = false;
    }

    public override void RunLine(LocalizedLine line, Action onFinished)
    {
        if (!DialogueSpeaker.TryFind(line.CharacterName, out DialogueSpeaker speaker))
        {
            Debug.LogWarning($"No speaker named '{line.CharacterName}' for the line: {line.Text.Text}", this);
            onFinished();
            ReadyForNextLine();
            return;
        }

        if (!nextSpeechBubbleSideBySide)
        {
            KillSpeechBubbles();
        }

        SpeechBubbleController bubble = Instantiate(speechBubblePrefab);
        bubble.Init(this, speaker);
        bubble.gameObject.SetActive(true);
        if (nextSpeechBubbleInFront)
        {
            bubble.transform.SetAsLastSibling();
        }
        nextSpeechBubbleSideBySide = false;
        nextSpeechBubbleInFront = false;

        speechBubbles.Add(bubble);
        currentBubble = bubble;
        onLineFinished = onFinished;
        lineFrame = Time.frameCount;
        autoAdvanceTimer = 0;
        UpdateSpeakers();

        bubble.SetLine(line);
    }

    public override void RunOptions(DialogueOption[] options, Action<int> onSelected)
    {
        DialoguePlayer player = FindObjectOfType<DialoguePlayer>();
        DialogueSpeaker speaker = player != null ? player.GetComponent<DialogueSpeaker>() : null;
        if (speaker == null)
        {
            Debug.LogWarning("No player to show the options over; taking the first one", this);
            onSelected(options[0].DialogueOptionID);
            return;
        }

        optionsTimeLimit = nextOptionsTimeLimit;
        nextOptionsTimeLimit = 0;
        optionsTimer = 0;

        optionBubble = Instantiate(speechBubblePrefab);
        optionBubble.Init(this, speaker, options, optionsTimeLimit);
        optionBubble.gameObject.SetActive(true);
        onOptionSelected = onSelected;
        lineFrame = Time.frameCount;
        UpdateSpeakers();
    }

    public override void OnLineStatusChanged(LocalizedLine line)
    {
    }

    public override void DismissLine(Action onDismissalComplete)
    {
        // The bubble stays up until the next line or the end of the dialogue closes it.
        onDismissalComplete();
    }

    public override void DialogueComplete()
    {
        KillSpeechBubbles();
        optionBubble = null;
        onOptionSelected = null;
        currentBubble = null;
        onLineFinished = null;
        nextOptionsTimeLimit = 0;
        nextSpeechBubbleSideBySide = false;
        nextSpeechBubbleInFront = false;
        autoAdvancing = defaultAutoAdvancing;
        UpdateSpeakers();

        if (QuaroRaController.mainDialogueView == this)
        {
            QuaroRaController.mainDialogueView = null;
            QuaroRaController.playerCanMove = true;
        }
    }

    #endregion

    #region YarnCommands

    public void Yarn_TimeLimit(float seconds)
    {
        nextOptionsTimeLimit = seconds;
    }

    #endregion

    #region Misc Functions

    private void FinishLine()
    {
        if (onLineFinished != null)
        {
            Action finished = onLineFinished;
            onLineFinished = null;
            finished();
        }
    }

    private void SelectOption(int index)
    {
        int optionID = optionBubble.optionsList[index].DialogueOptionID;
        Action<int> selected = onOptionSelected;
        onOptionSelected = null;
        optionBubble = null;
        UpdateSpeakers();
        selected?.Invoke(optionID);
    }

    private void KillSpeechBubbles()
    {
        foreach (SpeechBubbleController bubble in speechBubbles)
        {
            if (bubble != null)
            {
                bubble.Kill();
            }
        }
        speechBubbles.Clear();
    }

    /// <summary>
    /// The speakers of this view's open bubbles are the current speakers it adds to QuaroRaController.
    /// </summary>
    private void UpdateSpeakers()
    {
        foreach (DialogueSpeaker speaker in shownSpeakers)
        {
            QuaroRaController.currentSpeakers.Remove(speaker);
        }
        shownSpeakers.Clear();

        foreach (SpeechBubbleController bubble in speechBubbles)
        {
            if (bubble != null)
            {
                shownSpeakers.Add(bubble.speaker);
            }
        }
        if (optionBubble != null)
        {
            shownSpeakers.Add(optionBubble.speaker);
        }

        foreach (DialogueSpeaker speaker in shownSpeakers)
        {
            QuaroRaController.currentSpeakers.Add(speaker);
        }
    }

    #endregion
}
