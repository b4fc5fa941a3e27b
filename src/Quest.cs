/*
 * Holds a quest's state in a string-keyed flag dictionary. Title and status are stored as the
 * "title" and "status" entries, beside any custom flags. Start, Complete and Fail set status to
 * "incomplete", "completed" and "failed" without checking the current value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Quest
{
    public Dictionary<string, object> flags = new Dictionary<string, object>( );

    public string title
    {
        get { return (string)flags["title"]; }
        private set { flags["title"] = value; }
    }
    public string status
    {
        get { return (string)flags["status"]; }
        private set { flags["status"] = value; }
    }

    public bool untracked => status == "untracked";
    public bool incomplete => status == "incomplete";
    public bool completed => status == "completed";
    public bool failed => status == "failed";

    public Quest(string title)
    {
        this.title = title;

        status = "untracked";
    }

    /// <summary>
    /// A missing key returns false with default(T). A stored value of another type throws on the
    /// cast, since unboxing needs the exact type: an int flag can't be read as float.
    /// </summary>
    public bool TryGetFlag<T>(string flagName, out T flagValue)
    {
        object foundFlagValue;
        if (flags.TryGetValue(flagName, out foundFlagValue))
        {
            flagValue = (T)foundFlagValue;
            return true;
        }
        flagValue = default(T);
        return false;
    }

    public void Start()
    {
        status = "incomplete";
    }

    public void Complete()
    {
        status = "completed";
    }

    public void Fail()
    {
        status = "failed";
    }
}
