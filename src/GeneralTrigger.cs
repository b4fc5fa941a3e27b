/*
 * Invokes UnityEvents set in the inspector when a collider with a matching tag enters, exits or
 * stays, but only once a countdown has reached zero. The physics callbacks only record whether the
 * collider is inside and set pending flags. Update counts down and then dispatches stay,
 * countdown, enter and exit in that order, unless dialogue blocks it. Each event can be limited to
 * firing once. An open dialogue view suppresses the events unless triggerDuringDialogue is set.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GeneralTrigger : MonoBehaviour
{
    [Header("General")] public bool triggerDuringDialogue = false;

    [Header("Countdown Timer")] public float countdown = 0.0f;
    public bool countdownWhileInside = true;
    public bool countdownWhileOutside = true;
    public bool countdownDuringDialogue = false;

    [Header("Collision")] public string colliderTag = "Player";

    [Header("On Trigger Enter")] public bool triggerEnterOnce = true;
    public UnityEvent OnEnter;

    [Header("On Trigger Exit")] public bool triggerExitOnce = true;
    public UnityEvent OnExit;

    [Header("On Trigger Stay")] public bool triggerStayOnce = true;
    public UnityEvent OnStay;

    [Header("On Countdown End")] public bool triggerCountdownOnce = true;
    public UnityEvent OnCountdown;

    private bool canTriggerEnter = true;
    private bool canTriggerExit = true;
    private bool canTriggerStay = true;
    private bool canTriggerCountdown = true;

    private bool pendingOnEnter = false;
    private bool pendingOnExit = false;
    private bool insideTrigger = false;

    bool enableOnEnterCheck => OnEnter != null;
    bool enableOnExitCheck => OnExit != null;
    bool enableOnStayCheck => OnStay != null;
    bool enableOnCountdownEnd => OnCountdown != null;

    /// <summary>
    /// Blocks dispatch whenever a main dialogue view exists, unless triggerDuringDialogue is set.
    /// </summary>
    bool doNotTrigger => !triggerDuringDialogue && QuaroRaController.mainDialogueView != null;
    bool duringDialogue => !countdownDuringDialogue && QuaroRaController.mainDialogueView != null;
    /// <summary>
    /// Example: with countdownWhileInside true and countdownWhileOutside false, the timer runs only
    /// while a tagged collider is inside. An open dialogue pauses it unless countdownDuringDialogue
    /// is set.
    /// </summary>
    bool canCountdown => duringDialogue ? false : insideTrigger ? countdownWhileInside : countdownWhileOutside;
    /// <summary>
    /// Exact equality works because Update clamps the countdown to exactly 0.
    /// </summary>
    bool countdownDone => countdown == 0.0f;

    void OnTriggerEnter(Collider other)
    {

        // An empty colliderTag accepts any collider. An entry that happens before the countdown
        // ends never sets a pending enter.
        if (colliderTag == "" || other.tag == colliderTag)
        {

            //inside
            insideTrigger = true;

            //on enter
            if (countdownDone && canTriggerEnter)
                pendingOnEnter = true;

        }

    }

    void OnTriggerExit(Collider other)
    {

        if (colliderTag == "" || other.tag == colliderTag)
        {

            //outside
            insideTrigger = false;

            //on exit
            if (countdownDone && canTriggerExit)
                pendingOnExit = true;

        }

    }

    /// <summary>
    /// The countdown uses scaled time, so a countdown of 3 ends after three seconds of game time.
    /// After that, OnCountdown is invoked every frame unless triggerCountdownOnce is set. Pending
    /// flags survive frames skipped because of dialogue.
    /// </summary>
    void Update()
    {

        //countdown
        if (canCountdown)
        if (!countdownDone)
        {

            //subtract time from counter
            countdown = Mathf.Max(0.0f, countdown - Time.deltaTime);

        }

        //no countdown stuff if in dialogue
        if (countdownDone && !duringDialogue)
        {

            //on stay
            if (enableOnStayCheck)
            if (insideTrigger)
                InvokeOnStay();

            //on countdown end
            if (enableOnCountdownEnd)
                InvokeOnCountdown();

            //on enter
            if (pendingOnEnter)
                InvokeOnEnter();

            //on exit
            if (pendingOnExit)
                InvokeOnExit();

        }

    }

    /// <summary>
    /// Draws a translucent magenta box matching the BoxCollider's center and size in its transform.
    /// Without a BoxCollider it draws a unit cube at this object's transform.
    /// </summary>
    void OnDrawGizmos()
    {

        BoxCollider boxCollider = GetComponent<BoxCollider>();

        Gizmos.color = new Color(1.0f, 0.0f, 1.0f, 0.5f);

        if (boxCollider != null)
        {

            Gizmos.matrix = Matrix4x4.TRS(boxCollider.transform.position, boxCollider.transform.rotation, boxCollider.transform.lossyScale);
            Gizmos.DrawCube(boxCollider.center, boxCollider.size);

            //the box collider's shape sets up this custom gizmo

        }
        else
        {

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, Vector3.one);

        }

    }

    /// <summary>
    /// The pending flag is cleared before the checks. If doNotTrigger is true at this point, the
    /// entry is dropped rather than retried. With triggerEnterOnce set, the first invoke disables
    /// all later ones.
    /// </summary>
    void InvokeOnEnter()
    {

        pendingOnEnter = false;

        if (canTriggerEnter)
        if(!doNotTrigger)
        {

            OnEnter.Invoke();
            canTriggerEnter = !triggerEnterOnce;

        }

    }

    void InvokeOnExit()
    {

        // Same as InvokeOnEnter: a blocked exit is dropped, not retried.
        pendingOnExit = false;

        if (canTriggerExit)
        if (!doNotTrigger)
        {

            OnExit.Invoke();
            canTriggerExit = !triggerExitOnce;

        }

    }

    /// <summary>
    /// There is no pending flag, so Update calls this every frame while inside. It fires every
    /// frame unless triggerStayOnce is set.
    /// </summary>
    void InvokeOnStay()
    {

        if (canTriggerStay)
        if (!doNotTrigger)
        {

            OnStay.Invoke();
            canTriggerStay = !triggerStayOnce;

        }

    }

    /// <summary>
    /// Called every frame once the countdown is done and dialogue is not blocking.
    /// </summary>
    void InvokeOnCountdown()
    {

        if (canTriggerCountdown)
        if (!doNotTrigger)
        {

            OnCountdown.Invoke();
            canTriggerCountdown = !triggerCountdownOnce;

        }

    }

}
