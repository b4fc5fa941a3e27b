/*
 * Holds one profile's dialogue variables as loose name-to-value entries plus per-quest flags.
 * Names of the form $q_<quest>_<flag> go into quests, and everything else goes into one
 * dictionary. Typed properties wrap well-known names with defaults, and song unlock helpers derive
 * names from song keys. Every change marks the store dirty and, while playing, asks cutscene scene
 * objects to refresh. Unity serialization does not write the dictionaries, so the serialization
 * callbacks flatten them into three typed lists before saving and rebuild them after loading.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Name/value pair used only as a serializable row when string variables are flattened for JSON;
/// NumberVar and BoolVar play the same role for floats and bools.
/// </summary>
[Serializable]
public class StringVar
{
    public string name;
    public string value;

    public StringVar(string name, string value)
    {
        this.name = name;
        this.value = value;
    }
}

[Serializable]
public class NumberVar
{
    public string name;
    public float value;

    public NumberVar(string name, float value)
    {
        this.name = name;
        this.value = value;
    }
}

[Serializable]
public class BoolVar
{
    public string name;
    public bool value;

    public BoolVar(string name, bool value)
    {
        this.name = name;
        this.value = value;
    }
}

[Serializable]
public class DialogueVariables : ISerializationCallbackReceiver
{
    /// <summary>
    /// Plain variables keyed by their full name including the leading $; values are boxed string,
    /// float or bool, the only types the SetValue overloads store.
    /// </summary>
    public Dictionary<string, object> variables = new Dictionary<string, object>();
    /// <summary>
    /// Quest flag variables, keyed by the quest part of a $q_ name; OnBeforeSerialize rebuilds each
    /// flag's full name from this key and the flag key.
    /// </summary>
    public Dictionary<string, Quest> quests = new Dictionary<string, Quest>();
    /// <summary>
    /// The three lists are empty between saves: they are filled just before serialization, then
    /// drained and cleared right after deserialization.
    /// </summary>
    public List<StringVar> strings = new List<StringVar>();
    public List<NumberVar> numbers = new List<NumberVar>();
    public List<BoolVar> bools = new List<BoolVar>();
    public static readonly HashSet<Type> allowedTypes = new HashSet<Type>()
    {
        typeof(bool), typeof(float), typeof(string),
    };

    /// <summary>
    /// Set by every change and by quest creation; cleared by ProfileInfo.SaveVariables and after
    /// loading, so it means unsaved changes exist.
    /// </summary>
    [NonSerialized]
    public bool dirty;

    // True while OnAfterDeserialize replays the saved entries: a replayed day or time keeps the saved
    // count of visited areas
    [NonSerialized]
    private bool replaying;

    public string difficulty
    {
        // Reads succeed only when the stored object already has the requested type, so a name
        // holding a float would make this return the default Easy.
        get => GetValueDefault("$difficulty", "Easy");
        set => SetValue("$difficulty", value);
    }

    public bool playedTutorial
    {
        // When the profile has no such variable, falls back to the PlayerPrefs integer key and
        // treats any nonzero value as true; the other played and episode flags below work the same
        // way.
        get => GetValueDefault("$played_tutorial", PlayerPrefs.GetInt("PlayedTutorial", 0) != 0);
        set => SetValue("$played_tutorial", value);
    }
    public bool playedWaiting
    {
        get => GetValueDefault("$played_waiting", PlayerPrefs.GetInt("PlayedWaiting", 0) != 0);
        set => SetValue("$played_waiting", value);
    }
    public bool playedEmptyDiary
    {
        get => GetValueDefault("$played_empty_diary", PlayerPrefs.GetInt("PlayedEmptyDiary", 0) != 0);
        set => SetValue("$played_empty_diary", value);
    }
    public bool playedMirror
    {
        get => GetValueDefault("$played_mirror", PlayerPrefs.GetInt("PlayedMirror", 0) != 0);
        set => SetValue("$played_mirror", value);
    }
    public bool playedForeverNow
    {
        get => GetValueDefault("$played_forever_now", PlayerPrefs.GetInt("PlayedForeverNow", 0) != 0);
        set => SetValue("$played_forever_now", value);
    }
    public bool playedProperRhythm
    {
        get => GetValueDefault("$played_proper_rhythm", PlayerPrefs.GetInt("PlayedProperRhythm", 0) != 0);
        set => SetValue("$played_proper_rhythm", value);
    }

    public bool episodePointEightComplete
    {
        get => GetValueDefault("$episode_point_eight_complete", PlayerPrefs.GetInt("EpisodePointEightComplete", 0) != 0);
        set => SetValue("$episode_point_eight_complete", value);
    }
    
    public int currentDay
    {
        // Numbers are stored as floats, so the default must be 0f for the type check to match; the
        // cast truncates, e.g. a stored 2.7 reads as 2.
        get => (int) GetValueDefault("$current_day", 0f);
        // The int converts to float and takes the float SetValue overload, which itself also
        // zeroes areasVisited for this name.
        set { SetValue("$current_day", value); areasVisited = 0; }
    }
    public int currentTime
    {
        get => (int) GetValueDefault("$current_time", 0f);
        set { SetValue("$current_time", value); areasVisited = 0; }
    }
    public int areasVisited
    {
        get => (int) GetValueDefault("$areas_visited", 0f);
        set => SetValue("$areas_visited", value);
    }

    public string currentScene
    {
        get => GetValueDefault("$current_scene", "C2_Shack");
        set => SetValue("$current_scene", value);
    }

    public int currentSpawn
    {
        get => (int) GetValueDefault("$current_spawn", 0f);
        set => SetValue("$current_spawn", value);
    }
    public string follower
    {
        get => GetValueDefault("$follower", "");
        set => SetValue("$follower", value);
    }

    /// <summary>
    /// Quest-shaped names are looked up only among quest flags, never in the plain dictionary.
    /// Other names need an exact key and a stored value of type T.
    /// </summary>
    public bool TryGetValue<T>(string variableName, out T result)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            if (TryGetQuest(questName, out var quest) && quest.TryGetFlag<T>(flagName, out var flag))
            {
                result = flag;
                return true;
            }
        }
        else
        {
            if (variables.TryGetValue(variableName, out var obj) && obj is T cast)
            {
                result = cast;
                return true;
            }
        }

        result = default;
        return false;
    }

    public bool Contains(string variableName)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            return TryGetQuest(questName, out var quest) && quest.flags.ContainsKey(flagName);
        }
        return variables.ContainsKey(variableName);
    }
    
    /// <summary>
    /// T is inferred from the default, so the default's type decides which stored type counts as a
    /// hit; missing names and type mismatches both yield the default.
    /// </summary>
    public T GetValueDefault<T>(string variableName, T defaultValue)
    {
        if (TryGetValue(variableName, out T value))
            return value;
        else
        {
            return defaultValue;
        }
    }
    
    /// <summary>
    /// Storing replaces any previous value of any type under the name; a quest flag creates its
    /// quest on first write.
    /// </summary>
    public void SetValue(string variableName, string stringValue)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            Quest quest = GetOrMakeQuest(questName);
            quest.flags[flagName] = stringValue;
        }
        else
        {
            variables[variableName] = stringValue;
        }

        SignalUpdate(variableName);
    }

    public void SetValue(string variableName, float floatValue)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            Quest quest = GetOrMakeQuest(questName);
            quest.flags[flagName] = floatValue;
        }
        else
        {
            variables[variableName] = floatValue;
        }

        // Advancing the day or time starts a fresh count of visited areas, but not when a load
        // replays it; setting areasVisited comes back through this overload under another name, so
        // it does not recurse.
        if (!replaying && (variableName == "$current_day" || variableName == "$current_time"))
        {
            areasVisited = 0;
        }

        SignalUpdate(variableName);
    }

    public void SetValue(string variableName, bool boolValue)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            Quest quest = GetOrMakeQuest(questName);
            quest.flags[flagName] = boolValue;
        }
        else
        {
            variables[variableName] = boolValue;
        }

        SignalUpdate(variableName);
    }

    /// <summary>
    /// Example: $q_intro_done gives quest intro and flag done. $q_intro_big_done splits into three
    /// parts and is treated as a plain variable, as is any name without the $q_ prefix. Both outs
    /// are empty strings on failure.
    /// </summary>
    public static bool TrySplitQuestFlagNames(string variableName, out string questName, out string flagName)
    {
        if (variableName.StartsWith("$q_"))
        {
            var splits = variableName.Substring("$q_".Length).Split('_');
            if (splits.Length == 2)
            {
                questName = splits[0];
                flagName = splits[1];
                return true;
            }
        }

        questName = "";
        flagName = "";
        return false;
    }
    /// <summary>
    /// Adds a leading $ only when missing, so song_unlocked becomes $song_unlocked and
    /// $song_unlocked stays as it is.
    /// </summary>
    public static string MakeVarName(string variableName)
    {
        if (!variableName.StartsWith("$"))
        {
            variableName = "$" + variableName;
        }
        return variableName;
    }

    /// <summary>
    /// Creating a quest counts as a change even before any flag is written.
    /// </summary>
    public Quest GetOrMakeQuest(string questName)
    {
        if (!quests.TryGetValue(questName, out var quest))
        {
            quest = new Quest(questName);
            quests[questName] = quest;
            dirty = true;
        }

        return quest;
    }
    
    public bool TryGetQuest(string questName, out Quest quest)
    {
        return quests.TryGetValue(questName, out quest);
    }

    /// <summary>
    /// Returns true only when something was removed, and only then marks the store dirty and
    /// refreshes scene objects.
    /// </summary>
    public bool ClearVariable(string variableName)
    {
        if (TrySplitQuestFlagNames(variableName, out var questName, out var flagName))
        {
            if (quests.TryGetValue(questName, out var quest))
            {
                if (quest.flags.Remove(flagName))
                {
                    SignalUpdate(variableName);
                    return true;
                }
                else return false;
            }
            else return false;
        }
        else if (variables.Remove(variableName))
        {
            SignalUpdate(variableName);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Also empties the serialization lists, and signals once for the whole reset.
    /// </summary>
    public void ClearAllVariables()
    {
        variables.Clear();
        quests.Clear();
        bools.Clear();
        numbers.Clear();
        strings.Clear();
        SignalUpdate();
    }

    void SignalUpdate(string variableName)
    {
        dirty = true;
        if (Application.isPlaying)
            InGameCutsceneStuff.Runtime.CutsceneReferences.UpdateSceneObjectsLinkedToYarnVariables();
    }

    void SignalUpdate()
    {
        dirty = true;
        if (Application.isPlaying)
            InGameCutsceneStuff.Runtime.CutsceneReferences.UpdateSceneObjectsLinkedToYarnVariables();
    }

    /// <summary>
    /// Values of any type other than string, float or bool are left out of the saved lists.
    /// </summary>
    public void OnBeforeSerialize()
    {
        strings.Clear();
        numbers.Clear();
        bools.Clear();
        
        foreach (var pair in variables)
        {
            var obj = pair.Value;
            if (obj is string val)
                strings.Add(new StringVar(pair.Key, val));
            else if (obj is float vFloat)
                numbers.Add(new NumberVar(pair.Key, vFloat));
            else if (obj is bool vBool)
                bools.Add(new BoolVar(pair.Key, vBool));
        }

        // Quest flags are written back under their full $q_<quest>_<flag> names, so
        // OnAfterDeserialize can route them into quests again through SetValue.
        foreach (var questPair in quests) 
        {
            foreach (var flagPair in questPair.Value.flags) 
            {
                var obj = flagPair.Value;
                if (obj is string val)
                    strings.Add(new StringVar("$q_" + questPair.Key + "_" + flagPair.Key, val));
                else if (obj is float vFloat)
                    numbers.Add(new NumberVar("$q_" + questPair.Key + "_" + flagPair.Key, vFloat));
                else if (obj is bool vBool)
                    bools.Add(new BoolVar("$q_" + questPair.Key + "_" + flagPair.Key, vBool));
            }
        }
    }

    /// <summary>
    /// Replays every saved entry through SetValue, so names are split into quests just as when they
    /// were set; each type is restored from the list it came from.
    /// </summary>
    public void OnAfterDeserialize()
    {
        replaying = true;
        foreach (var s in strings)
            SetValue(s.name, s.value);
        foreach (var n in numbers)
            SetValue(n.name, n.value);
        foreach (var b in bools)
            SetValue(b.name, b.value);
        replaying = false;
        strings.Clear();
        numbers.Clear();
        bools.Clear();
        // Replaying through SetValue marked the store dirty, but freshly loaded data matches the
        // file, so the flag is cleared here.
        dirty = false;
    }
    
    /// <summary>
    /// Song keys map to variable names by replacing spaces and appending _unlocked, e.g. Big Song
    /// becomes $Big_Song_unlocked. With doNotOverwrite, false is written only when no bool is
    /// stored yet, so an unlocked song stays unlocked.
    /// </summary>
    public void LockSong(string songKey, bool doNotOverwrite = true)
    {
        string varName = MakeVarName(songKey.Replace(" ", "_") + "_unlocked");
        if (doNotOverwrite) {
            if (!TryGetValue(varName, out bool exists))
                SetValue(varName, false);
        }
        else
            SetValue(varName, false);
    }

    public void UnlockSong(string songKey)
    {
        SetValue(MakeVarName(songKey.Replace(" ", "_") + "_unlocked"), true);
    }
    
    /// <summary>
    /// A song with no stored state counts as unlocked unless the caller passes false.
    /// </summary>
    public bool GetSongUnlockedState(string songKey, bool defaultValue = true)
    {
        string varName = MakeVarName(songKey.Replace(" ", "_") + "_unlocked");
        return GetValueDefault(varName, defaultValue);
    }
}
