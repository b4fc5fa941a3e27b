/*
 * Animates a UI transform with DOTween in four ways: it slides in from 300 units up, it bounces
 * vertically with a shrinking height, it jitters position and rotation with a shrinking magnitude,
 * and it rotates toward random angles in an endless loop that starts in Start. Shake and Quake
 * each call themselves again from their tween's OnComplete with isLoop true. Every pass shrinks
 * the stored magnitude and flips its sign, until it falls below a minimum and the transform snaps
 * back to zero. Tweens carry string ids, so a new call kills the running chain of the same kind
 * before it starts another.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class UITransformWiggle3D : MonoBehaviour
{
    public bool resetOnEnable = true;
    public bool loopRotation = true;
    public bool useSpeedDecay = true;
    public Vector3 offsetAnchor;
    public float minHeight = 0.1f;
    public float startHeight = 1f;
    /// <summary>
    /// Signed height of the current shake pass; its sign flips every pass, so the transform swings
    /// above and below offsetAnchor in turn.
    /// </summary>
    float tweenHeight = 1f;
    public float heightDecay = 0.8f;
    public float moveSpeed = 1f;
    float tweenSpeed = 1f;
    float rotationSpeed = 1f;

    Vector2 quakeVector = Vector2.zero;
    Vector2 quakeRotVec = Vector2.zero;
    [SerializeField] float tweenQuakePosMagnitude = 1f;
    [SerializeField] float tweenQuakeRotMagnitude = 1f;
    Vector2 tweenQuakePos = Vector3.zero;
    [SerializeField] float minQuakeMagnitude = 1f;
    [SerializeField] Vector3 tweenQuakeRot = Vector3.zero;
    public Vector3 minMaxRandomRotate = new Vector3(0f, 5f, 2f);
    public Vector2 minMaxRotateSpeed = new Vector2(1f, 2f);

    Vector3 storedEulerRotation;
    List<Tween> shakeTweens;

    bool started = false;
    /// <summary>
    /// Example: with offsetAnchor zero and tweenHeight -0.8, the target is (0, -0.8, 0).
    /// </summary>
    Vector3 TargetHeight => offsetAnchor + new Vector3(0f, tweenHeight, 0f);
    /// <summary>
    /// Each axis is drawn within plus or minus its own limit; with the default (0, 5, 2), X always
    /// stays 0, Y falls within ±5 and Z within ±2.
    /// </summary>
    Vector3 RandomRotation => new Vector3(Random.Range(-minMaxRandomRotate.x, minMaxRandomRotate.x), Random.Range(-minMaxRandomRotate.y, minMaxRandomRotate.y), Random.Range(-minMaxRandomRotate.z, minMaxRandomRotate.z));
    public bool Started => started;
    /// <summary>
    /// Serializable bundle of Quake's four arguments, so the parameterless Quake can replay values
    /// set in the inspector through quakeValues.
    /// </summary>
    [System.Serializable]
    public class QuakeValues
    {
        public float startPosMag;
        public float startRotMag;
        public float decay;
        public float speed;
        public QuakeValues(float startPosMag, float startRotMag, float decay, float speed)
        {
            this.startPosMag = startPosMag;
            this.startRotMag = startRotMag;
            this.decay = decay;
            this.speed = speed;
        }
    }
    private void OdinShake()
    {
        Shake(startHeight, heightDecay, moveSpeed);
    }
    [SerializeField] private QuakeValues quakeValues;
    Vector3 TargetQuake => offsetAnchor + RawQuake;
    /// <summary>
    /// Normalizing makes only the direction of quakeVector count, and the magnitude comes from
    /// tweenQuakePosMagnitude; a zero vector normalizes to zero, so the target falls back to
    /// offsetAnchor.
    /// </summary>
    Vector3 RawQuake => (Vector3)quakeVector.normalized * tweenQuakePosMagnitude;
    Vector3 TargetRotQuake => (Vector3)quakeRotVec.normalized * tweenQuakeRotMagnitude;
    bool isQuake = false;
    [SerializeField] Ease quakeEase;
    [SerializeField] Ease quakeRotEase;
    [SerializeField] float quakeSpeed;
    [SerializeField] float quakeRotSpeed;
    void Start()
    {
        LoopRotation();
    }
    private void FixedUpdate()
    {

    }
    private void Update()
    {

    }
    private void OnEnable()
    {
        if (!resetOnEnable)
            return;

        ResetAnimation();
    }
    /// <summary>
    /// Parks the transform 300 units above its parent origin and clears started, so that Setup can
    /// slide it back in.
    /// </summary>
    public void ResetAnimation()
    {
        transform.localPosition = new Vector3(0, 300, 0);
        started = false;
    }
    public void Setup()
    {
        CustomResults.ScreenStart();
        // started only becomes true once the half-second slide to zero has finished, so Started
        // reads false during the slide.
        transform.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            SetupComplete();
        });
    }
    void SetupComplete()
    {
        started = true;
    }

    /// <summary>
    /// Example with startHeight 1 and decay 0.8: the first call places the transform at twice
    /// TargetHeight and tweens toward -0.8. Later passes aim at 0.64, -0.512, 0.41 and so on, until
    /// the height drops below minHeight (0.1 by default) after about ten swings.
    /// </summary>
    public void Shake(float startHeight, float decay, float speed, bool isLoop = false)
    {
        // Killing any running Shake tween first makes a new call restart the chain rather than run
        // a second OnComplete recursion beside the first. DOTween ids are global, so this also
        // stops Shake tweens on other objects.
        ClearTweensByID("Shake");

        if (isLoop)
        {
            // Multiplying by -decay both shrinks the height and flips it to the other side of the
            // anchor.
            tweenHeight *= -decay;
            if(useSpeedDecay)
                tweenSpeed *= decay;
            if (Mathf.Abs(tweenHeight) < minHeight)
            {
                transform.localPosition = Vector3.zero;
                return;
            }
        }
        else
        {
            tweenSpeed = speed;
            tweenHeight = startHeight;
            transform.localPosition = TargetHeight * 2f;
            tweenHeight *= (-decay);
        }



        // Each pass ends by calling Shake again with isLoop true, so the chain runs until the
        // height check above returns.
        transform.DOLocalMove(TargetHeight, moveSpeed).SetId("Shake").SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            Shake(tweenHeight, decay, tweenSpeed, isLoop: true);
        });
    }

    public void Quake(QuakeValues values)
    {
        Quake(values.startPosMag, values.startRotMag, values.decay, values.speed);
    }
    public void Quake()
    {
        Quake(quakeValues);
    }

    /// <summary>
    /// Position and rotation magnitudes shrink and flip together by decay, and with useSpeedDecay
    /// the passes also get shorter. Only the position magnitude is checked against
    /// minQuakeMagnitude, and when it ends the chain both position and rotation reset to zero.
    /// </summary>
    public void Quake(float startPosMag, float startRotMag, float decay, float speed, bool isLoop = false)
    {
        ClearTweensByID("Quake");

        if (isLoop)
        {
            tweenQuakePosMagnitude *= -decay;
            tweenQuakeRotMagnitude *= -decay;
            if (useSpeedDecay)
                quakeSpeed *= decay;

            if (Mathf.Abs(tweenQuakePosMagnitude) < minQuakeMagnitude)
            {
                isQuake = false;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.Euler(0, 0, 0);
                return;
            }

            quakeVector = new Vector2(Random.Range(-1, 1), Random.Range(-1, 1));

            quakeRotVec = new Vector2(Random.Range(-90, 90), Random.Range(-90, 90));
        }
        else
        {
            quakeSpeed = speed;
            tweenQuakePosMagnitude = startPosMag;


            quakeVector = new Vector2(Random.Range(-1, 1), Random.Range(-1, 1));
            // The first pass starts from twice the target offset, so the opening move has a full
            // swing before the decay begins.
            transform.localPosition = TargetQuake * 2;

            tweenQuakePosMagnitude *= -decay;

            tweenQuakeRotMagnitude = startRotMag;


            quakeRotVec = new Vector2(Random.Range(-90, 90), Random.Range(-90, 90));
            transform.localRotation = Quaternion.Euler(TargetRotQuake);
            tweenQuakeRotMagnitude *= -decay;
        }



        transform.DOLocalMove(TargetQuake, quakeSpeed).SetId("Quake").SetEase(quakeEase).OnComplete(() =>
        {
            Quake(tweenQuakePosMagnitude, tweenQuakeRotMagnitude, decay, quakeSpeed, isLoop: true);
        });
        // Rotation runs as a separate QuakeRot tween with the same duration. Only the position
        // tween drives the recursion, so a new rotation target is set on each pass.
        ClearTweensByID("QuakeRot");
        transform.DOLocalRotate(TargetRotQuake, quakeSpeed).SetId("QuakeRot").SetEase(quakeRotEase);

        isQuake = true;
    }
    /// <summary>
    /// Fetches every live tween with this id, from any object, kills each one and keeps the fetched
    /// list in shakeTweens.
    /// </summary>
    void ClearTweensByID(string id)
    {
        shakeTweens = DOTween.TweensById(id);
        if(shakeTweens != null && shakeTweens.Count > 0)
        {
            foreach(var t in shakeTweens)
            {
                t.Kill();
            }
        }
    }
    void LerpMove()
    {
    }

    /// <summary>
    /// Picks a random Euler target and a random duration between the two minMaxRotateSpeed values,
    /// then calls itself on completion. Setting loopRotation to false stops the loop at the next
    /// completion.
    /// </summary>
    void LoopRotation()
    {
        if(!loopRotation)
            return;

        storedEulerRotation = RandomRotation;
        rotationSpeed = Random.Range(minMaxRotateSpeed.x, minMaxRotateSpeed.y);
        transform.DOLocalRotate(storedEulerRotation, rotationSpeed).SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            LoopRotation();
        });
    }

}
