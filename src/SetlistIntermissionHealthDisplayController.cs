/*
 * Shows the setlist health during an intermission. Health is read from the shared progression, or
 * is 100 when there is none. Each frame a front bar is scaled to it, a heartbreak animation is
 * scrubbed to match, and a back bar catches up after a delay. Start builds six size-tagged
 * variants of the low-health notice. Update then steps through them with a timer that rises while
 * health is at or below 40 and falls back otherwise, so the notice types in and out.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Rhythm;

public class SetlistIntermissionHealthDisplayController : MonoBehaviour
{
    //Setup
    public SetlistIntermission intermission;

    [Header("UI")]
    public Image topHealthBar;
    public Image backHealthBar;
    /// <summary>
    /// Unscaled seconds the back bar waits after the front bar moves before it starts catching up.
    /// </summary>
    public float backHealthBarDelay = 0.5f;
    public TextMeshProUGUI healthCounter;
    public TextMeshProUGUI lowHealthNotice;
    public Animator heartbreak;

    /// <summary>
    /// Notice text; when empty, Start builds no variants and lowHealthStrings stays null.
    /// </summary>
    public string lowHealthString;

    //Functionality
    private int health;
    /// <summary>
    /// SmoothDamp velocity carried from frame to frame for the back bar.
    /// </summary>
    private Vector3 backHealthBarVel = Vector3.zero;
    private bool lowHealth = false;
    /// <summary>
    /// Countdown before the back bar moves; it is refilled only while both bars match, so a new hit
    /// during a catch-up does not restart the wait.
    /// </summary>
    private float delay = 0f;
    /// <summary>
    /// Kept roughly between 0 and 0.12 seconds; its value picks the notice frame.
    /// </summary>
    private float lowHealthTimer = 0f;
    /// <summary>
    /// -1 means the notice is blank; 0 to 5 index lowHealthStrings.
    /// </summary>
    private sbyte lowHealthStringFrame = -1;
    private string[] lowHealthStrings = null;

    private SetlistProgression progression;

    // Start is called before the first frame update
    void Start()
    {
        // If the progression is missing or of another type, health stays at 100 and Update never
        // changes it.
        progression = QuaroRaController.rhythmProgression as SetlistProgression;
        if (progression != null)
        {
            health = progression.health;
        }
        else
        {
            health = 100;
        }
        healthCounter.text = health.ToString();
        lowHealthStringFrame = -1;
        lowHealthNotice.SetText("", true);

        int lowHealthStringLength = lowHealthString.Length;
        if (lowHealthStringLength > 0)
        {
            int s00 = 0;
            // Quarter cut points, truncated; for a 12-character notice s25 = 3, s50 = 6, s75 = 9.
            int s25 = (int)(lowHealthStringLength * 0.25f);
            int s50 = (int)(lowHealthStringLength * 0.50f);
            int s75 = (int)(lowHealthStringLength * 0.75f);

            lowHealthStrings = new string[6];

            // Right-aligned notices reveal from the right end. Size tags have no closing tag, so
            // each one applies until the next. Tags go in from the highest index down, so earlier
            // insert points are not shifted. With 12 characters, frame 1 is the last 6 characters:
            // the first 3 at 200%, then 3 at 120%.
            if (lowHealthNotice.alignment == TextAlignmentOptions.Right)
            {

                lowHealthStrings[0] = lowHealthString.Substring(s75);
                lowHealthStrings[0] = lowHealthStrings[0].Insert(s00, "<size=200%>");

                lowHealthStrings[1] = lowHealthString.Substring(s50);
                lowHealthStrings[1] = lowHealthStrings[1].Insert(s25, "<size=120%>");
                lowHealthStrings[1] = lowHealthStrings[1].Insert(s00, "<size=200%>");

                lowHealthStrings[2] = lowHealthString.Substring(s25);
                lowHealthStrings[2] = lowHealthStrings[2].Insert(s50, "<size=100%>");
                lowHealthStrings[2] = lowHealthStrings[2].Insert(s25, "<size=120%>");
                lowHealthStrings[2] = lowHealthStrings[2].Insert(s00, "<size=200%>");

                lowHealthStrings[3] = lowHealthString;
                lowHealthStrings[3] = lowHealthStrings[3].Insert(s50, "<size=100%>");
                lowHealthStrings[3] = lowHealthStrings[3].Insert(s25, "<size=120%>");
                lowHealthStrings[3] = lowHealthStrings[3].Insert(s00, "<size=200%>");

                lowHealthStrings[4] = lowHealthString;
                lowHealthStrings[4] = lowHealthStrings[4].Insert(s25, "<size=100%>");
                lowHealthStrings[4] = lowHealthStrings[4].Insert(s00, "<size=120%>");

                lowHealthStrings[5] = lowHealthString;
            }
            else
            {
                // Left-aligned notices reveal from the left, with the newest quarter at 200% and
                // the quarter before it at 120%. With 12 characters, frame 1 shows characters 0–2
                // at 120% and 3–5 at 200%.
                lowHealthStrings[0] = lowHealthString.Substring(s00, s25);
                lowHealthStrings[0] = lowHealthStrings[0].Insert(s00, "<size=200%>");

                lowHealthStrings[1] = lowHealthString.Substring(s00, s50);
                lowHealthStrings[1] = lowHealthStrings[1].Insert(s25, "<size=200%>");
                lowHealthStrings[1] = lowHealthStrings[1].Insert(s00, "<size=120%>");

                lowHealthStrings[2] = lowHealthString.Substring(s00, s75);
                lowHealthStrings[2] = lowHealthStrings[2].Insert(s50, "<size=200%>");
                lowHealthStrings[2] = lowHealthStrings[2].Insert(s25, "<size=120%>");

                lowHealthStrings[3] = lowHealthString;
                lowHealthStrings[3] = lowHealthStrings[3].Insert(s75, "<size=200%>");
                lowHealthStrings[3] = lowHealthStrings[3].Insert(s50, "<size=120%>");

                lowHealthStrings[4] = lowHealthString;
                lowHealthStrings[4] = lowHealthStrings[4].Insert(s75, "<size=120%>");

                // The last frame in both layouts is the plain text at normal size.
                lowHealthStrings[5] = lowHealthString;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The counter text is rebuilt only when health actually changes.
        if (progression != null)
        {
            if (progression.health != health)
            {
                health = progression.health;
                healthCounter.text = health.ToString();
            }
        }

        // Health above 10 maps linearly, plus a 0.1 floor for any non-zero health. Health 50 gives
        // 0.4 + 0.1 = 0.5; any health from 1 to 10 gives 0.1; 0 gives 0.
        topHealthBar.transform.localScale = new Vector3((health > 10f ? health - 10f : 0f) / 100f + (health != 0 ? 0.1f : 0f), 1f, 1f);
        // Normalized clip time that rises as health falls: health 50 gives 1 − 0.5 − 0.1 = 0.4,
        // and 0 gives 1. The state is re-seeked to it every frame.
        float t = 1f - health * 0.01f - (health != 0 ? 0.1f : 0f);
        heartbreak.Play("HeartbeatHeartbreak", 0, t);
        // Unity's Vector3 == allows a tiny tolerance, so SmoothDamp settling close enough counts
        // as matching and rearms the delay.
        if (topHealthBar.transform.localScale == backHealthBar.transform.localScale)
        {
            delay = backHealthBarDelay;
        }
        else
        {
            if (delay <= 0f)
            {
                // Eases toward the front bar with a 0.1 s smooth time, once the delay has run out.
                backHealthBar.transform.localScale = Vector3.SmoothDamp(backHealthBar.transform.localScale, topHealthBar.transform.localScale, ref backHealthBarVel, 0.1f);
            }
            else
            {
                // Unscaled time keeps the delay running even if the time scale is changed.
                delay -= Time.unscaledDeltaTime;
            }
        }
        //low health text
        if (health <= 40)
        {
            // Entering low health restarts the timer at 0, so the notice types in from blank.
            if (lowHealth == false)
            {
                lowHealth = true;
                lowHealthTimer = 0f;
            }
            // The timer grows only until it reaches 0.12, so it stops about one frame past that.
            lowHealthTimer += lowHealthTimer < 0.12f ? Time.unscaledDeltaTime : 0f;
        }
        else
        {
            if (lowHealth == true)
            {
                lowHealth = false;
                // Leaving low health starts the timer at 0.12, so the notice steps back down
                // through the frames to blank.
                lowHealthTimer = 0.12f;
            }
            lowHealthTimer -= lowHealthTimer > 0f ? Time.unscaledDeltaTime : 0f;
        }

        sbyte oldLowHealthStringFrame = lowHealthStringFrame;

        // Frames 0–3 start at 17 ms steps, then frame 4 at 0.095 s and frame 5 at 0.112 s. For
        // example, a timer of 0.06 passes 0.051 but not 0.068, so it selects frame 2.
        if (lowHealthTimer >= 0.112f)
            lowHealthStringFrame = 5;
        else if (lowHealthTimer >= 0.095f)
            lowHealthStringFrame = 4;
        else if (lowHealthTimer >= 0.017f * 4)
            lowHealthStringFrame = 3;
        else if (lowHealthTimer >= 0.017f * 3)
            lowHealthStringFrame = 2;
        else if (lowHealthTimer >= 0.017f * 2)
            lowHealthStringFrame = 1;
        else if (lowHealthTimer >= 0.017f)
            lowHealthStringFrame = 0;
        else
            lowHealthStringFrame = -1;

        // SetText runs only when the frame index changes, not every frame.
        if (lowHealthStringFrame != oldLowHealthStringFrame)
        {
            if (lowHealthStringFrame < 0)
                lowHealthNotice.SetText("", true);
            else
                lowHealthNotice.SetText(lowHealthStrings[lowHealthStringFrame], true);
        }
    }
}
