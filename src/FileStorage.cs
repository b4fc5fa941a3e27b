/*
 * Static shortcuts to the live controller instance and its current profile, so game code can reach
 * options, dialogue variables, story progress and saving without holding references; every access
 * goes through FileStorageController.instance.
 */
using Rewired;
using UnityEngine;

public static class FileStorage
{
    static FileStorageController instance => FileStorageController.instance;
    
    public static System.Collections.Generic.IList<string> profileFolders => instance.profiles.folders;
    
    public static ProfileInfo profile => instance.profile;
    public static DialogueVariableStorageController variablesController => instance.variablesController;
    public static SystemOptions options => instance.options;
    
    public static DialogueVariables variables => instance.profile.variables;
    public static StoryProgress progress => instance.profile.progress;
    public static StorableBeatmapOptions beatmapOptions => instance.profile.beatmapOptions;
    
    public static void SaveSettings ()
    {
        instance.SaveSettings();
    }

    public static void SaveOptions()
    {
        instance.profile.SaveBeatmapOptions();
    }

    /// <summary>
    /// Clears the in-memory dialogue variables and every PlayerPrefs key, including the fallbacks
    /// the played flags read, but writes nothing to the profile files.
    /// </summary>
    public static void ResetProgress()
    {
        variables.ClearAllVariables();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets the played flags to fixed values, then writes only the variable file to disk.
    /// </summary>
    public static void SetProgressToTrainStation()
    {
        variables.playedTutorial = true;
        variables.playedEmptyDiary = true;
        variables.playedProperRhythm = true;
        variables.playedMirror = true;
        variables.playedForeverNow = true;
        variables.playedWaiting = false;
        profile.SaveVariables();
    }
}
