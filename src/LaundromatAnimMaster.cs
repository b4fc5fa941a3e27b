/*
 * Drives the laundromat cutscene for Beat and Quaver through the shared LaundromatAnimSwitcher. A
 * command at index 0 goes to Beat and any other index to Quaver, after it is mapped to a play
 * type. Switching a group on stores both characters' positions and hides their Root children.
 * Update then pins them to the target transforms every frame. Switching the group off restores the
 * stored positions and shows Root again. Start must run before any group or command call, so that
 * Instance and the trackers are set.
 */
using Platformer.Common;
using Platformer;
using UnityEngine;
using Naninovel;

public class LaundromatAnimMaster : SceneAnimMaster
{
    private bool applicationPlaying { get { return Application.isPlaying; } }


    public LaundromatAnimSwitcher animSwitcher;

    /// <summary>
    /// True while a group is switched on, and makes Update pin the characters each frame.
    /// </summary>
    private bool moveTo;
    /// <summary>
    /// Positions captured when a group turns on and restored through the motor when it turns off.
    /// </summary>
    private Vector3 storedBeatPos = Vector3.zero;
    private Vector3 storedQuaverPos = Vector3.zero;

    public Transform beatTargetPos;
    public Transform quaverTargetPos;

    public LaundromatAnimSwitcher.AnimTracker beat;
    public LaundromatAnimSwitcher.AnimTracker quaver;

    void Start()
    {
        Instance = this;
        beat = animSwitcher.beat;
        quaver = animSwitcher.quaver;
    }
    /// <summary>
    /// Any unknown command string maps to PlayType.none.
    /// </summary>
    protected LaundromatAnimSwitcher.PlayType GetPlayType(string command)
    {
        switch (command)
        {
            case "talk":
                return LaundromatAnimSwitcher.PlayType.talk;
            case "silent":
                return LaundromatAnimSwitcher.PlayType.silent;
            case "crouch":
                return LaundromatAnimSwitcher.PlayType.crouch;
            case "stand":
                return LaundromatAnimSwitcher.PlayType.stand;
            case "funnyface":
                return LaundromatAnimSwitcher.PlayType.funnyface;
        }
        return LaundromatAnimSwitcher.PlayType.none;
    }
    protected override void GroupStateExtension(int i, bool state)
    {
        moveTo = state;
        // Out-of-range indices are clamped, so 5 with three groups becomes 2.
        i = Mathf.Clamp(i, 0, Groups.Count - 1);
        Groups[i].SetState(state, false);
        if (state)
        {
            // Trackers are reset only when a group is switched on.
            animSwitcher.ResetTrackers();
        }
        foreach (var enableObject in Groups[i].enableObjects)
        {
            enableObject.SetActive(state);
        }
        foreach (var disableObject in Groups[i].disableObjects)
        {
            // Characters are matched by object name. Only their Root child is toggled, so the
            // motor object stays active and can still be repositioned.
            switch (disableObject.name)
            {
                case "Beat":
                    if (state) storedBeatPos = disableObject.transform.position;
                    else disableObject.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(storedBeatPos, true);
                    disableObject.transform.Find("Root").gameObject.SetActive(!state);
                    break;
                case "Quaver":
                    if (state) storedQuaverPos = disableObject.transform.position;
                    else disableObject.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(storedQuaverPos, true);
                    disableObject.transform.Find("Root").gameObject.SetActive(!state);
                    break;
                default:
                    disableObject.SetActive(!state);
                    break;
            }
        }
    }
    protected override void HandleCommand(int i, string command)
    {
        var playType = GetPlayType(command);
        // Index 0 addresses Beat, and every other index, not only 1, addresses Quaver.
        if (i == 0)
        {
            animSwitcher.beat.Play(playType);
        }
        else
        {
            animSwitcher.quaver.Play(playType);
        }
    }

    void Update()
    {
        // Only the first group's objects are pinned, whichever group was switched on.
        if (moveTo)
        {
            foreach (var disableObject in Groups[0].disableObjects)
            {
                switch (disableObject.name)
                {
                    case "Beat":
                        // Setting the position every frame holds the character on its target for
                        // as long as the group stays on.
                        disableObject.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(beatTargetPos.position, true);
                        break;
                    case "Quaver":
                        disableObject.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(quaverTargetPos.position, true);
                        break;
                }
            }
        }
    }


}
