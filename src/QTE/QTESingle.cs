/*
 * Runs one quick-time event, either a button mash or a timed press chosen by type, reading input
 * from Rewired player 0. QTEControl enables the group holding this component, and OnEnable resets
 * all state so each activation is a fresh attempt. Update handles input, while LateUpdate handles
 * the scale easing and colour fades. A result is decided once per activation and published through
 * SetpieceAnimTrackToggle.IsSuccess and QTEControl's success or failure event.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.Events;
using TMPro;

namespace QTE
{
    public class QTESingle : MonoBehaviour
    {
        #region Serialized
        public Type type;

        public TMP_Text mainText;
        public TMP_Text backText;

        public List<TMP_Text> textList = new();

        /// <summary>
        /// Captured in Start and restored in OnEnable, so mash size bumps from one attempt do not
        /// carry into the next.
        /// </summary>
        private Vector3 mainScale;
        private Vector3 backScale;
        private Vector3 originalBackPos;

        #region Indicators
        public QTEIndicator indicator;
        public QTEIndicator readyIndicator;
        #endregion

        public int mashLimit;
        /// <summary>
        /// For mash type this is EntryDelay, the time the indicator's entry progress takes to reach
        /// 1.
        /// </summary>
        public float mashEntryDuration;
        private int mashCount = 0;
        [SerializeField]
        public UnityEvent mashOnPress;
        [SerializeField]
        public UnityEvent mashOnButton;
        [SerializeField]
        public UnityEvent mashNoButton;

        [SerializeField]
        public UnityEvent mashOnSuccess;
        [SerializeField]
        public UnityEvent mashOnFailure;

        /// <summary>
        /// pressDelay is the wait in seconds before the press is accepted; pressLeniency is how
        /// long the window then stays open.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float pressDelay;
        public float pressLeniency = 0.5f;
        

        #endregion

        #region Private
        private bool NoType => type == Type.none ? true : false;

        private Player player;

        /// <summary>
        /// -1 means not started: press sets it in OnEnable, mash on its first EntryAnim call.
        /// </summary>
        private float entryStart = -1;

        /// <summary>
        /// Null while undecided; once set, MashUpdate does nothing more this activation.
        /// </summary>
        private bool? mashSuccess;
        
        public void MashWindowOver() => mashWindowOver = true;
        private bool mashWindowOver;

        private float EntryDelay =>
            type == Type.press ? pressDelay :
            type == Type.mash ? mashEntryDuration : 0;
        /// <summary>
        /// With pressDelay 0.8 and 0.4 s since entry this gives 0.5; it reaches 1 when the press
        /// window opens.
        /// </summary>
        public float PressProgress => (Time.time - entryStart) / EntryDelay;
        /// <summary>
        /// Reaches 1 at the end of the window: with pressDelay 0.8 and pressLeniency 0.5, that is
        /// 1.3 s after entry.
        /// </summary>
        public float PressLate => (Time.time - entryStart) / (pressDelay + pressLeniency);

        private Color pressBackTransparent;

        private bool? pressSuccess;
        public bool PressSuccess => pressSuccess == null ? true : pressSuccess.Value;
        #endregion

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
            mainScale = mainText.transform.localScale;
            backScale = backText.transform.localScale;
            originalBackPos = backText.transform.position;

            // The back colour with alpha 0, the target of every fade-out; read in Start, so it
            // holds whatever QTEControl's statics were then.
            pressBackTransparent = QTEControl.backColor;
            pressBackTransparent.a = 0;
        }

        private void Update()
        {
            switch (type)
            {
                case Type.mash:
                    MashUpdate();
                    break;
                case Type.press:
                    PressUpdate();
                    break;
                default:
                    break;
            }
        }

        private void LateUpdate()
        {
            switch (type)
            {
                case Type.mash:
                    MashLateUpdate();
                    break;
                case Type.press:
                    PressLateUpdate();
                    break;
                default:
                    break;
            }
        }
        
        private void OnEnable()
        {
            entryStart = -1;
            pressSuccess = null;
            mashCount = 0;
            mashWindowOver = false;
            mashSuccess = null;
            // Every text except backText gets the main colour again, undoing the previous
            // attempt's result colours.
            foreach (var text in textList)
            {
                if (text == mainText)
                {
                    text.color = QTEControl.mainColor;
                }
                else if(text != backText)
                {
                    text.color = QTEControl.mainColor;
                }
            }
            
            if (type == Type.press)
            {
                var str = "<c>" + QTEControl.ButtonText + "</c>";
                
                foreach (var text in textList)
                {
                    text.text = str;
                }

                // Press timing starts here, so pressDelay counts from the moment the group is
                // enabled.
                entryStart = Time.time;
                backText.color = pressBackTransparent;
                
                if (indicator != null)
                {
                    // Brings back indicator targets that the last press result hid.
                    indicator.ToggleAll(true);
                }
            }
            else if(type == Type.mash)
            {
                // The first OnEnable runs before Start, when the saved scales are still zero, so
                // they are restored only once Start has captured them.
                if (mainScale.magnitude > 0)
                {
                    mainText.transform.localScale = mainScale;
                    backText.transform.localScale = backScale;
                }
                backText.color = QTEControl.backColor;
            }
        }

        private void OnDisable()
        {
            
        }

        /// <summary>
        /// Runs before the result checks, so the indicator keeps receiving progress after a result,
        /// with values above 1 once the delay has passed.
        /// </summary>
        private void EntryAnim()
        {
            if (entryStart < 0)
            {
                entryStart = Time.time;
            }

            if (indicator != null)
            {
                indicator.Progress(PressProgress);
            }
        }

        #region Mash
        private void MashUpdate()
        {
            EntryAnim();


            // The window closing before mashLimit presses fails once; after any result the method
            // returns at once.
            if (mashSuccess == null)
            {
                if (mashWindowOver)
                {
                    mashSuccess = false;
                    SetpieceAnimTrackToggle.IsSuccess = false;
                    mashOnFailure.Invoke();
                    ReportState(false);
                    return;
                }
            }
            else
            {
                return;
            }
            

            foreach (var text in textList)
            {
                text.text = "MASH!";
            }

            // Each new press counts while under mashLimit and bumps the text sizes, which
            // MashLateUpdate eases back; with mashLimit 10 the tenth press succeeds.
            if (player.GetAnyButtonDown() && mashCount < mashLimit)
            {
                mashOnPress.Invoke();
                mainText.transform.localScale *= 1.2f;
                backText.transform.localScale *= 1.1f;
                mashCount++;

                if (mashCount >= mashLimit)
                {
                    mainText.color = Color.white;
                    backText.color = Color.white;

                    SetpieceAnimTrackToggle.IsSuccess = true;
                    mashOnSuccess.Invoke();
                    ReportState(true);
                    mashSuccess = true;
                }
            }
            
            // Until success, mashOnButton fires on frames where any button is held and
            // mashNoButton otherwise; after success only mashNoButton fires.
            if (mashCount < mashLimit)
            {
                if (player.GetAnyButton())
                {
                    mashOnButton.Invoke();
                }
                else
                {
                    mashNoButton.Invoke();
                }
            }
            else
            {
                mashNoButton.Invoke();
            }
        }

        private void MashLateUpdate()
        {
            if (mashSuccess == null)
            {
                if (mainText.transform.localScale != mainScale)
                {
                    // A factor of deltaTime × 1.5 closes about 2.5% of the gap per frame at 60
                    // fps, a gradual ease back.
                    mainText.transform.localScale = Vector3.Lerp(mainText.transform.localScale, mainScale, Time.deltaTime * 1.5f);
                }

                if (backText.transform.localScale != backScale)
                {
                    backText.transform.localScale = Vector3.Lerp(backText.transform.localScale, backScale, Time.deltaTime * 1.5f);
                }
            }
            else
            {
                // Success hides both texts at once; failure hides the main text and fades the back
                // text at QTEControl's fadeOutSpeed.
                if (mashSuccess.Value)
                {
                    mainText.color = pressBackTransparent;
                    backText.color = pressBackTransparent;
                    Debug.Log("mashSuccess");
                }
                else
                {
                    mainText.color = pressBackTransparent;
                    backText.color = Color.Lerp(backText.color, pressBackTransparent, Time.deltaTime * QTEControl.instance.fadeOutSpeed);
                    Debug.Log("!mashSuccess");
                }
            }
        }
        #endregion

        #region Press
        private void PressUpdate()
        {
            EntryAnim();

            if (pressSuccess != null)
            {
                return;
            }
            
            // From pressDelay on, the ready loop runs and holding the QTE button wins until
            // PressLate passes 1, after which the press fails. With pressDelay 0.8 and leniency
            // 0.5, the button at 1.0 s wins, and no press by 1.3 s loses.
            if (PressProgress >= 1)
            {
                readyIndicator.SetLoop(true);

                if (PressLate <= 1)
                {
                    
                    if (player.GetButton(QTEControl.Button))
                    {
                        SetPressState(true);
                        return;
                    }
                }
                else
                {
                    SetPressState(false);
                    return;
                }

            }

            // Any new button press that did not win fails: one before the window opens, or a
            // different button inside it.
            if (player.GetAnyButtonDown())
            {
                SetPressState(false);
                return;
            }
        }

        /// <summary>
        /// Runs once per activation, since PressUpdate returns early once pressSuccess is set. It
        /// hides indicator targets not marked keepOnFail, stops the ready loop and publishes the
        /// result.
        /// </summary>
        void SetPressState(bool win)
        {
            if (win)
            {
                pressSuccess = true;
                mainText.color = Color.white;
                backText.color = Color.white;
            }
            else
            {
                pressSuccess = false;
                mainText.color = Color.red;
                backText.color = QTEControl.backColor;
            }

            if (indicator != null)
            {
                indicator.ToggleAll(false);
            }

            readyIndicator.SetLoop(false);

            SetpieceAnimTrackToggle.IsSuccess = win;

            Debug.Log("Press QTE win?: " + win);
            ReportState(win);
        }

        private void ReportState(bool win)
        {
            if (win)
            {
                QTEControl.instance.success.Invoke();
            }
            else
            {
                QTEControl.instance.failure.Invoke();
            }
        }

        private void PressLateUpdate()
        {
            if (pressSuccess == null)
            {
                // The Lerp factor is PressProgress, which reaches 1 at pressDelay, so the back
                // text is fully the back colour when the press opens.
                backText.color = Color.Lerp(backText.color, QTEControl.backColor, PressProgress);
                return;
            }

            backText.color = pressBackTransparent;
            // After success all texts except the back text hide at once; after failure the main
            // text fades at fadeOutSpeed and the others hide.
            if (pressSuccess.Value)
            {
                foreach (var text in textList)
                {
                    if (text == mainText)
                    {
                        text.color = pressBackTransparent;
                    }
                    else if (text != backText)
                    {
                        text.color = pressBackTransparent;
                    }
                }
            }
            else if (!pressSuccess.Value)
            {
                foreach (var text in textList)
                {
                    if (text == mainText)
                    {
                        text.color = Color.Lerp(mainText.color, pressBackTransparent, Time.deltaTime * QTEControl.instance.fadeOutSpeed);
                    }
                    else if (text != backText)
                    {
                        text.color = pressBackTransparent;
                    }
                }
            }
        }
        #endregion
    }
}
