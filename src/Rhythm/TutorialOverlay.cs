/*
 * Shows a tutorial panel describing the notes that paused play. ShowTutorial picks a TutorialInfo
 * from how many notes there are and, for a single note, from its type, its height and, for double
 * notes, its stun state. ShowTutorialInfo puts that entry's sprite and prompt on screen, with
 * [LOW] and [TOP] replaced by markup. Visibility is handled apart: FadeTutorial and HideTutorial
 * only change alpha, so choosing content does not by itself show the panel.
 */
using Rewired;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Rhythm
{
    [System.Serializable]
    public struct TutorialInfo
    {
        /// <summary>
        /// Four sprite variants, by input device and by even or odd, plus the prompt text.
        /// </summary>
        public Sprite imageKeyboardEven;
        public Sprite imageKeyboardOdd;
        public Sprite imageGamepadEven;
        public Sprite imageGamepadOdd;
        public string prompt;

        public Sprite imageEven
        {
            get
            {
                // Any controller type other than Keyboard gets the gamepad sprite; the type is
                // read on each access, so it follows the device in use when the sprite is fetched.
                if (QuaroRaController.currentControllerType != ControllerType.Keyboard)
                {
                    return imageGamepadEven;
                }
                return imageKeyboardEven;
            }
        }
        public Sprite imageOdd
        {
            get
            {
                if (QuaroRaController.currentControllerType != ControllerType.Keyboard)
                {
                    return imageGamepadOdd;
                }
                return imageKeyboardOdd;
            }
        }

        /// <summary>
        /// even picks the even variant, otherwise the odd one.
        /// </summary>
        public Sprite GetImage(bool even)
        {
            if (even)
            {
                return imageEven;
            }
            return imageOdd;
        }
    }

    public class TutorialOverlay : MonoBehaviour
    {
        public RhythmController rhythm;

        public Image backgroundDisplay;
        public Image imageDisplay;
        public TextMeshProUGUI promptDisplay;

        public TutorialInfo defaultNoteTop;
        public TutorialInfo defaultNoteLow;
        public TutorialInfo twinNotes;
        public TutorialInfo holdNoteTop;
        public TutorialInfo holdNoteLow;
        public TutorialInfo dodgeNoteTop;
        public TutorialInfo dodgeNoteLow;
        public TutorialInfo doubleNoteTopToLow1;
        public TutorialInfo doubleNoteTopToLow2;
        public TutorialInfo doubleNoteLowToTop1;
        public TutorialInfo doubleNoteLowToTop2;
        public TutorialInfo freestyleNote;
        public TutorialInfo spamNote;
        public TutorialInfo missingInfo;

        /// <summary>
        /// One note is matched by type, two show twinNotes whatever they are, more than two show
        /// missingInfo, and an empty set changes nothing, leaving the previous content.
        /// </summary>
        public void ShowTutorial(HashSet<BaseNote> pauseNotes, bool even)
        {
            if (pauseNotes.Count == 1)
            {
                // With exactly one element, First returns it regardless of the set's ordering.
                BaseNote n = pauseNotes.First();
                switch (n.info.type)
                {
                    case NoteType.Default:
                        // A height other than Top or Low leaves the display unchanged; the hold,
                        // dodge and double cases behave the same way.
                        if (n.info.height == Height.Top)
                        {
                            ShowTutorialInfo(defaultNoteTop, even);
                        }
                        else if (n.info.height == Height.Low)
                        {
                            ShowTutorialInfo(defaultNoteLow, even);
                        }
                        break;

                    case NoteType.Hold:
                        if (n.info.height == Height.Top)
                        {
                            ShowTutorialInfo(holdNoteTop, even);
                        }
                        else if (n.info.height == Height.Low)
                        {
                            ShowTutorialInfo(holdNoteLow, even);
                        }
                        break;

                    case NoteType.Dodge:
                        if (n.info.height == Height.Top)
                        {
                            ShowTutorialInfo(dodgeNoteTop, even);
                        }
                        else if (n.info.height == Height.Low)
                        {
                            ShowTutorialInfo(dodgeNoteLow, even);
                        }
                        break;

                    case NoteType.Double:
                        // Double notes must be DoubleNote instances, since the as-cast result is
                        // used directly. An unstunned note gets the first entry for its height and
                        // a stunned one the second.
                        if (!(n as DoubleNote).isStunned)
                        {
                            if (n.info.height == Height.Top)
                            {
                                ShowTutorialInfo(doubleNoteTopToLow1, even);
                            }
                            else if (n.info.height == Height.Low)
                            {
                                ShowTutorialInfo(doubleNoteLowToTop1, even);
                            }
                        }
                        else
                        {
                            if (n.info.height == Height.Top)
                            {
                                ShowTutorialInfo(doubleNoteTopToLow2, even);
                            }
                            else if (n.info.height == Height.Low)
                            {
                                ShowTutorialInfo(doubleNoteLowToTop2, even);
                            }
                        }
                        break;

                    case NoteType.Freestyle:
                        ShowTutorialInfo(freestyleNote, even);
                        break;

                    case NoteType.Spam:
                        ShowTutorialInfo(spamNote, even);
                        break;

                    default:
                        // The note is passed as the log context, so selecting the warning in the
                        // Unity console highlights that object.
                        Debug.LogWarning("Missing tutorial info for note", n);
                        ShowTutorialInfo(missingInfo, even);
                        break;
                }
            }
            else if (pauseNotes.Count == 2)
            {
                ShowTutorialInfo(twinNotes, even);
            }
            else if (pauseNotes.Count > 2)
            {
                Debug.LogWarning("Missing tutorial info for more than two notes");
                ShowTutorialInfo(missingInfo, even);
            }
        }

        public void ShowTutorialInfo(TutorialInfo info, bool even)
        {

            string lowButton = "[...]";
            string topButton = "[...]";
            // Each placeholder becomes italic markup listing both names, such as Low and Low|2;
            // Replace is ordinal and case-sensitive, so [low] would stay as written.
            lowButton = "<i><c>Low</c> or <c>Low|2</c></i>";
            topButton = "<i><c>Top</c> or <c>Top|2</c></i>";
            // The sprite follows the device type at this moment; switching devices later does not
            // update a panel already shown.
            imageDisplay.sprite = info.GetImage(even);
            promptDisplay.text = info.prompt;
            promptDisplay.text = promptDisplay.text.Replace("[LOW]", lowButton);
            promptDisplay.text = promptDisplay.text.Replace("[TOP]", topButton);
        }

        public void FadeTutorial(float opacity)
        {
            // Only alpha changes; each element keeps its own colour.
            var backOriginal = backgroundDisplay.color;
            var imageOriginal = imageDisplay.color;
            var promptOriginal = promptDisplay.color;
            // The background tops out at 0.9 alpha and the image and text at 1, so opacity 0.5
            // gives 0.45 and 0.5.
            backgroundDisplay.color = new Color(backOriginal.r, backOriginal.g, backOriginal.b, 0.9f * opacity);
            imageDisplay.color = new Color(imageOriginal.r, imageOriginal.g, imageOriginal.b, 1 * opacity);
            promptDisplay.color = new Color(promptOriginal.r, promptOriginal.g, promptOriginal.b, 1 * opacity);
        }

        public void HideTutorial()
        {
            // Makes everything fully transparent; the objects stay active and keep their content.
            FadeTutorial(0);
        }
    }
}
