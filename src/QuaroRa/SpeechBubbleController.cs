/*
 * Drives one dialogue bubble that tracks a speaker on screen and either types out a line or lets
 * the player browse a list of choices. Init picks the bubble type and speaker, and SetLine turns
 * the line's markup attributes into effectsList. Each LateUpdate then clamps the position, runs
 * the type-specific update and scales the bubble in, out or toward destruction. For normal bubbles
 * that update starts two coroutines: AnimateVertexColors reveals characters and fires timed
 * effects, while AnimateTextEffects moves vertices using the per-character table from
 * GetCharacterEffectsInfo. The owning DialogueSpeechBubbleView is read every frame, and the bubble
 * closes once that view no longer lists it.
 */
namespace QuaroRa
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using FMODUnity;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Yarn;
    using Yarn.Markup;
    using Yarn.Unity;

    public class SpeechBubbleController : UIFollowObject 
    {
        [HideInInspector]
        public string fullText = "";
        [HideInInspector]
        public List<string> options = new List<string>();
        [HideInInspector]
        public List<EffectBase> effectsList = new List<EffectBase>();
        [HideInInspector]
        public List<DialogueOption> optionsList = new List<DialogueOption>();

        /// <summary>
        /// Maps each supported markup attribute name to a factory that takes the character-name
        /// offset and the attribute. SetLine looks names up here after skipping "character", and
        /// logs an error for any name not in the table.
        /// </summary>
        private static readonly Dictionary<string, Func<int, MarkupAttribute, EffectBase>> attributeParsers = new Dictionary<string, Func<int, MarkupAttribute, EffectBase>>
        {
            { "pause", PauseEffect.Parse },
            { "speed", SpeedEffect.Parse },
            { "camerashake", CameraShakeEffect.Parse },
            { "sidebyside", SideBySideEffect.Parse },
            { "interrupt", InterruptEffect.Parse },
            { "shake", ShakeEffect.Parse },
            { "wave", WaveEffect.Parse }
        };

        /// <summary>
        /// When a character from this set finishes fading in, typing waits 0.09 s divided by the
        /// current speed factor; with a factor of 2 that is 0.045 s.
        /// </summary>
        private static readonly HashSet<char> extraPauseChars = new HashSet<char>
        {
            '.',
            ',',
            '?'
        };

        [Header("UI Pieces")]
        public TextMeshProUGUI displayName;
        public TextMeshProUGUI nameShadow;
        public TextMeshProUGUI line;
        public TextMeshProUGUI arrowPrevText;
        public TextMeshProUGUI arrowNextText;
        public Animator arrowPrevAnimator;
        public Animator arrowNextAnimator;
        public Transform bubblePoint;
        public Image bubbleColor;
        public Transform finishedArrow;
        public Animator finishedArrowAnimator;
        public Transform optionUi;
        public Transform timeLimitUi;
        public Transform timeLimitProgress;

        [Header("Audio")]
        [Header("Bubble Sounds")]
        public EventReference boxDownEvent;
        public EventReference boxUpEvent;
        public EventReference choiceDownEvent;
        public EventReference choiceUpEvent;
        public EventReference choiceSwitchEvent;
        public EventReference choiceSelectEvent;
        public EventReference textRegularEvent;
        public EventReference textSkipEvent;
        [Header("Event Sounds")]
        public EventReference smallScreenshakeEvent;
        public EventReference largeScreenshakeEvent;
        public EventReference flashScreenEvent;

        /// <summary>
        /// The view that owns this bubble. Its speechBubbles list and optionBubble field decide
        /// when this bubble closes, and its waitingOnEvent, autoAdvancing and inCutscene state gate
        /// growth, skipping and the finished arrow.
        /// </summary>
        [HideInInspector]
        private DialogueSpeechBubbleView dialogueView;
        [HideInInspector]
        public bool finished;
        [HideInInspector]
        public DialogueSpeaker speaker;
        [HideInInspector]
        public SpeechBubbleType speechBubbleType;
        [HideInInspector]
        public bool optionsTimed;
        /// <summary>
        /// Slide request for option text: 1 slides the current text out to the left, -1 to the
        /// right, and 0 keeps it centred. OptionsTransition sets it back to 0 once the slide-out
        /// ends.
        /// </summary>
        [HideInInspector]
        public int direction = 0;
        /// <summary>
        /// Index into options of the choice now shown; the arrows treat 0 and optionCount - 1 as
        /// the ends of the range.
        /// </summary>
        [HideInInspector]
        public int optionDisplay = 0;
        private bool textEffectsRunning = false;
        private float textPositionX;
        private float textPositionY;
        private Vector3 textCenter;
        private Vector3 textRight;
        private Vector3 textLeft;
        private Vector3 transVel = new Vector3(0f, 0f, 0f);
        private Vector3 velocity = new Vector3(0f, 0f, 0f);
        private Vector3 bubbleVel = new Vector3(0f, 0f, 0f);
        private Vector3 rotVel = new Vector3(0f, 0f, 0f);
        private bool vertexColorsRunning = false;
        private Vector3 pointLocalPos;
        private Vector3 pointVel = new Vector3(0f, 0f, 0f);
        private float fadeInSpeedBase = 25f; // base fade in speed for characters
        private float fadeInSpeedFactor = 1f; // extra fade in speed multiplier for characters
        /// <summary>
        /// Characters revealed per frame. At 60 fps this is 0.0167 × 25 × 1 ≈ 0.42, so a new
        /// character appears about every two to three frames, and a speed factor of 2 doubles the
        /// rate.
        /// </summary>
        private float fadeInSpeed => Time.deltaTime * fadeInSpeedBase * fadeInSpeedFactor;
        private Vector2 textSize;
        private int currentCharacter;
        private float fadeInCounter; // fadeInCounter is a variable that increments with deltaTime * a base speed in order to decrement the other hidden characters
        /// <summary>
        /// Growth target before scaling by dialogueScaleFactor. It starts at 6, and LateUpdate
        /// lowers it to 4 once the bubble passes 4.4, so the bubble overshoots and settles back.
        /// </summary>
        private Vector3 finalSize = new Vector3(6, 6, 6);
        /// <summary>
        /// A tilt of -10 degrees about z that the bubble rotates toward while shrinking.
        /// </summary>
        private Quaternion finalRotation = Quaternion.Euler(new Vector3(0f, 0, -10f));
        /// <summary>
        /// playedUp and playedDown make the open and close sounds play once per bubble. Once
        /// closing is set, it is never cleared here and ends in Destroy.
        /// </summary>
        private bool playedUp, playedDown, closing;
        private int RolloverCharacterSpread = 2;

        public bool isOptionBubble => speechBubbleType == SpeechBubbleType.Option;
        public bool autoAdvancing => dialogueView.autoAdvancing;
        public bool inCutscene => dialogueView.inCutscene;
        /// <summary>
        /// With a time limit, the last entry of options is left out of the count, so arrow browsing
        /// stops one short of it; lastOption still indexes that final entry.
        /// </summary>
        public int optionCount => optionsTimed ? options.Count - 1 : options.Count;
        public int lastOption => options.Count - 1;

        /// <summary>
        /// Shared setup. The bubble follows the speaker's followTransformOverride when one is set,
        /// and the speaker itself otherwise, at the speaker's relative box offset. It is parented
        /// to the first Canvas found and made the first sibling, so later siblings draw over it.
        /// </summary>
        private void Init(DialogueSpeechBubbleView dialogueUI, DialogueSpeaker currentSpeaker, SpeechBubbleType speechBubbleType)
        {
            dialogueView = dialogueUI;
            speaker = currentSpeaker;
            this.speechBubbleType = speechBubbleType;
            follow = currentSpeaker.followTransformOverride != null ? currentSpeaker.followTransformOverride : currentSpeaker.transform;
            offset = currentSpeaker.BoxOffsetRelative;
            canvas = FindObjectOfType<Canvas>();
            transform.SetParent(canvas.transform, false);
            transform.SetAsFirstSibling();
        }

        public void Init(DialogueSpeechBubbleView dialogueUI, DialogueSpeaker currentSpeaker)
        {
            Init(dialogueUI, currentSpeaker, SpeechBubbleType.Normal);
        }

        /// <summary>
        /// Option text and option objects are kept in parallel lists with matching indices, using
        /// the text without the character name. Any positive timeLimit marks the options as timed.
        /// </summary>
        public void Init(DialogueSpeechBubbleView dialogueUI, DialogueSpeaker currentSpeaker, DialogueOption[] options, float timeLimit)
        {
            Init(dialogueUI, currentSpeaker, SpeechBubbleType.Option);
            foreach (var option in options)
            {
                this.options.Add(option.Line.TextWithoutCharacterName.Text);
                optionsList.Add(option);
            }
            optionsTimed = timeLimit > 0;
        }

        /// <summary>
        /// Records the text's resting position plus points 15 units on either side, which
        /// OptionsTransition slides between. It then hides the option and timer UI, the text, the
        /// finished arrow and the bubble itself at zero scale with a slight tilt, so that
        /// LateUpdate can grow it in.
        /// </summary>
        public override void Start()
        {
            base.Start();
            textCenter = line.transform.localPosition;
            textRight = new Vector3(textCenter.x + 15f, textCenter.y, textCenter.z);
            textLeft = new Vector3(textCenter.x - 15f, textCenter.y, textCenter.z);
            textPositionX = line.transform.localPosition.x;
            textPositionY = line.transform.localPosition.y;
            optionUi.localScale = Vector3.zero;
            timeLimitUi.localScale = Vector3.zero;
            line.alpha = 0f;
            transform.localScale = Vector3.zero;
            transform.rotation = new Quaternion(0, 0, 0.1f, 1);
            pointLocalPos = bubblePoint.localPosition;
            finishedArrow.localScale = Vector3.zero;
            finishedArrowAnimator = finishedArrow.GetComponent<Animator>();
        }

        public override void LateUpdate()
        {
            // The base call first moves the bubble to the speaker's screen point, and
            // UpdatePosition then clamps that result, so this order matters.
            base.LateUpdate();
            UpdatePosition();

            if (speaker != null)
            {
                bubbleColor.color = speaker.nameColor;
                displayName.text = nameShadow.text = speaker.displayName;
            }

            switch (speechBubbleType)
            {
                case SpeechBubbleType.Normal:
                    UpdateNormalBubble();
                    break;
                case SpeechBubbleType.Option:
                    UpdateOptionBubble();
                    break;
            }

            // There are three states. While closing, the bubble shrinks and is destroyed below 0.1
            // scale. With non-blank text, it grows, pausing while the view waits on an event. With
            // blank text, it shrinks to zero but the object stays alive.
            if (closing)
            {
                transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.zero, ref velocity, 0.04f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, finalRotation, 100 * Time.deltaTime);

                if (!playedDown)
                {
                    playedDown = true;
                    switch (speechBubbleType)
                    {
                        case SpeechBubbleType.Normal:
                            RuntimeManager.PlayOneShot(choiceSelectEvent);
                            break;
                        case SpeechBubbleType.Option:
                            RuntimeManager.PlayOneShot(boxDownEvent);
                            break;
                    }
                }

                if (transform.localScale.x < 0.1f)
                {
                    Destroy(gameObject);
                }
            }
            else if (!string.IsNullOrWhiteSpace(fullText))
            {
                if (!dialogueView.waitingOnEvent)
                {
                    transform.localScale = Vector3.SmoothDamp(transform.localScale, finalSize * QuaroRaController.dialogueScaleFactor, ref velocity, 0.04f);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(Vector3.zero), 100 * Time.deltaTime);

                    if (!playedUp)
                    {
                        playedUp = true;
                        switch (speechBubbleType)
                        {
                            case SpeechBubbleType.Normal:
                                RuntimeManager.PlayOneShot(choiceUpEvent);
                                break;
                            case SpeechBubbleType.Option:
                                RuntimeManager.PlayOneShot(boxUpEvent);
                                break;
                        }
                    }

                    // With dialogueScaleFactor 1, the bubble damps toward 6. As soon as it passes
                    // 4.4 the target drops to 4, so it pops slightly large and settles back;
                    // finalSize is never raised again.
                    if (transform.localScale.x > 4.4 * QuaroRaController.dialogueScaleFactor)
                    {
                        finalSize = new Vector3(4, 4, 4) * QuaroRaController.dialogueScaleFactor;
                    }
                }
            }
            else
            {
                transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.zero, ref velocity, 0.04f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, finalRotation, 100 * Time.deltaTime);

                if (transform.localScale.x < 0.1f)
                {
                    transform.localScale = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Keeps the bubble on screen in a 1080-high reference space scaled by the canvas: x stays
        /// at least 220 × factor from each side edge, and y stays between 0 and 1080 − 330 ×
        /// factor. For example, at a 16:9 aspect with both factors at 1, x stays in [220, 1700] and
        /// y in [0, 750]. While either axis is clamped, bubblePoint is pulled to the bubble's
        /// origin; otherwise it eases back to its rest position.
        /// </summary>
        private void UpdatePosition()
        {
            Vector2 clampedPos;
            clampedPos.x = Mathf.Clamp(transform.position.x, 220 * QuaroRaController.dialogueScaleFactor * canvas.scaleFactor, (Camera.main.aspect * 1080 - 220 * QuaroRaController.dialogueScaleFactor) * canvas.scaleFactor);
            clampedPos.y = Mathf.Clamp(transform.position.y, 0 * canvas.scaleFactor, (1080 - 330 * QuaroRaController.dialogueScaleFactor) * canvas.scaleFactor);
            bool clampedX = clampedPos.x != transform.position.x;
            bool clampedY = clampedPos.y != transform.position.y;
            if (clampedX || clampedY)
            {
                bubblePoint.localPosition = Vector3.SmoothDamp(bubblePoint.localPosition, Vector3.zero, ref pointVel, 0.1f);
            }
            else
            {
                bubblePoint.localPosition = Vector3.SmoothDamp(bubblePoint.localPosition, pointLocalPos, ref pointVel, 0.1f);
            }
            transform.position = new Vector3(clampedPos.x, clampedPos.y, transform.position.z);
        }

        /// <summary>
        /// Each coroutine starts once per line, and SetLine clears the flags so the next frame
        /// restarts both. AnimateVertexColors starts first and calls ForceMeshUpdate before its
        /// first yield, so AnimateTextEffects copies an up-to-date mesh.
        /// </summary>
        private void UpdateNormalBubble()
        {
            if (!vertexColorsRunning)
            {
                vertexColorsRunning = true;
                StartCoroutine(AnimateVertexColors());
            }
            if (!textEffectsRunning)
            {
                textEffectsRunning = true;
                StartCoroutine(AnimateTextEffects());
            }

            optionUi.localScale = Vector3.zero;
            line.alignment = TextAlignmentOptions.Midline;

            if (finished)
            {
                // The finished arrow appears only for lines that wait on the player: not while
                // auto-advancing, in a cutscene, or waiting on an event.
                if (!autoAdvancing && !inCutscene && !dialogueView.waitingOnEvent)
                {
                    // 145,145 is a reference-space offset to the bubble's upper right, scaled to
                    // screen pixels by the canvas.
                    finishedArrow.position = transform.position + canvas.scaleFactor * new Vector3(145, 145);
                    finishedArrowAnimator.SetBool("visible", true);
                }
            }
            else
            {
                finishedArrow.localScale = Vector3.zero;
            }

            // If the view has dropped this bubble from its list, closing takes effect later in
            // this same LateUpdate.
            if (!dialogueView.speechBubbles.Contains(this))
            {
                closing = true;
            }
        }

        /// <summary>
        /// Runs every frame for option bubbles. It stops any typing coroutines and clears their
        /// flags so the text stays fully visible, then refreshes the arrows, the timer visibility
        /// and the shown option.
        /// </summary>
        private void UpdateOptionBubble()
        {
            finishedArrow.position = transform.position + canvas.scaleFactor * new Vector3(145, 145);
            finishedArrowAnimator.SetBool("visible", true);
            vertexColorsRunning = false;
            textEffectsRunning = false;
            StopAllCoroutines();
            line.alpha = 255;

            // The arrows dim at the ends of the browsable range. For example, three timed options
            // give an optionCount of 2, so the next arrow goes inactive at index 1.
            bool arrowPrevInactive = optionDisplay == 0;
            arrowPrevText.alpha = arrowPrevInactive ? 0.05f : 1;
            arrowPrevAnimator.Play(arrowPrevInactive ? "Inactive" : "Active");

            bool arrowNextInactive = optionDisplay == optionCount - 1;
            arrowNextText.alpha = arrowNextInactive ? 0.05f : 1;
            arrowNextAnimator.Play(arrowNextInactive ? "Inactive" : "Active");

            optionUi.localScale = Vector3.one;
            timeLimitUi.localScale = optionsTimed ? Vector3.one : Vector3.zero;
            // fullText is refreshed from the selected option each frame. OptionsTransition copies
            // it into the text only when no slide is running or a slide-out has just finished, so
            // the old choice stays visible while it slides away.
            fullText = options[optionDisplay];
            line.alignment = TextAlignmentOptions.Midline;
            OptionsTransition();

            // The bubble closes once the view's optionBubble refers to some other bubble or to
            // none.
            if (dialogueView.optionBubble != this)
            {
                closing = true;
            }
        }

        /// <summary>
        /// Loads a new line: it stops both coroutines, clears finished, blanks and hides the text,
        /// and rebuilds effectsList. LateUpdate then restarts the coroutines.
        /// </summary>
        public void SetLine(LocalizedLine localizedLine)
        {
            StopAllCoroutines();
            finished = false;
            ResetTextEffects();
            vertexColorsRunning = false;
            textEffectsRunning = false;
            fullText = localizedLine.TextWithoutCharacterName.Text;
            line.text = fullText;
            if (finishedArrowAnimator != null)
            {
                finishedArrowAnimator.SetBool("visible", false);
            }
            effectsList.Clear();
            // Length of the character-name prefix, handed to every parser along with its
            // attribute. For example, a 10-character line whose text without the name is 6
            // characters gives 4.
            int markupOffset = localizedLine.Text.Text.Length - localizedLine.TextWithoutCharacterName.Text.Length;
            foreach (var attr in localizedLine.Text.Attributes)
            {
                // The character attribute marks the speaker name and carries no effect.
                if (attr.Name == "character") { continue; }
                if (attributeParsers.TryGetValue(attr.Name, out var parser))
                {
                    // A sidebyside at position 0 is not stored. Instead the view is told to place
                    // the next bubble beside this one, and ForceNext is called immediately. Later
                    // sidebyside positions are added to the list and handled while typing.
                    if(attr.Name == "sidebyside")
                    {
                        var ev = SideBySideEffect.Parse(markupOffset, attr);
                        if(ev.start==0)
                        {
                            Debug.Log("Early sidebyside detected");
                            dialogueView.nextSpeechBubbleSideBySide = true;
                            dialogueView.ForceNext();
                            continue;
                        }
                    }
                    effectsList.Add(parser(markupOffset, attr));
                }
                else
                {
                    Debug.LogError($"No parser found for markup attribute '{attr.Name}'");
                }
            }
        }

        /// <summary>
        /// Skips the typing. The first call while text is still appearing sets finished, which cuts
        /// pauses short and lets AnimateVertexColors reveal the rest in one frame. It returns
        /// whether the line is complete, so it returns false without effect while the view waits on
        /// an event or auto-advances an unfinished line.
        /// </summary>
        public bool Next()
        {
            if (!dialogueView.waitingOnEvent && !autoAdvancing && !finished)
            {
                finished = true;
                RuntimeManager.PlayOneShot(textSkipEvent);
            }
            return finished;
        }

        /// <summary>
        /// Marks the bubble as closing; LateUpdate shrinks it and destroys it once its scale drops
        /// below 0.1.
        /// </summary>
        public void Kill()
        {
            closing = true;
        }

        /// <summary>
        /// progress runs from 0 to 1, and the bar's x scale is the remainder, so 0.25 leaves 0.75.
        /// The call does nothing when no progress bar is assigned.
        /// </summary>
        public void SetTimeLimitProgress(float progress)
        {
            if (timeLimitProgress != null)
            {
                timeLimitProgress.localScale = new Vector2(1 - progress, 1);
            }
        }

        /// <summary>
        /// Slides option text between the three points recorded in Start. Direction 1 damps toward
        /// textLeft; within 2 units of it, the switch sound plays, the new fullText is swapped in,
        /// the text snaps to textRight and direction resets. The next frame's centre branch then
        /// slides the new text in from the right. Direction -1 mirrors this.
        /// </summary>
        void OptionsTransition()
        {
            if (direction == 1) // switch left
            {
                line.transform.localPosition = Vector3.SmoothDamp(line.transform.localPosition, textLeft, ref transVel, 0.03f);
                if (line.transform.localPosition.x < textLeft.x + 2f)
                {
                    RuntimeManager.PlayOneShot(choiceSwitchEvent);
                    line.text = fullText;
                    direction = 0;
                    line.transform.localPosition = textRight;
                }
            }
            else if (direction == -1) // switch right
            {
                line.transform.localPosition = Vector3.SmoothDamp(line.transform.localPosition, textRight, ref transVel, 0.03f);
                if (line.transform.localPosition.x > textRight.x - 2f)
                {
                    RuntimeManager.PlayOneShot(choiceSwitchEvent);
                    line.text = fullText;
                    direction = 0;
                    line.transform.localPosition = textLeft;
                }
            }
            else // do nothing
            {
                line.transform.localPosition = Vector3.SmoothDamp(line.transform.localPosition, textCenter, ref transVel, 0.03f);
                line.text = fullText;
            }
        }

        /// <summary>
        /// Blanks the text and restores full speed before a new line starts typing.
        /// </summary>
        private void ResetTextEffects()
        {
            line.text = "";
            fadeInSpeedFactor = 1f;
            line.alpha = 0f;
            currentCharacter = 0;
        }

        /// <summary>
        /// Reveals the line by raising each character's vertex alpha, relying on the mesh being
        /// rebuilt with alpha 0 after ResetTextEffects. Each outer pass turns the accumulated
        /// fadeInSpeed into whole character steps and processes that many indices from
        /// startingCharacterIndex, firing effects as typing reaches them. Spaces and other
        /// invisible characters use up a step too. The coroutine ends, with finished set, once the
        /// last character is processed.
        /// </summary>
        IEnumerator AnimateVertexColors()
        {
            line.ForceMeshUpdate();
            TMP_TextInfo textInfo = line.textInfo;
            int startingCharacterIndex = 0;
            int tempCurrentCharacter = 0;
            int soundOther = 0;
            int effectIndex = 0;
            float pauseTimer = 0;
            var rangedEffects = new HashSet<EffectBase>();
            var fadeInSpeedStack = new Stack<float>();

            currentCharacter = 0;
            fadeInCounter = 0;
            bool reachedLastChar = false;

            while (!reachedLastChar)
            {
                // Fractional progress carries over between passes. At 0.42 per frame, the first
                // two passes process nothing; the third reaches 1.26, processes one character and
                // keeps 0.26.
                fadeInCounter += fadeInSpeed;
                // Determine how many characters can be shown per cycle update
                int fadeInSteps = Mathf.FloorToInt(fadeInCounter);
                fadeInCounter -= fadeInSteps;

                int endingCharacterIndex = currentCharacter + fadeInSteps;

                // Used to alter opacity of each character
                byte fadeSteps = 255;

                // With fadeSteps at 255, every processed visible character reaches full alpha at
                // once after clamping, so each step reveals exactly one character.
                for (int i = startingCharacterIndex; i < endingCharacterIndex; ++i)
                {
                    // Check if we've reached the last character and break out if so
                    if (i > textInfo.characterCount - 1)
                    {
                        // Past the last index, which happens when fadeInSteps overshoots the end,
                        // the whole text is forced visible and the outer loop is told to stop.
                        line.ForceMeshUpdate();
                        line.alpha = 255f;
                        finished = true;
                        reachedLastChar = true;
                    }

                    // Only the next effect in list order is checked, at most one per index, and it
                    // fires once the typing position has reached its start.
                    if (effectIndex < effectsList.Count)
                    {
                        EffectBase nextEffect = effectsList[effectIndex];
                        if (nextEffect.start <= startingCharacterIndex)
                        {
                            // do effect stuff
                            if (nextEffect is CameraShakeEffect cse)
                            {
                                CameraOperator.CameraShake(cse.amount);
                                // Amounts up to 3 play the small shake sound, and larger amounts
                                // play the large one.
                                if (cse.amount <= 3) RuntimeManager.PlayOneShot(smallScreenshakeEvent);
                                else RuntimeManager.PlayOneShot(largeScreenshakeEvent);
                            }
                            else if (nextEffect is PauseEffect pe)
                            {
                                // Waits pe.value seconds in 0.0167 s slices, ending early if Next
                                // sets finished.
                                for (pauseTimer = 0; pauseTimer < pe.value && !finished; pauseTimer += 0.0167f)
                                {
                                    yield return new WaitForSeconds(0.0167f); // 60 times per second adds just a little offset to the length of the pause.
                                }
                            }
                            else if (nextEffect is SpeedEffect spde)
                            {
                                // The current factor is saved so it can be restored when this
                                // speed range ends; nested ranges unwind in stack order.
                                fadeInSpeedStack.Push(fadeInSpeedFactor);
                                rangedEffects.Add(spde);
                                fadeInSpeedFactor = spde.value;
                            }
                            else if (nextEffect is SideBySideEffect)
                            {
                                // Mid-line sidebyside and interrupt both set view flags and call
                                // ForceNext; interrupt also sets nextSpeechBubbleInFront.
                                dialogueView.nextSpeechBubbleSideBySide = true;
                                dialogueView.ForceNext();
                            }
                            else if (nextEffect is InterruptEffect)
                            {
                                dialogueView.nextSpeechBubbleSideBySide = true;
                                dialogueView.nextSpeechBubbleInFront = true;
                                dialogueView.ForceNext();
                            }
                            effectIndex++;
                        }
                    }

                    // Skip characters that aren't visible
                    if (i < textInfo.characterInfo.Length && !textInfo.characterInfo[i].isVisible)
                    {
                        // Invisible characters are passed over without changing colors, but they
                        // still count toward this pass's steps.
                        startingCharacterIndex += 1;
                        tempCurrentCharacter += 1;
                    }
                    else
                    {
                        if (i >= 0 && i < textInfo.characterInfo.Length) // This is the text object's character index, which may not be displayed.
                        {
                            // Get the index of the material / sub text object used by this character.
                            int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

                            // Get the vertex colors of the mesh used by this character.
                            Color32[] vertexColors = textInfo.meshInfo[meshIndex].colors32;

                            // Get the index of the first vertex of this character.
                            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                            // Adding 255 and clamping always yields 255, so all four vertices of
                            // the character go fully opaque at once.
                            byte currentAlpha = (byte)Mathf.Clamp(vertexColors[vertexIndex].a + fadeSteps, 0, 255);

                            vertexColors[vertexIndex].a = currentAlpha;
                            vertexColors[vertexIndex + 1].a = currentAlpha;
                            vertexColors[vertexIndex + 2].a = currentAlpha;
                            vertexColors[vertexIndex + 3].a = currentAlpha;


                            if (currentAlpha == 255)
                            {
                                startingCharacterIndex += 1;
                                tempCurrentCharacter += 1;
                                // The regular text sound plays on every third character that
                                // becomes visible, and not at all after a skip.
                                if (soundOther == 2)
                                {
                                    if (!finished) RuntimeManager.PlayOneShot(textRegularEvent);
                                    soundOther = 0;
                                }
                                else
                                {
                                    soundOther += 1;
                                }
                                // After a character in extraPauseChars, typing waits briefly
                                // unless the line was skipped or this is the last character.
                                if(!finished && !reachedLastChar && extraPauseChars.Contains(textInfo.characterInfo[i].character)) 
                                    yield return new WaitForSeconds(0.09f/fadeInSpeedFactor);
                            }
                        }

                        // Check if we've reached the last character and break out if so
                        if (i >= textInfo.characterCount - 1)
                        {
                            line.ForceMeshUpdate();
                            line.alpha = 255f;
                            finished = true;
                            reachedLastChar = true;
                        }
                    }

                    // Speed ranges whose end falls within this pass restore the saved factor.
                    // Removal happens after the loop, because a HashSet cannot be changed while it
                    // is being enumerated.
                    var effectsToRemove = new HashSet<EffectBase>();

                    foreach (var effect in rangedEffects)
                    {
                        if (effect.end <= endingCharacterIndex)
                        {
                            if (effect is SpeedEffect)
                            {
                                fadeInSpeedFactor = fadeInSpeedStack.Pop();
                            }
                            effectsToRemove.Add(effect);
                        }
                    }

                    rangedEffects.RemoveWhere(effect => effectsToRemove.Contains(effect));

                }

                // Color changes are written to the mesh once per pass, after all of this pass's
                // characters have been processed.
                line.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                // currentCharacter tracks the revealed count, so the next pass starts its step
                // count from there.
                currentCharacter = tempCurrentCharacter;

                // Once finished, for example after Next, the loop no longer yields, so the
                // remaining text is processed within the current frame.
                if (!finished)
                    yield return null;
            }
        }

        /// <summary>
        /// Animates shake and wave every frame by offsetting each affected visible character's four
        /// vertices from a copy of the mesh taken when the coroutine starts, so offsets never
        /// accumulate. It runs until StopAllCoroutines is called in SetLine or UpdateOptionBubble,
        /// or until the object is destroyed.
        /// </summary>
        IEnumerator AnimateTextEffects()
        {

            TMP_TextInfo textInfo = line.textInfo;

            // Create our copy of the Mesh Info
            TMP_MeshInfo[] originalMeshInfo = textInfo.CopyMeshInfoVertexData();

            //Create an array of all the character effects using our factory method.
            CharacterEffectInfo[] charEffectsInfo = GetCharacterEffectsInfo(effectsList, textInfo.characterCount);

            float animationTimer = 0;


            while (true)
            {

                animationTimer += Time.deltaTime;

                int effectIndex = 0;

                // Iterate over the characters and change their positions.
                for (int i = 0, visibleCount = textInfo.characterCount; i < textInfo.characterCount; i++)
                {
                    // The per-character table is built once at start from effectsList, so it
                    // matches the text present at that moment.
                    var charEffect = charEffectsInfo[i];

                    if (effectIndex < effectsList.Count && effectsList[effectIndex].start == i)
                    {
                        effectIndex++;
                    }

                    TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

                    // Only change the vertex data of visible characters
                    if (charInfo.isVisible)
                    {
                        // Characters outside every shake and wave range keep the vertex positions
                        // the mesh already has.
                        if (charEffect.shakeAmount != 0 || charEffect.waveAmount != 0)
                        {

                            Vector3 shakeOffset = charEffect.GetShakeOffset();
                            Vector3 waveOffset = charEffect.GetWaveOffset(animationTimer, i);

                            int materialIndex = charInfo.materialReferenceIndex;
                            int vertexIndex = charInfo.vertexIndex;

                            Vector3[] sourceVertices = originalMeshInfo[materialIndex].vertices;
                            Vector3[] destinationVertices = textInfo.meshInfo[materialIndex].vertices;

                            destinationVertices[vertexIndex + 0] = sourceVertices[vertexIndex + 0] + shakeOffset + waveOffset;
                            destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] + shakeOffset + waveOffset;
                            destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] + shakeOffset + waveOffset;
                            destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] + shakeOffset + waveOffset;

                        }
                    }
                }

                // Push changes into meshes
                for (int i = 0; i < textInfo.meshInfo.Length; i++)
                {
                    // Every sub-mesh is pushed back to the text each frame, whether or not any
                    // character moved.
                    textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                    line.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Builds one effect snapshot per character by walking the indices in order. At each index
        /// it first ends ranges whose end equals the index, restoring the enclosing range's values
        /// from the stack, and then starts effects whose start equals it. Only the top of each
        /// stack is checked for its end, so inner ranges must end no later than outer ones. The
        /// effect list is consumed in order, so effects are expected to be sorted by start. For
        /// example, shake 2 over [3,8) with shake 5 over [4,6) gives amounts 0,0,0,2,5,5,2,2, then
        /// 0.
        /// </summary>
        static CharacterEffectInfo[] GetCharacterEffectsInfo(List<EffectBase> effects, int characterCount)
        {
            int effectIndex = 0;

            // Use a stack to push shake effects and their end, to make that knowledge available to subsequent characters
            var shakeEffectStack = new Stack<ShakeEffect>();

            // Use a stack to push wave effects and their end, to make that knowledge available to subsequent characters
            var waveEffectStack = new Stack<WaveEffect>();

            var effectInfoArray = new CharacterEffectInfo[characterCount];

            var currentEffectInfo = new CharacterEffectInfo
            {
                shakeAmount = 0,
                waveAmount = 0,
                waveSpeed = 1f
            };

            for (int i = 0; i < characterCount; i++)
            {
                while (shakeEffectStack.Count > 0 && shakeEffectStack.Peek().end == i)
                {
                    shakeEffectStack.Pop();

                    if (shakeEffectStack.Count > 0)
                        currentEffectInfo.shakeAmount = shakeEffectStack.Peek().amount;
                    else
                        currentEffectInfo.shakeAmount = 0;
                }

                // Without an enclosing wave, the speed falls back to 1.
                while (waveEffectStack.Count > 0 && waveEffectStack.Peek().end == i)
                {
                    waveEffectStack.Pop();

                    if (waveEffectStack.Count > 0)
                    {
                        currentEffectInfo.waveAmount = waveEffectStack.Peek().amount;
                        currentEffectInfo.waveSpeed = waveEffectStack.Peek().speed;
                    }
                    else
                    {
                        currentEffectInfo.waveAmount = 0;
                        currentEffectInfo.waveSpeed = 1f;
                    }
                }

                // Several effects may start at the same index, and a later one in the list
                // overrides the earlier one's values. Effects that are neither shake nor wave are
                // stepped past.
                while (effectIndex < effects.Count && effects[effectIndex].start == i)
                {
                    var nextEffect = effects[effectIndex];

                    if (nextEffect is ShakeEffect she)
                    {
                        currentEffectInfo.shakeAmount = she.amount;
                        shakeEffectStack.Push(she);
                    }
                    else if (nextEffect is WaveEffect whe)
                    {
                        currentEffectInfo.waveAmount = whe.amount;
                        currentEffectInfo.waveSpeed = whe.speed;
                        waveEffectStack.Push(whe);
                    }

                    ++effectIndex;
                }

                effectInfoArray[i] = currentEffectInfo;
            }

            return effectInfoArray;
        }
    }
}
