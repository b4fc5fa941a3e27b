/*
 * Holds the intermission menu state shared with its controller: the options offered, the
 * highlighted column, the health threshold for a break, the healing rate, and the flags and timer
 * for playing the chosen event.
 */
using System.Collections.Generic;
using UnityEngine;

public enum SetlistIntermissionEventType : byte {
    ContinueTheShow,
    TakeABreak,
}

public class SetlistIntermission : MonoBehaviour {
    public readonly List<SetlistIntermissionEventType> eventOptions = new List<SetlistIntermissionEventType>();

    public byte columnCount = 3;
    public byte columnSelected;

    [Space] public byte maxHitPointsToTakeABreak = 70;
    [Space] public float healingSpeed = 10;

    [HideInInspector] public bool shouldUIBeUpdated;
    [HideInInspector] public bool isPlayingEvent;
    [HideInInspector] public bool shouldLoadNextScene;
    [HideInInspector] public float timeToLoadNextScene = -1;
}
