/*
 * Each LateUpdate turns the object to look the way the main camera looks: fully for Free, or
 * turning only about its own right or up axis for X or Y. ExecuteAlways makes this run in the
 * editor as well.
 */
using UnityEngine;
 
[ExecuteAlways]
public class Billboard : MonoBehaviour
{
    /// <summary>
    /// Specifies the axis about which the object will rotate (Free rotates about both X and Y).
    /// </summary>
    [Tooltip("Specifies the axis about which the object will rotate (Free rotates about both X and Y).")]
    public PivotAxis PivotAxis;
 
    public Quaternion DefaultRotation { get; private set; }
 
    void Awake()
    {
        DefaultRotation = gameObject.transform.rotation;
    }
 
    void LateUpdate()
    {
        Vector3 forward;
        Vector3 up;
        switch (PivotAxis)
        {
            case PivotAxis.X:
                var right = transform.right;
                // Projecting the camera's forward onto the plane across right removes any part
                // along that axis, so the object only pitches; up is then rebuilt at right angles
                // to both.
                forward = Vector3.ProjectOnPlane(Camera.main.transform.forward, right).normalized;
                up = Vector3.Cross(forward, right);
                break;
 
            case PivotAxis.Y:
                up = transform.up;
                forward = Vector3.ProjectOnPlane(Camera.main.transform.forward, up).normalized;
                break;
 
            case PivotAxis.Free:
            default:
                forward = Camera.main.transform.forward;
                up = Camera.main.transform.up;
                break;
        }
 
        transform.rotation = Quaternion.LookRotation(forward, up);
    }
}
