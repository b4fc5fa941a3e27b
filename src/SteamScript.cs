/*
 * Logs the Steam persona name at start when Steam is initialized, and sets achievements through
 * Steamworks.
 */
using UnityEngine;
using Steamworks;

public class SteamScript : MonoBehaviour

{
    private void Start()
    {
        if (SteamManager.Initialized)
            Debug.Log(SteamFriends.GetPersonaName() + " is connected to STEAMWORKS!");

    }

    private const string logtag = "SteamScript";
    private static readonly ILogger logger = Debug.unityLogger;

    public void call_achievement(string achievementId)
    {
        // Does nothing, and logs nothing, when Steam is not initialized. StoreStats follows each
        // set so the unlock is uploaded.
        if (SteamManager.Initialized)
        {
            SteamUserStats.SetAchievement(achievementId);
            SteamUserStats.StoreStats();
            Debug.Log("Achievement " + achievementId + " was set");
        }
    }
}
