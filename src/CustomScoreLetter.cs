/*
 * Drives a grade-letter display. ApplyScoreLetter copies the chosen grade's textures and colors
 * into the letter material. PlayLetter restarts a coroutine chain that animates drawStep and
 * flatWhite, and LateUpdate pushes those shared fields into the letter, plus and how materials
 * every frame. The draw coroutine hands off to a white burst only for grades that use white.
 * ExecuteAlways lets OnValidate preview the letter in the editor, while scribble textures are only
 * assigned in play mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

[ExecuteAlways]
public class CustomScoreLetter : MonoBehaviour
{
    [SerializeField]
    GameObject letter;
    [SerializeField]
    ParticleSystem letterParticles;
    [SerializeField]
    GameObject plus;
    [SerializeField]
    UITransformWiggle3D plusWiggle;
    [SerializeField]
    GameObject scribbles;
    [SerializeField]
    GameObject how;

    /// <summary>
    /// Values 0 to 7 index letterGrades directly, so the list must follow this order; nothing is a
    /// default meaning keep the current score, as ApplyScoreLetter shows.
    /// </summary>
    public enum LetterIs { SPlus, S, A, B, C, D, how, F, nothing = 69}
    public LetterIs score;
    

    public bool showFlat;
    public bool showPlus;
    public float drawStep;
    public float flatWhite;

    [Serializable]
    public struct LetterValues
    {
        public float drawSeconds;
        public float whiteStartPercent;
        public float whiteDecay;
        public Color colorBG;
        public Color colorMainSparkle;
        public Texture scoreFlat;
        public Texture scoreOut;
        public Texture scoreIn;
        public Color colorOut;
        public Color colorDrop;
        public Color colorIn;
        public Vector2 dropShadowOffset;

        public bool usePlus;
        public Color plusColorBorder;
        public Color plusColorMain;
    }

    [Serializable]
    public struct ScribbleValues
    {
        public Texture fullColor;
        public Texture drawChannels;
        [Tooltip("Duration in Seconds")]
        public float durationRGB;
        public AnimationCurve animR;
        public AnimationCurve animG;
        public AnimationCurve animB;
        [Tooltip("Duration in Seconds")]
        public float durationFlash;
    }

    [Serializable]
    public class Grade
    {
        public string Name;
        public LetterValues values;
        public ScribbleValues scribble;

        /// <summary>
        /// Names each grade after its list position so the inspector shows which enum value it
        /// serves: index 6 is "how?", and 7 or any higher index falls to "F".
        /// </summary>
        public void Validate(int index)
        {
            switch (index) {
                case 0:
                    Name = "S+";
                    break;
                case 1:
                    Name = "S";
                    break;
                case 2:
                    Name = "A";
                    break;
                case 3:
                    Name = "B";
                    break;
                case 4:
                    Name = "C";
                    break;
                case 5:
                    Name = "D";
                    break;
                case 6:
                    Name = "how?";
                    break;
                default:
                    Name = "F";
                    break;
            }
        }
    }

    /// <summary>
    /// One entry per LetterIs value, read by (int)score; entry 6 also supplies the how object's
    /// color.
    /// </summary>
    [SerializeField]
    private List<Grade> letterGrades = new();

    Material LetterMat => letter.GetComponent<Renderer>().material;
    Material PlusMat => plus.GetComponent<Renderer>().material;
    Material ScribbleMat => scribbles.GetComponent<Renderer>().material;

    //for dif components of the material
    bool UsingWhite => score != LetterIs.D && score != LetterIs.how  && score != LetterIs.F;
    bool UsingParticles => score == LetterIs.SPlus || score == LetterIs.S;

    /// <summary>
    /// Passing nothing re-applies the current score. The how grade shows the separate how object
    /// instead of the letter, but every grade still writes its textures and colors to the letter
    /// material.
    /// </summary>
    public void ApplyScoreLetter(LetterIs applyLetter = LetterIs.nothing)
    {
        if (applyLetter != LetterIs.nothing) {
            score = applyLetter;
        }
        LetterValues l = letterGrades[(int)score].values;
        if (score == LetterIs.how) {
            how.SetActive(true);
            letter.SetActive(false);
        }
        else {
            how.SetActive(false);
            letter.SetActive(true);
        }
        LetterMat.SetTexture("_ScoreFlat", l.scoreFlat);
        LetterMat.SetTexture("_ScoreOut", l.scoreOut);
        LetterMat.SetTexture("_ScoreIn", l.scoreIn);
        LetterMat.SetColor("_ColorBG", l.colorBG);
        LetterMat.SetColor("_ColorMainSparkle", l.colorMainSparkle);
        LetterMat.SetColor("_ColorOut", l.colorOut);
        LetterMat.SetColor("_ColorDrop", l.colorDrop);
        LetterMat.SetColor("_ColorIn", l.colorIn);
        LetterMat.SetVector("_DropShadowOffset", l.dropShadowOffset);
        // In edit mode the method stops here, so currentScribbleValues, which ApplyScribble reads
        // every frame, only changes in play mode.
        if (!Application.isPlaying) {
            return;
        }
        currentScribbleValues = letterGrades[(int)score].scribble; //we can't use edit mode
        ScribbleMat.SetTexture("_ColorTexture", currentScribbleValues.fullColor);
        ScribbleMat.SetTexture("_DrawChannels", currentScribbleValues.drawChannels);
    }
    [SerializeField]
    private bool copyValuesPlease;

    /// <summary>
    /// Copies one grade's LetterValues onto another only while copyValuesPlease is ticked and both
    /// indices are in range, then clears the flag so it copies once; an out-of-range index leaves
    /// the flag set.
    /// </summary>
    private void CopyLetterValues (int from, int to) {
        if(!copyValuesPlease) {
            return;
        }
        if(from < 0 || from >= letterGrades.Count) {
            return;
        }
        if (to < 0 || to >= letterGrades.Count) {
            return;
        }
        letterGrades[to].values = letterGrades[from].values;
        copyValuesPlease = false;
    }

    /// <summary>
    /// Returns the animated fields to their start: transparent drop shadow, hidden plus, how step
    /// at -110 (the value LateUpdate lerps from when drawStep is 0), and scribbles hidden with a
    /// far-future start time.
    /// </summary>
    public void ResetValues () {
        showFlat = false;
        flatWhite = 0;
        drawStep = 0;
        showPlus = false;
        LetterMat.SetColor("_ColorDrop", new Color(0, 0, 0, 0));
        plus.SetActive(false);
        how.GetComponent<Renderer>().material.SetFloat("_StepAmount", -110); //a big useless number lol
        how.GetComponent<Renderer>().material.SetColor("_Color", letterGrades[6].values.colorBG);
        ApplyScribble(false);
    }

    public ScribbleValues currentScribbleValues;

    public float scribbleStartTime;
    /// <summary>
    /// Scribbles run in two phases from startTime: for durationRGB seconds each channel follows its
    /// curve, then a flash phase sets all channels to 1 and lerps _WhiteToLerp over durationFlash.
    /// With durationRGB 2 and durationFlash 0.5: at 1 second the curves are sampled at 0.5; at 2.25
    /// seconds flash is on and whiteLerp is 0.25 / 0.5 = 0.5.
    /// </summary>
    private void ApplyScribble(bool active, float startTime = 1e22f)
    {
        if(!active) {
            scribbles.SetActive(false);
            // The far-future value keeps Time.time - startTime negative, so later calls from
            // LateUpdate keep the scribbles hidden.
            scribbleStartTime = 1e22f;
            return;
        }
        float time = Time.time - startTime;
        if(time <= 0) {
            scribbles.SetActive(false);
            return;
        }
        float percent = Mathf.Clamp01(time / currentScribbleValues.durationRGB);
        bool flash = percent >= 1 ? true : false;
        if (!scribbles.activeSelf) {
            scribbles.SetActive(true);
        }
        ScribbleMat.SetFloat("_DrawEverythingElse", flash ? 1 : 0);
        // Curve values are held just below 1, so exactly 1 is only written in the flash phase.
        float clamp = 1 - 0.00001f;
        if (!flash) {
            float r = Mathf.Clamp(currentScribbleValues.animR.Evaluate(percent), 0, clamp);
            float g = Mathf.Clamp(currentScribbleValues.animG.Evaluate(percent), 0, clamp);
            float b = Mathf.Clamp(currentScribbleValues.animB.Evaluate(percent), 0, clamp);
            ScribbleMat.SetFloat("_DrawValueR", r);
            ScribbleMat.SetFloat("_DrawValueG", g);
            ScribbleMat.SetFloat("_DrawValueB", b);
        }
        else {
            ScribbleMat.SetFloat("_DrawValueR", 1f);
            ScribbleMat.SetFloat("_DrawValueG", 1f);
            ScribbleMat.SetFloat("_DrawValueB", 1f);
            float whiteLerp = Mathf.Clamp01(Mathf.Clamp((time - currentScribbleValues.durationRGB), 0, 9999) / currentScribbleValues.durationFlash);
            ScribbleMat.SetFloat("_WhiteToLerp", whiteLerp);
        }
        
    }

    void Start()
    {
        
    }
    private void OnEnable()
    {
        
    }
    /// <summary>
    /// Renames grades to match their index, then, in the editor outside play mode, re-applies the
    /// current score so inspector changes preview at once.
    /// </summary>
    private void OnValidate()
    {
        for (int i = 0; i < letterGrades.Count; i++) {
            letterGrades[i].Validate(i);
        }
        if (Application.isEditor && !Application.isPlaying) {
            ApplyScoreLetter(LetterIs.nothing);

        }
    }
    /// <summary>
    /// The how grade only moves its step from -110 to 0 with drawStep. For the rest, S+ and S show
    /// the shine once showFlat is set; D and F never show the flat layer and keep _StepIn on
    /// drawStep, while others snap it to 0 once showFlat turns on. The drop shadow stays
    /// transparent until the flat layer shows, then lerps from colorDrop toward white by flatWhite.
    /// </summary>
    void LateUpdate()
    {
        if (score == LetterIs.how && how.activeSelf) {
            how.GetComponent<Renderer>().material.SetFloat("_StepAmount", Mathf.Lerp(-110, 0, drawStep));
            how.GetComponent<Renderer>().material.SetColor("_Color", letterGrades[6].values.colorBG);
            return;

        }
        bool showFlatShine = false;
        if(score == LetterIs.SPlus || score == LetterIs.S) { //for the s+ & s letters
            showFlatShine = true;
        }
        LetterMat.SetFloat("_ShowScoreShine", showFlatShine ? (showFlat ? 1 : 0) : 0);
        bool showStepInFlat = true;
        if (score == LetterIs.D || score == LetterIs.F) { //for the d & f letters
            showStepInFlat = false;
        }
        plus.SetActive(showPlus);
        LetterMat.SetFloat("_ShowScoreFlat", showStepInFlat ? (showFlat ? 1 : 0) : 0);
        LetterMat.SetFloat("_StepIn", showFlat ? (showStepInFlat ? 0 : drawStep) : drawStep);
        LetterMat.SetFloat("_ScoreInWhite", flatWhite);
        LetterMat.SetColor("_ColorDrop", showStepInFlat ? (showFlat ? Color.Lerp(letterGrades[(int)score].values.colorDrop, Color.white, flatWhite) : new Color(0, 0, 0, 0)) : new Color(0,0,0,0));
        // Called every frame so the scribble timeline advances from scribbleStartTime.
        ApplyScribble(true, scribbleStartTime);
    }
    public int fixedDelay = 360;

    private void ApplyAndPlayOdinOnly()
    {
        if (Application.isPlaying) {
            ApplyScoreLetter();
            PlayLetter();
        }
    }

    /// <summary>
    /// Stopping coroutines first keeps an earlier draw or burst from writing drawStep and flatWhite
    /// alongside the new one.
    /// </summary>
    public void PlayLetter()
    {
        StopAllCoroutines();
        ResetValues();
        StartCoroutine(LetterAnimDraw(letterGrades[(int)score].values));
    }

    /// <summary>
    /// drawStep rises linearly over drawSeconds. For letters using white (all but D, how and F),
    /// flatWhite stays 0 until whiteStartPercent, then rises: with 0.6, a step of 0.8 gives 0.2 /
    /// 0.4 = 0.5. The loop exits past 1, so flatWhite is forced to 1 before the burst.
    /// </summary>
    IEnumerator LetterAnimDraw(LetterValues values)
    {
        float startTime = Time.time;
        float linearStep = (Time.time - startTime) / values.drawSeconds;
        while (linearStep <= 1) {
            drawStep = Mathf.Clamp01(linearStep);
            if (UsingWhite) {
                flatWhite = Mathf.Clamp01((linearStep - values.whiteStartPercent)) / (1 - values.whiteStartPercent);
            }
            yield return null;
            linearStep = (Time.time - startTime) / values.drawSeconds;
        }
        if (UsingWhite) {
            flatWhite = 1;
        }
        if (UsingWhite) {
            StartCoroutine(LetterAnimBurstWhite(values));
        }
    }

    /// <summary>
    /// Turns on the flat layer, shakes the plus and, for S+ and S, plays particles, then decays
    /// flatWhite from 1 to 0 over whiteDecay while the plus fades from white to the grade's colors.
    /// </summary>
    IEnumerator LetterAnimBurstWhite(LetterValues values)
    {
        showFlat = true;
        plusWiggle.Quake();
        if (UsingParticles) {
            letterParticles.Play();
        }
        float startTime = Time.time;
        float linearStep = (Time.time - startTime) / values.whiteDecay;
        showPlus = values.usePlus;
        while (linearStep <= 1) {
            flatWhite = Mathf.Clamp01(1 - linearStep);
            if (showPlus) {
                PlusMat.SetColor("_ColorBorder", Color.Lerp(Color.white, values.plusColorBorder, linearStep));
                PlusMat.SetColor("_ColorMain", Color.Lerp(Color.white, values.plusColorMain, linearStep));
            }
            yield return null;
            linearStep = (Time.time - startTime) / values.whiteDecay;
        }
        // The loop exits without sampling a step of exactly 1, so final values are written here.
        flatWhite = 0;
        if (showPlus) {
            PlusMat.SetColor("_ColorBorder", values.plusColorBorder);
            PlusMat.SetColor("_ColorMain", values.plusColorMain);
        }
    }
}
