/*
 * Lets the player tune the rhythm timing offset after a calibration run. Start suggests the
 * negated, rounded average delay of that run. Update nudges it from the player's inputs and writes
 * each change straight to FileStorage.options in seconds, until Interact loads the next scene.
 */
using UnityEngine;
using TMPro;
using Rewired;
using FMODUnity;

public class OffsetWizard : MonoBehaviour
{
    public TextMeshProUGUI no;
    public TextMeshProUGUI recOffset;
    public TextMeshProUGUI setOffset;
    public EventReference thumpEvent;
    public string loadLevel;

    private Player rewired; //rewired player object

    public SystemOptions options {
        get {
            return FileStorage.options;
        }
    }

    private float timingOffset;

    void Start() {
        rewired = ReInput.players.GetPlayer(0);
        // An average delay of 23.6 ms, for example, gives -24 ms, stored as -0.024.
        timingOffset = Mathf.Round(-QuaroRaController.prevAvgLatency);
        FileStorage.options.rhythmTrackerPositionOffset = timingOffset/1000f;
        recOffset.text = "RECOMMENDED OFFSET: " + timingOffset + "ms";
    }

    void Update()
    {
        // Horizontal moves the offset by 1 ms, Interact Right and Interact Left by 10 ms.
        if(rewired.GetButtonDown("Horizontal")) {
            timingOffset++;
            FileStorage.options.rhythmTrackerPositionOffset = timingOffset/1000f;
        }

        if(rewired.GetNegativeButtonDown("Horizontal")) {
            timingOffset--;
            FileStorage.options.rhythmTrackerPositionOffset = timingOffset/1000f;
        }

        if(rewired.GetButtonDown("Interact Right")) {
            timingOffset+=10;
            FileStorage.options.rhythmTrackerPositionOffset = timingOffset/1000f;
        }

        if(rewired.GetButtonDown("Interact Left")) {
            timingOffset-=10;
            FileStorage.options.rhythmTrackerPositionOffset = timingOffset/1000f;
        }

        setOffset.text = "SET OFFSET: " + Mathf.Round(timingOffset) + "ms";

        if(rewired.GetButtonDown("Interact")) {
            LevelManager.LoadLevel(loadLevel);
        }
    }
}
