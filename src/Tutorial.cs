/*
 * Runs a five-step input tutorial on unscaled time, so it keeps going while the game is paused.
 * tutorialPhase advances one step per stage. Phase 0 fades the character sprite in, phases 1 to 4
 * each fade in one prompt and wait for its button, and phase 5 fades everything out and loads the
 * main menu. Each accepted press plays a hit animation and sound and sets resetTimer. That timer
 * holds back the next prompt's fade and, once it runs out, sends the sprite back to its idle
 * animation. alpha and tmpColor are shared by every phase.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    int tutorialPhase = 0;

    /// <summary>
    /// Set on the first Update, which then returns, so the fades begin one frame after Start.
    /// </summary>
    bool waitAFrame = false;

    private Animator beat;
    private SpriteRenderer beatSprite;
    private TMPro.TextMeshPro right;
    private TMPro.TextMeshPro left;
    private TMPro.TextMeshPro topRight;
    private TMPro.TextMeshPro topLeft;
    /// <summary>
    /// White with zero alpha; the sprite and all four prompts start invisible.
    /// </summary>
    private Color32 transparent;

    float alpha = 0;
    float alphaVel;
    Color tmpColor;

    AudioSource hit;

    float resetTimer;

    private void Start()
    {
        // White; the fades change only its alpha, then copy it into whichever element is fading.
        tmpColor = new Color(1, 1, 1);
        transparent = new Color32(255, 255, 255, 0);
        beat = transform.Find("BeatSprite").GetComponent<Animator>();
        right = transform.Find("RightAttack").GetComponent<TMPro.TextMeshPro>();
        left = transform.Find("LeftAttack").GetComponent<TMPro.TextMeshPro>();
        topRight = transform.Find("RightAttack (1)").GetComponent<TMPro.TextMeshPro>();
        topLeft = transform.Find("LeftAttack (1)").GetComponent<TMPro.TextMeshPro>();
        beatSprite = beat.GetComponent<SpriteRenderer>();
        beatSprite.color = transparent;
        right.color = transparent;
        left.color = transparent;
        topRight.color = transparent;
        topLeft.color = transparent;
        hit = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // Counts down the 0.4 s set by each accepted press; after that the sprite is sent to its
        // idle state every frame.
        if (resetTimer > 0)
        {
            resetTimer -= Time.unscaledDeltaTime;
        }
        else
        {
            beat.Play("BeatCombatIdle");
        }

        if (!waitAFrame)
        {
            waitAFrame = true;
            return;
        }

        if (tutorialPhase == 0)
        {

            // Lerp by unscaledDeltaTime closes about 1.7% of the remaining gap per frame at 60
            // fps, so going from 0 to 0.9 takes about 137 frames, roughly 2.3 s.
            alpha = Mathf.Lerp(alpha, 1, Time.unscaledDeltaTime);
            tmpColor.a = alpha;
            beatSprite.color = tmpColor;

            // Snaps to opaque white, since the lerp only approaches 1.
            if (alpha >= 0.9)
            {
                beatSprite.color = Color.white;
                tutorialPhase++;
                alpha = 0;
            }
        }
        else if (tutorialPhase == 1)
        {

            //DISPLAY LEFT

            if (resetTimer <= 0)
            {
                // Held while resetTimer runs, so the prompt waits for the previous hit; at double
                // speed it reaches 0.9 in about 68 frames at 60 fps.
                alpha = Mathf.Lerp(alpha, 1, Time.unscaledDeltaTime * 2);
                tmpColor.a = alpha;
                left.color = tmpColor;
            }


            // Input only counts once the prompt is nearly opaque; this phase also accepts a
            // nonzero raw axis of the same name, not only a fresh press.
            if ((Input.GetButtonDown("Middle Left") || Input.GetAxisRaw("Middle Left") != 0) && alpha > 0.9f)
            {
                left.color = Color.white;
                // Flipped for left-side prompts and unflipped for right-side ones.
                beatSprite.flipX = true;
                beat.Play("BeatCombatMid1", 0, 0);
                tutorialPhase++;
                resetTimer = 0.4f;
                alpha = 0;
                hit.Play();
            }
        }
        else if (tutorialPhase == 2)
        {

            //DISPLAY RIGHT

            if (resetTimer <= 0)
            {
                alpha = Mathf.Lerp(alpha, 1, Time.unscaledDeltaTime * 2);
                tmpColor.a = alpha;
                right.color = tmpColor;
            }


            if (Input.GetButtonDown("Middle Right") && alpha > 0.9f)
            {
                right.color = Color.white;
                beatSprite.flipX = false;
                beat.Play("BeatCombatMid1", 0, 0);
                tutorialPhase++;
                resetTimer = 0.4f;
                alpha = 0;
                hit.Play();
            }
        }
        else if (tutorialPhase == 3)
        {

            //DISPLAY LEFT

            if (resetTimer <= 0)
            {
                alpha = Mathf.Lerp(alpha, 1, Time.unscaledDeltaTime * 2);
                tmpColor.a = alpha;
                topLeft.color = tmpColor;
            }
            if (Input.GetButtonDown("Top Left") && alpha > 0.9f)
            {
                topLeft.color = Color.white;
                beatSprite.flipX = true;
                beat.Play("BeatCombatMid2", 0, 0);
                tutorialPhase++;
                resetTimer = 0.4f;
                alpha = 0;
                hit.Play();
            }
        }
        else if (tutorialPhase == 4)
        {

            //DISPLAY RIGHT

            if (resetTimer <= 0)
            {
                alpha = Mathf.Lerp(alpha, 1, Time.unscaledDeltaTime * 2);
                tmpColor.a = alpha;
                topRight.color = tmpColor;
            }

            // Unlike phases 0 to 3, alpha is not reset here, so phase 5 fades down from above 0.9.
            if (Input.GetButtonDown("Top Right") && alpha > 0.9f)
            {
                topRight.color = Color.white;
                beatSprite.flipX = false;
                beat.Play("BeatCombatMid2", 0, 0);
                tutorialPhase++;
                resetTimer = 0.4f;
                hit.Play();

            }
        }
        else if (tutorialPhase == 5)
        {

            if (resetTimer <= 0)
            {
                // Starts only after the last hit's 0.4 s; at double speed alpha goes from 0.9 to
                // under 0.05 in about 85 frames at 60 fps.
                alpha = Mathf.Lerp(alpha, 0, Time.unscaledDeltaTime * 2);
                tmpColor.a = alpha;
                // One alpha drives every element, so they all fade out together.
                left.color = tmpColor;
                right.color = tmpColor;
                beatSprite.color = tmpColor;
                topRight.color = tmpColor;
                topLeft.color = tmpColor;
            }

            if (alpha < 0.05f)
            {
                // Triggered below 0.05 because the lerp never reaches 0 exactly.
                LevelManager.LoadLevel("DEMO_MainMenu", 0, true, false);
            }
        }
    }
}
