/*
 * Holds the setlist crowd's data and animates it. SetlistAudience lists attendee transforms,
 * per-attendee jump timers, the hype-mode flag and the hype tuning values, and its Start sizes
 * both timer arrays to the attendee count. SetlistAudienceController records each attendee's
 * starting position and, each frame, places the attendee above that point by its remaining
 * jumpTime. It counts jumpTime down five times faster than real time, so a 0.5 jump lasts 0.1
 * seconds.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(100)]
public class SetlistAudienceController : MonoBehaviour
{
    public SetlistAudience audience;

    /// <summary>
    /// Positions captured at Start. Each frame's jump is an offset from these, so height does not
    /// build up over frames.
    /// </summary>
    Vector3[] originPoints;

    void Start()
    {
        originPoints = new Vector3[audience.attendees.Length];
        for (int i = 0; i < originPoints.Length; i++)
        {
            originPoints[i] = audience.attendees[i].position;
        }
    }

    void Update()
    {
        for (int i = 0; i < audience.attendees.Length; i++)
        {
            Vector3 originPoint = originPoints[i];
            audience.attendees[i].position = originPoint;
        }

        for (int i = 0; i < audience.attendees.Length; i++)
        {
            // jumpTime doubles as height: it falls by 5 units per second, stops at 0, and is added
            // to the origin's y.
            audience.jumpTime[i] -= Time.deltaTime * 5;
            audience.jumpTime[i] =
                Mathf.Max(0, audience.jumpTime[i]);

            Vector3 originPoint = originPoints[i];
            originPoint.y += audience.jumpTime[i];

            audience.attendees[i].position = originPoint;
        }
    }
}

/// <summary>
/// Shared crowd state, read and written by SetlistHypeController (hype tuning and jump start
/// timers) and SetlistAudienceController (jump motion).
/// </summary>
public class SetlistAudience : MonoBehaviour
{
    public Transform[] attendees;

    /// <summary>
    /// Hidden from the inspector because Start creates both timer arrays at the attendee count;
    /// index i belongs to attendees[i].
    /// </summary>
    [HideInInspector]
    public float[] jumpStartTime;

    [HideInInspector]
    public float[] jumpTime;

    /// <summary>
    /// Set and cleared by SetlistHypeController from the hype value, and read by the UI controller
    /// to switch looks.
    /// </summary>
    [Space]
    public bool isInHypeMode;

    /// <summary>
    /// Tuning amounts are in hype points on the 0..100 meter.
    /// </summary>
    [Space]
    public float hypeGainedFromAccurateHit =
        5f;

    public float hypeGainedFromSingleMashHit =
        1f;

    [Header("During hype mode")]
    public float hypeRegainedFromPerfectHitInHypeMode =
        1f;

    public float hypeDrainedPerSecondInHypeMode =
        2f;

    public float hypeLostFromMissInHypeMode =
        10f;

    void Start()
    {
        jumpTime = new float[attendees.Length];
        jumpStartTime = new float[attendees.Length];

        for (int i = 0; i < attendees.Length; i++)
        {
            jumpStartTime[i] = 0f;
            jumpTime[i] = 0f;
        }
    }
}
