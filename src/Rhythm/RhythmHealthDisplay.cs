/*
 * Drives the health HUD from controller.song.health every frame. It writes the number, sizes the
 * front bar and scrubs the heartbreak animation to match. A back bar trails the front one after a
 * pause, and a timer makes the low-health notice grow in and shrink out through TextAnim. Update
 * runs these three steps in that order, so the back bar always compares against the front scale
 * set in the same frame. ForceUpdate does the same work but snaps the back bar instead of letting
 * it trail.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Rhythm
{

    public class RhythmHealthDisplay : MonoBehaviour
    {
        public Image topHealthBar;
        public Image backHealthBar;
        /// <summary>
        /// Seconds of unscaled time the back bar waits after the front bar changes before it starts
        /// catching up.
        /// </summary>
        public float backHealthBarDelay = 0.5f;
        public TextMeshProUGUI healthCounter;
        public TextMeshProUGUI lowHealthNotice;
        public string lowHealthString;
        public Animator heartbreak;

        /// <summary>
        /// Looked up by type in Start; every health read in this class goes through it.
        /// </summary>
        RhythmController controller;

        /// <summary>
        /// SmoothDamp velocity for the back bar, carried from frame to frame.
        /// </summary>
        Vector3 backHealthBarVel;

        bool lowHealth;
        /// <summary>
        /// Time left before the back bar moves; reset to backHealthBarDelay whenever both bars
        /// match.
        /// </summary>
        float delay;

        /// <summary>
        /// Rises from 0 to about 0.12 s while health is low and falls back to 0 after it recovers;
        /// TextAnim turns it into a reveal stage.
        /// </summary>
        float lowHealthTimer;

        // Start is called before the first frame update
        void Start()
        {
            controller = FindObjectOfType<RhythmController>();
        }

        // Update is called once per frame
        void Update()
        {
            SetTextAndScale();
            DelayBackHealthBar();
            CheckLowHealth();
        }

        public void ForceUpdate()
        {
            SetTextAndScale();
            // Copying the front scale makes both bars equal, so the next DelayBackHealthBar resets
            // the delay instead of animating.
            backHealthBar.transform.localScale = topHealthBar.transform.localScale;
            CheckLowHealth();
        }

        /// <summary>
        /// Sets all necessary indicators based on the current health
        /// </summary>
        void SetTextAndScale()
        {
            healthCounter.text = controller.song.health.ToString();
            // Width is the part of health above 10 divided by 100, plus 0.1 for any nonzero
            // health, so small health still shows a sliver. Health 50 gives 0.4 + 0.1 = 0.5,
            // health 5 gives 0 + 0.1 = 0.1, health 100 gives 1.0, and only exactly 0 gives an
            // empty bar.
            topHealthBar.transform.localScale = new Vector3((controller.song.health > 10f ? controller.song.health - 10f : 0f) / 100f + (controller.song.health != 0f ? 0.1f : 0f), 1f, 1f);

            // Holds the animation at a normalized time that rises as health falls: health 50 gives
            // 1 - 0.5 - 0.1 = 0.4, and health 0 gives 1, the last frame.
            heartbreak.Play("HeartbeatHeartbreak", 0, 1f - controller.song.health * 0.01f - (controller.song.health != 0f ? 0.1f : 0f));
        }

        /// <summary>
        /// Applies a delay before the back health bar changes
        /// </summary>
        void DelayBackHealthBar()
        {
            // Exact Vector3 equality; while the bars match the delay keeps being reset, so every
            // fresh change waits the full delay.
            if (topHealthBar.transform.localScale == backHealthBar.transform.localScale)
            {
                delay = backHealthBarDelay;
            }
            else
            {
                if (delay <= 0f)
                {
                    // Eases with a 0.1 s smoothing time; once the back bar lands exactly on the
                    // front scale, the equality check above resets the delay.
                    backHealthBar.transform.localScale = Vector3.SmoothDamp(backHealthBar.transform.localScale, topHealthBar.transform.localScale, ref backHealthBarVel, 0.1f);
                }
                else
                {
                    // Counted in unscaled time so the wait keeps running while Time.timeScale is
                    // 0.
                    delay -= Time.unscaledDeltaTime;
                }
            }
        }

        /// <summary>
        /// Dictates the text notice animation that appears upon low health
        /// </summary>
        void CheckLowHealth()
        {
            // Health at or below 40 counts as low.
            if (controller.song.health <= 40f)
            {
                if (!lowHealth)
                { 
                    // Entering low health restarts the grow-in from 0.
                    lowHealth = true;
                    lowHealthTimer = 0f;
                }

                // Adds unscaled frame time until the timer reaches 0.12; the last step can
                // overshoot a little, which still selects the full-text stage.
                lowHealthTimer += lowHealthTimer < 0.12f ? Time.unscaledDeltaTime : 0f;
            }
            else
            {
                if (lowHealth)
                {
                    lowHealth = false;
                    // Leaving low health starts the shrink-out from the full-text stage.
                    lowHealthTimer = 0.12f;
                }

                // Counts down toward 0 and may end slightly below it, which TextAnim treats as the
                // empty stage.
                lowHealthTimer -= lowHealthTimer > 0f ? Time.unscaledDeltaTime : 0f;
            }

            TextAnim(lowHealthTimer, ref lowHealthNotice, lowHealthString);
        }
        /// <summary>
        /// Builds the notice for a given timer: the timer picks one of seven stages, each showing
        /// some quarters of lowHealthString with TextMeshPro size tags enlarging the part at the
        /// moving edge. The quarter cut points are f1 to f4; for a 12-character string they are 0,
        /// 3, 6 and 9. An empty string leaves the text untouched, and a timer below 0.017 sets
        /// empty text.
        /// </summary>
        public void TextAnim(float timer, ref TextMeshProUGUI text, string lowHealthString)
        {
            string str = "";

            float stringLength;
            if ((stringLength = lowHealthString.Length) != 0)
            {
                int f1 = 0;
                int f2 = (int)(stringLength * 0.25f);
                int f3 = (int)(stringLength * 0.50f);
                int f4 = (int)(stringLength * 0.75f);
                // Right-aligned text reveals from its right end, so the shown piece is a suffix
                // with the enlarged characters at its left edge; other alignments show a prefix
                // enlarged at its right edge.
                if (text.alignment == TextAlignmentOptions.Right)
                {
                    if (timer >= 0.112f)
                    {
                        str = lowHealthString.Substring(f1);
                    }
                    else if (timer >= 0.095f)
                    {
                        str = lowHealthString.Substring(f1);
                        // Tags are inserted from the highest index down, so each insert leaves the
                        // lower positions still pointing at the original characters.
                        str = str.Insert(f2, "<size=100%>");
                        str = str.Insert(f1, "<size=120%>");
                    }
                    else if (timer >= 0.068f)
                    {
                        str = lowHealthString.Substring(f1);
                        str = str.Insert(f3, "<size=100%>");
                        str = str.Insert(f2, "<size=120%>");
                        // For 12 characters this puts characters 0-2 at 200%, 3-5 at 120% and 6-11
                        // at 100%.
                        str = str.Insert(f1, "<size=200%>");
                    }
                    else if (timer >= 0.051f)
                    {
                        // Insert positions are relative to the suffix, not to lowHealthString: for
                        // 12 characters the suffix starts at character 3, and its first three
                        // characters go to 200%.
                        str = lowHealthString.Substring(f2);
                        str = str.Insert(f3, "<size=100%>");
                        str = str.Insert(f2, "<size=120%>");
                        str = str.Insert(f1, "<size=200%>");
                    }
                    else if (timer >= 0.034f)
                    {
                        str = lowHealthString.Substring(f3);
                        str = str.Insert(f2, "<size=120%>");
                        str = str.Insert(f1, "<size=200%>");
                    }
                    else if (timer >= 0.017f)
                    {
                        str = lowHealthString.Substring(f4);
                        str = str.Insert(f1, "<size=200%>");
                    }
                }
                else
                {
                    if (timer >= 0.112f)
                    {
                        str = lowHealthString.Substring(f1);
                    }
                    else if (timer >= 0.095f)
                    {
                        str = lowHealthString.Substring(f1);
                        str = str.Insert(f4, "<size=120%>");
                    }
                    else if (timer >= 0.068f)
                    {
                        str = lowHealthString.Substring(f1);
                        str = str.Insert(f4, "<size=200%>");
                        str = str.Insert(f3, "<size=120%>");
                    }
                    else if (timer >= 0.051f)
                    {
                        // Because f1 is 0, this takes the first f4 characters; the tags then put
                        // the last quarter of that prefix at 200%.
                        str = lowHealthString.Substring(f1, f4);
                        str = str.Insert(f3, "<size=200%>");
                        str = str.Insert(f2, "<size=120%>");
                    }
                    else if (timer >= 0.034f)
                    {
                        str = lowHealthString.Substring(f1, f3);
                        str = str.Insert(f2, "<size=200%>");
                        str = str.Insert(f1, "<size=120%>");
                    }
                    else if (timer >= 0.017f)
                    {
                        str = lowHealthString.Substring(f1, f2);
                        str = str.Insert(f1, "<size=200%>");
                    }
                }
                // Runs for every nonempty string, so a timer below the last stage clears the
                // notice.
                text.SetText(str);
            }
        }
    }

}
