/*
 * Holds the beatmap options as serializable indices, with getters that turn them into gameplay
 * values, and saves the profile whenever the options menu reports that the player backed out of
 * it.
 */
using UnityEngine;

[System.Serializable]
public class StorableBeatmapOptions
{
    // common options
    public int useAssistModeIndex = 0;
    public int songSpeedIndex = 0; // 0 == normal speed,  1 == slow, 2 == fast
    public int scrollSpeedIndex = 4;
    public int noFailIndex = 0;

    // common getters
    public bool useAssistMode => useAssistModeIndex != 0;
    public float songSpeed
    {
        get
        {
            switch (songSpeedIndex)
            {
                case 1:
                    return 0.75f;
                case 2:
                    return 1.5f;
                default:
                    return 1.0f;
            }
        }
    }
    /// <summary>
    /// Index 4 gives 5 / 5 = 1.0 and index 0 gives 5.0, so a larger index means a smaller value.
    /// </summary>
    public float scrollSpeed => 5f / (scrollSpeedIndex + 1f);
    public bool noFail => noFailIndex != 0;
}
public class BeatmapOptionsStorage : MonoBehaviour
{
    public BeatmapOptionsMenu beatmapOptionsMenu;

    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // when back out of menu
        if (beatmapOptionsMenu.leftFocus)
        {
            FileStorage.profile.SaveBeatmapOptions();
        }
    }
}
