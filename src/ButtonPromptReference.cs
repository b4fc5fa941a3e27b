/*
 * Keeps one shared marker, exposed as the static Main, parented to the main camera 5 units ahead
 * and turned to face the way the camera faces. Later copies destroy themselves in Start, and Main
 * can only be read after some Start has set instance.
 */
using UnityEngine;

public class ButtonPromptReference : MonoBehaviour
{
    public static ButtonPromptReference instance;
    [SerializeField] private Transform main;

    public static Transform Main
    {
        get { return instance.main; }
    }

    void Start()
    {
        if(instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    void Update()
    {
        if(this.transform.parent != Camera.main.transform)
        {
            this.transform.parent = Camera.main.transform;
            this.transform.localPosition = new Vector3(0,0,5);
        }

        this.transform.rotation = Quaternion.identity;
        this.transform.LookAt(Camera.main.transform);
        // LookAt points forward at the camera, and the 180-degree turn about up flips it to face
        // away from the camera.
        this.transform.Rotate(this.transform.up, 180, Space.World);
    }
}
