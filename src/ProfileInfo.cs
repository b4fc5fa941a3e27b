/*
 * Represents one player profile, stored as a folder of separate files named by its GUID, plus an
 * ordered list of profile folders. Callers must set the paths with FillPaths before any load or
 * save. Each Load method reads its file and, if reading or parsing throws, replaces the data with
 * a default and writes that default back. LoadAll and SaveAll run the five parts in a fixed order,
 * and saving variables clears their dirty flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;

[Serializable]
public class ProfileMetadata
{
    public string profileName;
    public ulong playtime;
}

/// <summary>
/// Folder names in display order, index 0 being first; entries are the strings from
/// ProfileInfo.folder.
/// </summary>
[Serializable]
public struct ProfileFolderList
{
    public List<string> folders;
    
    /// <summary>
    /// Inserts at the front without checking for an existing entry, so adding the same profile
    /// twice leaves a duplicate.
    /// </summary>
    public void AddProfile (ProfileInfo profile)
    {
        this.folders.Insert(0, profile.folder);
    }

    /// <summary>
    /// Removes the first matching entry if there is one, then inserts at the front, so an unknown
    /// profile ends up added.
    /// </summary>
    public void MakeProfileFirst (ProfileInfo profile)
    {
        var guid = profile.folder;
        this.folders.Remove(guid);
        this.folders.Insert(0, guid);
    }

    /// <summary>
    /// Example: with folders A, B, C, index 2 gives C, A, B; an index outside the list throws.
    /// </summary>
    public void MakeProfileFirst (int index)
    {
        var guid = this.folders[index];
        this.folders.RemoveAt(index);
        this.folders.Insert(0, guid);
    }
}

public class ProfileInfo
{
    public const string VersionFilename = "format-version.txt";
    public const string MetadataFilename = "profile-metadata.json";
    public const string GameplaySettingsFilename = "gameplay-settings.json";
    public const string VariableStorageFilename = "variable-storage.json";
    public const string StoryProgressFilename = "story-progress.json";

    public Guid guid;
    public int version;
    public ProfileMetadata metadata;
    public DialogueVariables variables;
    public StoryProgress progress;
    public StorableBeatmapOptions beatmapOptions;
    public SystemOptions options;

    
    public string profilePath;
    public string versionPath;
    public string metadataPath;
    public string optionsPath;
    public string variablesPath;
    public string progressPath;

    /// <summary>
    /// Uppercase hyphenated GUID text (8-4-4-4-12 hex digits), used as the profile's folder name.
    /// </summary>
    public string folder => guid.ToString("D").ToUpper();
    
    /// <summary>
    /// Leaves all data and paths unset; FillPaths and LoadAll must follow before the profile is
    /// used.
    /// </summary>
    public ProfileInfo(Guid guid)
    {
        this.guid = guid;
    }

    /// <summary>
    /// Builds a new in-memory profile with a fresh GUID; nothing is written until paths are filled
    /// and the parts are saved.
    /// </summary>
    public ProfileInfo(string name, int version)
    {
        this.guid = Guid.NewGuid();
        this.version = version;
        this.metadata = new ProfileMetadata {profileName = name};
        this.variables = new DialogueVariables();
        this.beatmapOptions = new StorableBeatmapOptions();
        this.progress = new StoryProgress(5, QuaroRaController.itemIndex);
        SetDefaultStoryProgress();
    }
    
    public void FillPaths (string profilesPath)
    {
        this.profilePath = Path.Combine(profilesPath, folder);
        this.versionPath = Path.Combine(this.profilePath, VersionFilename);
        this.metadataPath = Path.Combine(this.profilePath, MetadataFilename);
        this.optionsPath = Path.Combine(this.profilePath, GameplaySettingsFilename);
        this.variablesPath = Path.Combine(this.profilePath, VariableStorageFilename);
        this.progressPath = Path.Combine(this.profilePath, StoryProgressFilename);
    }

    public void CreateDirectory ()
    {
        Directory.CreateDirectory(this.profilePath);
    }

    /// <summary>
    /// On missing or non-numeric text, keeps the current version and writes it out.
    /// </summary>
    public int LoadVersion ()
    {
        try
        {
            this.version = int.Parse(File.ReadAllText(this.versionPath));
        }
        catch (Exception)
        {
            SaveVersion();
        }
        return this.version;
    }

    public ProfileMetadata LoadMetadata ()
    {
        try
        {
            var json = File.ReadAllText(this.metadataPath);
            this.metadata = JsonUtility.FromJson<ProfileMetadata>(json);
        }
        catch (Exception)
        {
            this.metadata = new ProfileMetadata();
            SaveMetadata();
        }
        return this.metadata;
    }

    public StorableBeatmapOptions LoadBeatmapOptions ()
    {
        try
        {
            var json = File.ReadAllText(this.optionsPath);
            this.beatmapOptions = JsonUtility.FromJson<StorableBeatmapOptions>(json);
        }
        catch (Exception)
        {
            this.beatmapOptions = new StorableBeatmapOptions ();
            SaveBeatmapOptions();
        }
        return this.beatmapOptions;
    }

    public DialogueVariables LoadVariables ()
    {
        try
        {
            var json = File.ReadAllText(this.variablesPath);
            // JsonUtility calls OnAfterDeserialize on the result, which rebuilds the variable
            // dictionaries from the saved lists.
            this.variables = JsonUtility.FromJson<DialogueVariables>(json);
        }
        catch (Exception)
        {
            this.variables = new DialogueVariables();
            SaveVariables();
        }
        return this.variables;
    }

    /// <summary>
    /// Always starts from a fresh StoryProgress; only when LoadAndApply reports failure are the
    /// default unlocks applied and the file rewritten.
    /// </summary>
    public StoryProgress LoadProgress ()
    {
        this.progress = new StoryProgress(5, QuaroRaController.itemIndex);
        if (!this.progress.LoadAndApply(this.progressPath)) 
        {
            SetDefaultStoryProgress();
            SaveProgress();
        }
        
        return this.progress;
    }

    /// <summary>
    /// Requires songStats to hold at least four entries; the first four songs start unlocked.
    /// </summary>
    void SetDefaultStoryProgress()
    {
        this.progress.songStats[0].isUnlocked = true;
        this.progress.songStats[1].isUnlocked = true;
        this.progress.songStats[2].isUnlocked = true;
        this.progress.songStats[3].isUnlocked = true;
    }

    public void LoadAll ()
    {
        LoadVersion();
        LoadMetadata();
        LoadBeatmapOptions();
        LoadVariables();
        LoadProgress();
    }

    public void SaveVersion ()
    {
        File.WriteAllText(this.versionPath, this.version.ToString());
    }

    public void SaveMetadata ()
    {
        var json = JsonUtility.ToJson(this.metadata);
        File.WriteAllText(this.metadataPath, json);
    }

    public void SaveBeatmapOptions ()
    {
        var json = JsonUtility.ToJson(this.beatmapOptions);
        File.WriteAllText(this.optionsPath, json);
    }

    /// <summary>
    /// JsonUtility calls OnBeforeSerialize first, so the dictionaries are flattened into the lists
    /// before writing.
    /// </summary>
    public void SaveVariables ()
    {
        var json = JsonUtility.ToJson(this.variables);
        File.WriteAllText(this.variablesPath, json);
        // Cleared only after the write returns, so a write that throws leaves the unsaved marker
        // set.
        this.variables.dirty = false;
    }

    public void SaveProgress ()
    {
        this.progress.Save(this.progressPath);
    }

    public void SaveAll ()
    {
        SaveVersion();
        SaveMetadata();
        SaveBeatmapOptions();
        SaveVariables();
        SaveProgress();
    }
}
