/*
 * Shows Yarn dialogue as one growing TextMeshPro log. Each line is appended and its new characters
 * are hidden through vertex alpha, then revealed one by one while an FMOD typing loop plays;
 * afterwards a cursor blinks after the text. Update reads Rewired player 0: during a crawl
 * interact makes the reveal finish at once, otherwise it advances the runner; while options are
 * pending, left and right move the selection and interact confirms it. RunLine, RunOptions and the
 * clear command stop the blink first, which puts back the text saved without the cursor. Awake
 * registers the clear, speed and load_level commands on the DialogueRunner on the same GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using TMPro;
using FMODUnity;
using FMOD.Studio;
using Rewired;
using TMPro.SpriteAssetUtilities;

public class DialogueTextLogView : DialogueViewBase
{

    public TextMeshProUGUI textLog;
    public RectTransform textPanel;

    [Header("Sound Effects")]
    [SerializeField] public EventReference choiceSwitchEvent;
    [SerializeField] public EventReference choiceSelectEvent;
    [SerializeField] public EventReference typeLoopEvent;
    [SerializeField] public EventReference textSkipEvent;


    Yarn.Unity.DialogueRunner runner;
    private EventInstance typeLoopInstance;
    private Rewired.Player rewired;

    /// <summary>
    /// Characters revealed per second, replaced by the speed command; e.g. 60 waits about 0.0167
    /// seconds per character.
    /// </summary>
    public float charsPerSecond = 60;
    /// <summary>
    /// These characters get a fixed 0.09 second wait instead of the normal per-character delay.
    /// </summary>
    private static readonly HashSet<char> extraPauseChars = new HashSet<char>()
    {
        '.',
        ',',
        '?'
    };

    private bool paused => QuaroRaController.isPaused;
    /// <summary>
    /// True from the start of a line's reveal until after onFinished has run; Update uses it to
    /// choose between skipping and advancing.
    /// </summary>
    private bool crawling;
    private bool skipping;

    private bool interact => !paused && rewired.GetButtonDown("Interact");
    private bool interactLeft => !paused && rewired.GetButtonDown("Interact Left");
    private bool interactRight => !paused && rewired.GetButtonDown("Interact Right");

    private DialogueOption[] options;
    private bool hasOptions => options != null;
    private Action<int> onSelected;

    private WrapCounter selectedOptionIndex;
    /// <summary>
    /// Null while no options are pending; otherwise the option at the counter's current value.
    /// </summary>
    private DialogueOption selectedOption => !hasOptions ? null : options[(int)selectedOptionIndex];
    private string textBeforeOption;

    public string blinkCursor = "_";
    private string textWithoutUnderscore;
    private Coroutine blinkCoroutine;

    private void Awake()
    {
        rewired = ReInput.players.GetPlayer(0);

        runner = GetComponent<DialogueRunner>();
        runner.AddCommandHandler("clear", Yarn_ClearScreen);
        runner.AddCommandHandler<float>("speed", Yarn_CrawlSpeed);
        runner.AddCommandHandler<string, int>("load_level", Yarn_LoadLevel);
    }

    private void Update()
    {
        if (hasOptions)
        {
            if (interactLeft)
            {
                selectedOptionIndex.Decr();
                UpdateOptionText();
                RuntimeManager.PlayOneShot(choiceSwitchEvent);
            }
            if (interactRight)
            {
                selectedOptionIndex.Incr();
                UpdateOptionText();
                RuntimeManager.PlayOneShot(choiceSwitchEvent);
            }
            if (interact)
            {
                SelectOption();
                RuntimeManager.PlayOneShot(choiceSelectEvent);
            }
        }
        else if (interact)
        {
            if (crawling)
            {
                skipping = true;
                RuntimeManager.PlayOneShot(textSkipEvent);
            }
            else
            {
                ReadyForNextLine();
            }
        }

        // Once the text is taller than the panel it is anchored to the bottom so the newest lines
        // stay in view; nothing in this class sets the alignment back.
        if (textLog.renderedHeight > textPanel.rect.height)
        {
            textLog.alignment = TextAlignmentOptions.BottomLeft;
        }
    }
    public override void RunLine(LocalizedLine line, Action onFinished)
    {
        StopBlinking();
        StartCoroutine(RunLineCoroutine(line, onFinished));
    }

    #region YarnCommands
    public void Yarn_ClearScreen()
    {
        StopBlinking();
        // All three text stores are cleared so neither StopBlinking nor UpdateOptionText can bring
        // old text back.
        textLog.text = "";
        textWithoutUnderscore = "";
        textBeforeOption = "";
    }
    public void Yarn_CrawlSpeed(float newCharsPerSecond)
    {
        charsPerSecond = newCharsPerSecond;
    }
    public void Yarn_LoadLevel(string level, int spawn)
    {
        LevelManager.LoadLevelStory(level, spawn);
    }
    #endregion

    public IEnumerator RunLineCoroutine(LocalizedLine line, Action onFinished)
    {
        crawling = true;

        typeLoopInstance = RuntimeManager.CreateInstance(typeLoopEvent);
        typeLoopInstance.start();

        TMP_TextInfo info = textLog.textInfo;
        // Counted before appending so the loops below touch only the new line's characters.
        int prevCharCount = info.characterCount;
        // Substring(1) drops the first character of the line text, so that text needs at least one
        // character. The trailing newline is the character the blink cursor later replaces.
        textLog.text += $"\n{line.TextWithoutCharacterName.Text.Substring(1)}\n";
        textLog.alpha = 1;
        // Rebuilds the mesh now so textInfo already describes the appended text before the alpha
        // loops read it.
        textLog.ForceMeshUpdate();

        info = textLog.textInfo;
        for (int i = prevCharCount; i < info.characterCount; i++)
        {
            TMP_CharacterInfo c = info.characterInfo[i];
            if (c.isVisible)
            {
                var colors = info.meshInfo[c.materialReferenceIndex].colors32;
                int index = c.vertexIndex;
                // Each visible character is a quad of four vertices, so all four alphas are zeroed
                // to hide it.
                colors[index + 0].a = 0;
                colors[index + 1].a = 0;
                colors[index + 2].a = 0;
                colors[index + 3].a = 0;
                textLog.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }
        }
        for (int i = prevCharCount; i < info.characterCount; i++)
        {
            TMP_CharacterInfo c = info.characterInfo[i];
            if (c.isVisible)
            {
                var colors = info.meshInfo[c.materialReferenceIndex].colors32;
                int index = c.vertexIndex;
                colors[index + 0].a = 255;
                colors[index + 1].a = 255;
                colors[index + 2].a = 255;
                colors[index + 3].a = 255;
                textLog.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }
            // When skipping nothing yields, so every remaining character is revealed in the same
            // frame; when not skipping, invisible characters such as spaces still take a delay.
            if (!skipping)
            {
                if (!extraPauseChars.Contains(c.character))
                {
                    yield return new WaitForSeconds(1 / charsPerSecond);
                }
                else
                {
                    yield return new WaitForSeconds(0.09f);
                }
            }

        }

        // Waits one frame before reporting the line as finished.
        yield return null;

        onFinished();

        crawling = false;
        skipping = false;

        // Regenerating the mesh resets the per-vertex alphas from the text, so no character is
        // left hidden.
        textLog.ForceMeshUpdate();
        textLog.alpha = 1;

        typeLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        typeLoopInstance.release();

        StartBlinking();
    }

    public override void RunOptions(DialogueOption[] options, Action<int> onSelected)
    {
        StopBlinking();
        this.options = options;
        this.onSelected = onSelected;

        // The counter is sized to the option count; UpdateOptionText shows its value plus one,
        // e.g. the second of three options reads [2/3].
        selectedOptionIndex = new WrapCounter(options.Length);
        textBeforeOption = textLog.text.TrimEnd('\n'); // Get rid of the last line's closing newline
        UpdateOptionText();

        RuntimeManager.PlayOneShot(choiceSwitchEvent);
    }
    public override void OnLineStatusChanged(LocalizedLine line)
    {
    }
    public override void DismissLine(Action onDismissalComplete)
    {
        onDismissalComplete();
    }
    #region Misc Functions

    private void StartBlinking()
    {
        // Snapshot taken before the cursor is drawn; StopBlinking writes it back.
        textWithoutUnderscore = textLog.text;
        blinkCoroutine = StartCoroutine(BlinkCoroutine());
    }
    private void StopBlinking()
    {
        // Only restores text while a blink is running, so a stop with no active blink leaves the
        // log untouched.
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null;
            textLog.text = textWithoutUnderscore;
        }
    }
    private IEnumerator BlinkCoroutine()
    {
        // Replaces the last character of the saved text, after a line its closing newline, with
        // the cursor; the text must not be empty.
        string preBlink = textWithoutUnderscore.Substring(0, textWithoutUnderscore.Length - 1);
        textLog.text = preBlink + blinkCursor;
        textLog.ForceMeshUpdate();

        while (true)
        {
            for (int i = 0; i < blinkCursor.Length; i++)
            {
                TMP_TextInfo info = textLog.textInfo;
                // The cursor is the final blinkCursor.Length characters of the text, so its
                // characters are counted back from characterCount.
                TMP_CharacterInfo c = info.characterInfo[info.characterCount - blinkCursor.Length + i];

                var colors = info.meshInfo[c.materialReferenceIndex].colors32;
                int index = c.vertexIndex;
                colors[index + 0].a = 255;
                colors[index + 1].a = 255;
                colors[index + 2].a = 255;
                colors[index + 3].a = 255;
                textLog.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                // Cursor characters appear one by one over 0.8 seconds in total, then all vanish
                // at once and stay hidden for another 0.8 seconds; with "_" that is 0.8 s on, 0.8
                // s off.
                yield return new WaitForSeconds(0.8f / blinkCursor.Length);
            }
            for (int i = 0; i < blinkCursor.Length; i++)
            {
                TMP_TextInfo info = textLog.textInfo;
                TMP_CharacterInfo c = info.characterInfo[info.characterCount - blinkCursor.Length + i];

                var colors = info.meshInfo[c.materialReferenceIndex].colors32;
                int index = c.vertexIndex;
                colors[index + 0].a = 0;
                colors[index + 1].a = 0;
                colors[index + 2].a = 0;
                colors[index + 3].a = 0;
                textLog.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }


            yield return new WaitForSeconds(0.8f);
        }
    }

    private void UpdateOptionText()
    {
        // Rebuilt from textBeforeOption each time, so only the currently selected option is shown
        // after the log.
        textLog.text = $"{textBeforeOption}<line-height=150%>\n[<mspace=0.5em>{selectedOptionIndex.value + 1}/{selectedOptionIndex.count}</mspace>]> {selectedOption.Line.TextWithoutCharacterName.Text}\n</line-height>";
    }


    private void SelectOption()
    {
        // Cleared before the callback, which may run straight into the next set of options
        Action<int> selected = onSelected;
        // Read before the counter is reset below, which would otherwise lose the chosen index.
        int index = (int)selectedOptionIndex;

        options = null;
        onSelected = null;
        selectedOptionIndex = new WrapCounter(0);

        selected(index);
    }



    #endregion
}
