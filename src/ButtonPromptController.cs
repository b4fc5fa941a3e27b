/*
 * Drives an on-screen button prompt from Rewired player 0. Each frame Update reads the movement
 * axes and several buttons, and sets the matching keepUpright icon to scale 1.5 while putting its
 * opposite back to 1. LateUpdate grows the whole prompt along spawnCurve, starting from the time
 * OnEnable recorded. When matchTargetPosition is set, it also projects ButtonPromptReference.Main
 * into screen coordinates centred on the screen. Finally it turns rotationAnchor against the
 * active virtual camera's roll, while the first four icons take that roll back. Start must run
 * before Update, because Update uses the player that Start fetches.
 */
using System.Collections.Generic;
using UnityEngine;

using Rewired;

public class ButtonPromptController : MonoBehaviour
{
    public enum Button
    {
        W,
        A,
        S,
        D,
        L1,
        L2,
        R1,
        R2,
        snap
    }

    [SerializeField] private float targetScale = 0.75f;
    [SerializeField] private float spawnDuration = 1;
    [SerializeField] private AnimationCurve spawnCurve;
    /// <summary>
    /// Stays -1 until OnEnable stamps it, and LateUpdate measures the grow-in animation from this
    /// time.
    /// </summary>
    private float spawnTime = -1;

    [SerializeField] private Transform rotationAnchor;

    public bool matchTargetPosition = false;
    [SerializeField] private Vector2 screen;
    [SerializeField] private Vector2 viewport;
    [SerializeField] private Vector2 targetPosition;

    /// <summary>
    /// This value is shared by every instance, and SetTargetRotation overwrites it.
    /// </summary>
    public static Vector3 targetRotation;

    private void OnEnable()
    {
        spawnTime = Time.time;
    }

    public static void SetTargetRotation(Vector3 eulerRotation)
    {
        targetRotation = eulerRotation;
    }

    public List<Transform> group1;
    public List<Transform> group2;
    Player player;

    void Start()
    {
        // Update calls player without a null check, so a missing player 0 makes every frame throw.
        player = ReInput.players.GetPlayer(0);
    }
    /// <summary>
    /// The index layout follows from Update: 0 up, 1 left, 2 down, 3 right, 4 and 6 Interact
    /// Left/Right, 5 and 7 Interact Left2/Right2, 8 Jump, so the list needs at least nine entries.
    /// </summary>
    public List<Transform> keepUpright; 
    void Update()
    {
        // A positive axis enlarges icon 3, a negative one enlarges icon 1, and zero resets both,
        // so at most one of the pair is enlarged at a time.
        if(player.GetAxis("Horizontal") > 0)
        {
            keepUpright[3].transform.localScale = Vector3.one * 1.5f;
            keepUpright[1].transform.localScale = Vector3.one;
        }
        else if(player.GetAxis("Horizontal") < 0)
        {
            keepUpright[1].transform.localScale = Vector3.one * 1.5f;
            keepUpright[3].transform.localScale = Vector3.one;
        }
        else
        {
            keepUpright[1].transform.localScale = Vector3.one;
            keepUpright[3].transform.localScale = Vector3.one;
        }
        if(player.GetAxis("Vertical") > 0)
        {
            keepUpright[0].transform.localScale = Vector3.one * 1.5f;
            keepUpright[2].transform.localScale = Vector3.one;
        }
        else if(player.GetAxis("Vertical") < 0)
        {
            keepUpright[2].transform.localScale = Vector3.one * 1.5f;
            keepUpright[0].transform.localScale = Vector3.one;
        }
        else
        {
            keepUpright[0].transform.localScale = Vector3.one;
            keepUpright[2].transform.localScale = Vector3.one;
        }
        // Any exception in this block is discarded, including an index past the end of
        // keepUpright, so the later blocks still run; indices 0 to 3 above have no such guard.
        try
        {
            // Left is checked first, so when both buttons are held only icon 4 is enlarged.
            if(player.GetButton("Interact Left"))
            {
                keepUpright[4].transform.localScale = Vector3.one * 1.5f;
                keepUpright[6].transform.localScale = Vector3.one;
            }
            else if(player.GetButton("Interact Right"))
            {
                keepUpright[6].transform.localScale = Vector3.one * 1.5f;
                keepUpright[4].transform.localScale = Vector3.one;
            }
            else
            {
                keepUpright[6].transform.localScale = Vector3.one;
                keepUpright[4].transform.localScale = Vector3.one;
            }
        }
        catch {}
        try
        {
            if(player.GetButton("Interact Left2"))
            {
                keepUpright[5].transform.localScale = Vector3.one * 1.5f;
                keepUpright[7].transform.localScale = Vector3.one;
            }
            else if(player.GetButton("Interact Right2"))
            {
                keepUpright[7].transform.localScale = Vector3.one * 1.5f;
                keepUpright[5].transform.localScale = Vector3.one;
            }
            else
            {
                keepUpright[7].transform.localScale = Vector3.one;
                keepUpright[5].transform.localScale = Vector3.one;
            }
        }
        catch {}
        try
        {
            if(player.GetButton("Jump"))
            {
                keepUpright[8].transform.localScale = Vector3.one * 1.5f;
            }
            else
            {
                keepUpright[8].transform.localScale = Vector3.one;
            }
        } catch {}
    }
    void LateUpdate()
    {
        // With spawnDuration 1 and targetScale 0.75, the scale 0.25 s after enabling is 0.75 times
        // spawnCurve at 0.25, and it is a flat 0.75 after that. With a duration of 0 this branch
        // never runs, so there is no division by zero.
        if(Time.time - spawnTime < spawnDuration)
        {
            transform.localScale = Vector3.one * targetScale * spawnCurve.Evaluate((Time.time - spawnTime)/spawnDuration);
        }   
        else
        {
            transform.localScale = Vector3.one * targetScale;
        } 
        
        if(matchTargetPosition)
        {
            screen = Camera.main.WorldToScreenPoint(ButtonPromptReference.Main.position);
            viewport = Camera.main.ScreenToViewportPoint(screen);
            // Subtracting half the screen moves the origin to the centre. On a 1920x1080 screen,
            // viewport (0.5, 0.5) gives (0, 0) and (1, 1) gives (960, 540). Screen.width/2 is
            // integer division.
            targetPosition = new Vector2(viewport.x * Screen.width - Screen.width/2, viewport.y * Screen.height - Screen.height/2);
        }

        
        Vector3 targetRotation = CameraOperator.ActiveVirtualCamera.VirtualCameraGameObject.transform.rotation.eulerAngles;
        
        // Only the camera's z roll is kept, so the prompt counters roll but not pitch or yaw.
        targetRotation.x = 0;
        targetRotation.y = 0;

        // A camera roll of 30 degrees gives the anchor a local z of -30 and icons 0 to 3 a local z
        // of +30. Icons 4 to 8 are not rotated.
        rotationAnchor.localRotation = Quaternion.Euler(targetRotation * -1);
        for(int i=0; i < 4; i++)
        {
            keepUpright[i].localRotation = Quaternion.Euler(targetRotation);
        }
    }
}
