/*
 * Counts each hit's accuracy tier on the song and flashes its rating in one of three background
 * text rows, chosen by the lane's height. Display sets the row's text, full opacity and a
 * fadeDelay countdown. Update counts each timer down and then fades that row out. Every frame,
 * TextAnim rebuilds each row's text from the time since its flash, revealing it in size-tagged
 * slices over about a tenth of a second.
 */
using TMPro;
using UnityEngine;

namespace Rhythm
{
    public class BackgroundAccuracyDisplayboard : MonoBehaviour
    {
        /// <summary>
        /// Last rating text for each row. Each is empty until the first Display, and TextAnim
        /// leaves an empty row's text untouched.
        /// </summary>
        string topScore = "";
        string midScore = "";
        string lowScore = "";

        public TextMeshProUGUI top, mid, low;
        public RhythmController controller;
        /// <summary>
        /// Seconds a rating stays at full opacity before it starts to fade.
        /// </summary>
        [Range(0.5f, 2f)]
        public float fadeDelay;

        public Color[] grad5 = new Color[2];
        public Color[] grad4 = new Color[2];
        public Color[] grad3 = new Color[2];
        public Color[] grad2 = new Color[2];
        public Color[] grad1 = new Color[2];
        public Color[] grad0 = new Color[2];

        /// <summary>
        /// The six inspector pairs, copied by tier 0 to 5 in Start, because Unity's inspector does
        /// not serialize two-dimensional arrays.
        /// </summary>
        public Color[,] grads = new Color[6,2];

        private void Start()
        {
            grads[0, 0] = grad0[0];
            grads[0, 1] = grad0[1];

            grads[1, 0] = grad1[0];
            grads[1, 1] = grad1[1];

            grads[2, 0] = grad2[0];
            grads[2, 1] = grad2[1];

            grads[3, 0] = grad3[0];
            grads[3, 1] = grad3[1];

            grads[4, 0] = grad4[0];
            grads[4, 1] = grad4[1];

            grads[5, 0] = grad5[0];
            grads[5, 1] = grad5[1];
        }

        float topTimer;
        Side topSide;
        float midTimer;
        Side midSide;
        float lowTimer;
        Side lowSide;

        /// <summary>
        /// A row's timer counts down to zero, then its alpha falls by 5 per second, so a fully
        /// opaque row fades out in 0.2 s.
        /// </summary>
        void Update()
        {
            if (topTimer <= 0f)
                top.alpha = Mathf.MoveTowards(top.alpha, 0f, 5f * Time.deltaTime);
            else
                topTimer -= Time.deltaTime;

            if (midTimer <= 0f)
                mid.alpha = Mathf.MoveTowards(mid.alpha, 0f, 5f * Time.deltaTime);
            else
                midTimer -= Time.deltaTime;

            if (lowTimer <= 0f)
                low.alpha = Mathf.MoveTowards(low.alpha, 0f, 5f * Time.deltaTime);
            else
                lowTimer -= Time.deltaTime;

            // Runs every frame, including after a timer expires. At that point the elapsed time is
            // at least fadeDelay, so the full plain text is set.
            TextAnim(topTimer, ref top, topScore);
            TextAnim(midTimer, ref mid, midScore);
            TextAnim(lowTimer, ref low, lowScore);
        }

        /// <summary>
        /// Records the hit on the song's counters, then shows its rating on the row for the lane's
        /// height.
        /// </summary>
        public void Display(AttackInfo attack, Score score)
        {
            // Tier 0 is a miss and 5 is perfect. Any other value is not counted, but it is still
            // displayed below.
            switch (attack.GetAccuracyTier(score))
            {
                case 0:
                    controller.song.missCount++;
                    break;
                case 1:
                    controller.song.barelyCount++;
                    break;
                case 2:
                    controller.song.okCount++;
                    break;
                case 3:
                    controller.song.goodCount++;
                    break;
                case 4:
                    controller.song.greatCount++;
                    break;
                case 5:
                    controller.song.perfectCount++;
                    break;
            }

            // Low and Top lanes each have their own row; any other height uses the middle row.
            switch (attack.lane.height)
            {
                case Height.Low:
                    // A PERFECT rating is shown as NICE, while the counters above still record it
                    // as perfect.
                    lowScore = attack.GetTierText(score) == "PERFECT" ? "NICE" : attack.GetTierText(score);
                    low.alpha = 1f;
                    lowTimer = fadeDelay;
                    lowSide = attack.lane.side;
                    SetGradient(attack.GetAccuracyTier(score), low);
                    // Resets and then tilts the whole board, not just this row. Random.Range with
                    // ints returns -2 to 1, so the tilt is -2, -1, 0 or 1 degrees.
                    transform.rotation = Quaternion.identity;
                    transform.Rotate(new Vector3(0f, 0f, Random.Range(-2, 2)));
                    // Text sits on the side away from the lane: a left lane is right-aligned and
                    // any other side left-aligned, unless the camera is centred.
                    low.alignment = lowSide == Side.Left ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
                    if (controller.cameraIsCentered)
                    {
                        low.alignment = TextAlignmentOptions.Center;
                    }
                    break;
                case Height.Top:
                    topScore = attack.GetTierText(score) == "PERFECT" ? "NICE" : attack.GetTierText(score);
                    top.alpha = 1f;
                    topTimer = fadeDelay;
                    topSide = attack.lane.side;
                    SetGradient(attack.GetAccuracyTier(score), top);
                    transform.rotation = Quaternion.identity;
                    transform.Rotate(new Vector3(0f, 0f, Random.Range(-2, 2)));
                    top.alignment = topSide == Side.Left ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
                    if (controller.cameraIsCentered)
                    {
                        top.alignment = TextAlignmentOptions.Center;
                    }
                    break;
                default:
                    midScore = attack.GetTierText(score) == "PERFECT" ? "NICE" : attack.GetTierText(score);
                    mid.alpha = 1f;
                    midTimer = fadeDelay;
                    midSide = attack.lane.side;
                    SetGradient(attack.GetAccuracyTier(score), mid);
                    transform.rotation = Quaternion.identity;
                    transform.Rotate(new Vector3(0f, 0f, Random.Range(-2, 2)));
                    mid.alignment = midSide == Side.Left ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
                    if (controller.cameraIsCentered)
                    {
                        mid.alignment = TextAlignmentOptions.Center;
                    }
                    break;
            }
        }

        private void SetGradient(int tier, TextMeshProUGUI text)
        {
        }

        /// <summary>
        /// time is the seconds since Display, that is fadeDelay minus the remaining timer. Before
        /// 0.017 s the row is blank. After that, roughly every 17 ms another quarter of the text
        /// appears, with the newest slice at 200% size and the one before it at 120%, until from
        /// 0.112 s the plain text shows. Right-aligned text is revealed from its end, other text
        /// from its start.
        /// </summary>
        public void TextAnim(float timer, ref TextMeshProUGUI text, string score)
        {
            float time = fadeDelay - timer;

            string setText = "";
            float length = score.Length;
            if (length == 0)
                return;

            // Example: GOOD has length 4, giving i1 1, i2 2 and i3 3. Right-aligned at 0.02 s this
            // is Substring(3), the letter D, shown at 200% size.
            int i0 = 0;
            int i1 = (int)(length * 0.25f);
            int i2 = (int)(length * 0.50f);
            int i3 = (int)(length * 0.75f);

            if (text.alignment == TextAlignmentOptions.Right)
            {
                if (time >= 0.112f)
                    setText = score.Substring(i0);
                else if (time >= 0.095f)
                {
                    setText = score.Substring(i0);
                    // Tags are inserted at the higher index first, so the later insert at a lower
                    // index does not shift the earlier position.
                    setText = setText.Insert(i1, "<size=100%>");
                    setText = setText.Insert(i0, "<size=120%>");
                }
                else if (time >= 0.068f)
                {
                    setText = score.Substring(i0);
                    setText = setText.Insert(i2, "<size=100%>");
                    setText = setText.Insert(i1, "<size=120%>");
                    setText = setText.Insert(i0, "<size=200%>");
                }
                else if (time >= 0.051f)
                {
                    setText = score.Substring(i1);
                    setText = setText.Insert(i2, "<size=100%>");
                    setText = setText.Insert(i1, "<size=120%>");
                    setText = setText.Insert(i0, "<size=200%>");
                }
                else if (time >= 0.034f)
                {
                    setText = score.Substring(i2);
                    setText = setText.Insert(i1, "<size=120%>");
                    setText = setText.Insert(i0, "<size=200%>");
                }
                else if (time >= 0.017f)
                {
                    setText = score.Substring(i3);
                    setText = setText.Insert(i0, "<size=200%>");
                }
            }
            else
            {
                if (time >= 0.112f)
                    setText = score.Substring(i0);
                else if (time >= 0.095f)
                {
                    setText = score.Substring(i0);
                    setText = setText.Insert(i3, "<size=120%>");
                }
                else if (time >= 0.068f)
                {
                    setText = score.Substring(i0);
                    setText = setText.Insert(i3, "<size=200%>");
                    setText = setText.Insert(i2, "<size=120%>");
                }
                else if (time >= 0.051f)
                {
                    // Substring's second argument is a length, which matches the end index here
                    // only because i0 is 0.
                    setText = score.Substring(i0, i3);
                    setText = setText.Insert(i2, "<size=200%>");
                    setText = setText.Insert(i1, "<size=120%>");
                }
                else if (time >= 0.034f)
                {
                    setText = score.Substring(i0, i2);
                    setText = setText.Insert(i1, "<size=200%>");
                    setText = setText.Insert(i0, "<size=120%>");
                }
                else if (time >= 0.017f)
                {
                    setText = score.Substring(i0, i1);
                    setText = setText.Insert(i0, "<size=200%>");
                }
            }
            text.SetText(setText, true);

        }

    }
}
