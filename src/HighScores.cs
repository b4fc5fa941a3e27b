/*
 * Defines the saved high score data and how it round-trips through Unity's JsonUtility, which
 * cannot store dictionaries. Each class keeps a runtime dictionary for lookups and a serialized
 * list for the file. The dictionary is copied into the list before serialization, and the list
 * back into the dictionary after deserialization.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One timing name and its hit count, the list form of a dictionary entry.
/// </summary>
[System.Serializable]
public class NoteCount {
    public string timing;
    public int count;
    public NoteCount(string timing, int count) {
        this.timing = timing;
        this.count = count;
    }
}

[System.Serializable]
public class HighScoreItem : ISerializationCallbackReceiver
{
    // Created during initialization
    public string song;
    public int score;
    public float accuracy;
    public int maxCombo;
    public List<NoteCount> notes;
    public Modifiers modifierMask;
    
    // Created during runtime
    [System.NonSerialized] public Dictionary<string, int> _notes;

    public HighScoreItem(string song, int score, float accuracy, int maxCombo, Dictionary<string, int> notes, Modifiers modifierMask)
    {
        this.song = song;
        this.score = score;
        this.accuracy = accuracy;
        this.maxCombo = maxCombo;
        this._notes = notes;
        this.modifierMask = modifierMask;
    }

    public void OnAfterDeserialize() {
        _notes = new Dictionary<string, int>();
        // A repeated timing name in the file makes Add throw.
        foreach(NoteCount noteItem in notes) {
            _notes.Add(noteItem.timing, noteItem.count);
        }
    }

    public void OnBeforeSerialize() {
        notes = new List<NoteCount>();
        foreach(var noteItem in _notes) {
            notes.Add(new NoteCount(noteItem.Key, noteItem.Value));
        }
    }
}

[System.Serializable]
public class HighScoreList : ISerializationCallbackReceiver
{
    /// <summary>
    /// Filled only for serialization; after loading it is emptied once its items are moved into
    /// _highScores.
    /// </summary>
    [SerializeField] public List<HighScoreItem> highScores = new List<HighScoreItem>();
    public Dictionary<string, HighScoreItem> _highScores = new Dictionary<string, HighScoreItem>();

    /// <summary>
    /// Stores the run and returns true if it is the song's first accepted score or strictly beats
    /// the stored one. Only runs with no modifiers or with double time alone are accepted, so a
    /// no-fail run never counts. A tie returns false.
    /// </summary>
    public bool ReplaceHighScore(string song, int score, float accuracy, int maxCombo, Dictionary<string, int> notes, Modifiers modifierMask) {
        if(_highScores.TryGetValue(song, out HighScoreItem item)) {
            if(score > item.score &&
                (modifierMask == Modifiers.None || modifierMask == Modifiers.DoubleTime)) {
                item.score = score;
                item.accuracy = accuracy;
                item.maxCombo = maxCombo;
                item._notes = notes;
                item.modifierMask = modifierMask;
                return true;
            }
            return false;
        } else if(modifierMask == Modifiers.None || modifierMask == Modifiers.DoubleTime) {
            _highScores[song] = new HighScoreItem(song, score, accuracy, maxCombo, notes, modifierMask);
            return true;
        }
        return false;
    }

    /// <summary>
    /// An unknown song gets a fresh zero-score item that is not added to the list.
    /// </summary>
    public HighScoreItem GetScoreItem(string song) {
        if(_highScores.TryGetValue(song, out HighScoreItem item)) return item;
        return new HighScoreItem(song, 0, 0, 0, new Dictionary<string, int>(), Modifiers.None);
    }

    public void OnAfterDeserialize() {
        _highScores = new Dictionary<string, HighScoreItem>();
        foreach(HighScoreItem item in highScores) {
            // Two items with the same song make Add throw.
            _highScores.Add(item.song, item);
        }
        // The list is rebuilt from the dictionary before every save, so clearing it here leaves no
        // stale copies.
        highScores.Clear();
    }

    public void OnBeforeSerialize() {
        highScores.Clear();
        foreach(KeyValuePair<string, HighScoreItem> kvp in _highScores) {
            highScores.Add(kvp.Value);
        }
    }
}
