/*
 * Computes points along a jump arc as a cubic Bézier through start, two raised control points and
 * end, with a teleport mode that remaps progress. One static Instance, set in Start, serves the
 * static helpers, and they return early or give Vector3.zero when there is none. The constructor's
 * own transform sits midway between the endpoints and faces the end; its position and up axis
 * anchor the top of the arc. In debug mode Update traces the arc from targetStart, targetEnd and
 * progress.
 */
using UnityEngine;

[ExecuteAlways]
public class CurveConstructor : MonoBehaviour
{
    public static CurveConstructor Instance;
    public static bool InstanceExists
    {
        get { if (Instance == null) return false; return true; }
    }

    public bool isDebug;
    [Range(0f, 1f)]
    public float debugTeleportPercent = 0.4f;
    [Range(0f, 1f)]
    public float triangleAdjustValue = 0.5f;
    [Range(0f, 1f)]
    public float triangleHeightPercentage = 1f;
    [Range(0f, 0.5f)]
    public float clampAdjustFront = 0.5f;
    [Range(0f, 0.5f)]
    public float clampAdjustBack = 0.5f;
    [Range(-0.5f, 0.5f)]
    public float adjustForward;
    [Range(-0.5f, 0.5f)]
    public float adjustBackward;
    [Range(0f, 2f)]
    public float ratioForwardMagnitude = 1f;
    bool isRising;
    [Range(0f, 1f)]
    public float progress;
    public Color innerColor1;
    public Color innerColor2;
    public Color teleportColor;
    public float upLength = 5f;
    Vector3 curvePosition;
    [SerializeField] Transform curveTransform;

    public Transform targetStart;
    public Transform targetEnd;
    public Color baseColor;
    public bool useWorldUp;
    public Color upColor;
    public float topLength;
    public Color topColor;
    public Color sideColor;

    public static void SetCurveTransforms(Transform startTrans, Transform endTrans)
    {
        if (!InstanceExists)
            return;


        Instance.SetInstanceTransforms(startTrans, endTrans);
    }
    public static void ClearTransforms()
    {
        if (!InstanceExists)
            return;


        Instance.SetInstanceTransforms(null, null);
    }
    public static Vector3 CurveLerp(Vector3 start, Vector3 end, float lerp, float teleportPause = 0)
    {
        if (!InstanceExists)
            return Vector3.zero;

        return Instance.GetInstanceCurve(start, end, lerp, teleportPause);
    }
    public static void SetConstructor(Vector3 start, Vector3 end)
    {
        if (!InstanceExists)
            return;

        Instance.MoveConstructor(start, end);
    }
    /// <summary>
    /// upLength is used as an absolute value; topLength is a percentage of the distance from start
    /// to the flattened end.
    /// </summary>
    public static void SetJumpParameters(float up, float top)
    {
        if (!InstanceExists)
            return;

        Instance.upLength = up;
        Instance.topLength = top;
    }
    public Vector3 CurvePosition => curvePosition;

    /// <summary>
    /// When either transform is null, the value is stored but the constructor is not moved;
    /// ClearTransforms relies on this to empty both.
    /// </summary>
    void SetInstanceTransforms(Transform startTrans, Transform endTrans)
    {
        targetStart = startTrans;
        targetEnd = endTrans;

        if (targetStart == null || targetEnd == null)
            return;

        MoveConstructor(targetStart.position, targetEnd.position);
    }
    void MoveConstructor(Vector3 start, Vector3 end)
    {

        // GetInstanceCurve builds the top of the arc from this midpoint, so curves follow wherever
        // the constructor was last moved, not the endpoints passed in later.
        transform.position = Vector3.Lerp(start, end, 0.5f);
        transform.LookAt(end);

    }
    /// <summary>
    /// Example with world up: start (0,0,0), end (10,0,0), constructor at (5,0,0), upLength 5 and
    /// topLength 20 give topCenter (5,5,0), topMagnitude 2 and control points (3,5,0) and (7,5,0).
    /// The three levels of lerping then place progress 0.5 at (5,3.75,0).
    /// </summary>
    Vector3 GetInstanceCurve(Vector3 start, Vector3 end, float lerpProgress, float teleportPause = 0)
    {
        //find "top" of curve
        Vector3 fwd = (end - start).normalized;
        // Half of the height gap raises the top even more, so endpoints 4 units apart in height
        // lift it 2 extra units.
        float heightDelta = Mathf.Abs(end.y - start.y) / 2;
        Vector3 upDir = useWorldUp ? Vector3.up : transform.up;
        Vector3 topCenter = transform.position + upDir * Mathf.Abs(upLength) + upDir * heightDelta;

        //find "new end
        Vector3 newEnd = end;
        // Putting end at start's height keeps the control points level in world-up mode and keeps
        // topMagnitude from growing with the height gap.
        newEnd.y = start.y;
        Vector3 endForward = useWorldUp ? (newEnd - start).normalized : fwd;

        //new start and end points to offset top point by direction
        float topMagnitude = Vector3.Distance(start, newEnd) * (topLength / 100f);
        Vector3 topEnd = topCenter + endForward * topMagnitude;
        Vector3 topStart = topCenter - endForward * topMagnitude;

        
        //teleport stuff
        if (teleportPause > 0)
        {
            //wait for this progress to fly forward
            float targetChange = 0.5f;


            // While progress is below teleportPause it is held at a target near the middle; after
            // that, the rest of progress is stretched from that target to 1.
            float deltaY = start.y - end.y;
            float absDelta = Mathf.Abs(deltaY);
            Vector3 startNoHeight = start;
            Vector3 endNoHeight = end;
            startNoHeight.y = 0;
            endNoHeight.y = 0;
            float disNoHeight = Vector3.Distance(startNoHeight, endNoHeight);
            bool isRising = deltaY < 0;
            this.isRising = isRising;
            float toUse = isRising ? adjustBackward : adjustForward;
            // ratioForward shrinks as the height gap nears the arc's rise above the constructor.
            // Rising jumps fold it to at most 0.5, and falling jumps invert it and scale it by
            // ratioForwardMagnitude.
            float ratioForward = 1 - Mathf.Clamp01(absDelta / (topCenter.y - transform.position.y));
            if (isRising && ratioForward > 0.5f)
            {
                ratioForward = 1 - ratioForward;
            }
            else if (!isRising)
            {
                ratioForward = 1 - ratioForward;

                ratioForward *= ratioForwardMagnitude;
            }
            ratioForward = Mathf.Clamp01(ratioForward);
            float result = toUse * (deltaY * ratioForward);

            float resultConstantTriangle = triangleAdjustValue;
            int sign = -1;
            // The triangle term always pulls the target back. Example with triangleAdjustValue
            // 0.5: a distance of 5 over a flat gap of 10 gives ratio 0.5 and a term of -0.25. A
            // distance of 20 over 10 inverts the ratio to 0.5 and squares it to 0.25, giving a
            // term of -0.125.
            float distance = (topCenter.y - transform.position.y + absDelta / 2) * triangleHeightPercentage;
            float ratio = distance / disNoHeight;
            if (distance > disNoHeight)
            {
                ratio = 1 / ratio;
            }

            ratio = Mathf.Clamp01(ratio);

            resultConstantTriangle *= sign * ratio;
            if (distance > disNoHeight)
            {
                resultConstantTriangle *= ratio;
            }

            // The combined shift is clamped and then added to 0.5; with the default clamps of 0.5
            // the held point stays within 0..1.
            float totalResult = Mathf.Clamp(result + resultConstantTriangle, -clampAdjustBack, clampAdjustFront);
            targetChange += totalResult;


            if (lerpProgress < teleportPause)
            {
                lerpProgress = targetChange;
            }
            else
            {
                // Example: teleportPause 0.4, target 0.3 and progress 0.7 give (0.7-0.4)/0.6 =
                // 0.5, so the progress used becomes 0.65.
                lerpProgress = Mathf.Lerp(targetChange, 1f, (lerpProgress - teleportPause) / (1f - teleportPause));
            }
        }


        //curve time
        //first layer
        Vector3 curveInner = Vector3.Lerp(start, topStart,lerpProgress);
        Vector3 curveMiddle = Vector3.Lerp(topStart, topEnd, lerpProgress);
        Vector3 curveOuter = Vector3.Lerp(topEnd, end, lerpProgress);
        
        //2nd layer
        Vector3 innerCurve = Vector3.Lerp(curveInner, curveMiddle, lerpProgress);
        Vector3 outerCurve = Vector3.Lerp(curveMiddle, curveOuter, lerpProgress);

        //final
        Vector3 finalCurve = Vector3.Lerp(innerCurve, outerCurve, lerpProgress);

        //pass
        curvePosition = finalCurve;
        // The result is also stored so CurvePosition can read it later without working it out
        // again.
        return curvePosition;
    }

    private void Start()
    {
        // Instance is set in Start, not Awake, so static calls made before then find no instance.
        // The last constructor to start takes over, and ExecuteAlways sets it in edit mode as
        // well.
        Instance = this;
    }
    private void Update()
    {
        if (!isDebug)
            return;

        if (targetStart != null && targetEnd != null && curveTransform != null)
        {
            MoveConstructor(targetStart.position, targetEnd.position);

            GetInstanceCurve(targetStart.position, targetEnd.position, progress, debugTeleportPercent);
            // In edit mode the curve is worked out but curveTransform stays where it is.
            if (Application.isPlaying)
            {
                curveTransform.position = curvePosition;
            }
        }
    }


}
