/*
 * A static list, shared by all instances, pairs note indices with effect objects. Code registers
 * an effect for a note and later toggles it off by that index. Update only copies the list
 * reference into a serialized field so the shared list shows in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using AnimEvents;

public class SetpieceBeatballFXTracker : MonoBehaviour
{
    public List<FXTrack> separateTracker;
    public static List<FXTrack> FXTracks = new List<FXTrack>();

    private void Update()
    {
        separateTracker = FXTracks;
    }

    [System.Serializable]
    public class FXTrack
    {
        public GameObject obj;
        public int noteIndex;

        public FXTrack(GameObject obj, int noteIndex)
        {
            this.obj = obj;
            this.noteIndex = noteIndex;
        }
    }
    
    public static GameObject IndexExists(int index)
    {
        FXTracks.RemoveAll(t => t.obj == null);   // effects destroyed since, by a scene change or cleanup
        foreach (FXTrack t in FXTracks)
        {
            
            if (t.noteIndex == index)
            {
                return t.obj;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the first object registered for an index is kept while it exists; later registrations for the same
    /// index are ignored.
    /// </summary>
    public static void SetTrack(GameObject obj, int index)
    {
        if (IndexExists(index) != null)
        {
            return;
        }

        FXTracks.Add(new FXTrack(obj, index));
    }

    public static void DisableIndex(int index)
    {
        var obj = IndexExists(index);
        if (obj == null)
        {
            return;
        }
        // Calls the object's IAnimEvents UtilityToggle before removing its entry; the object
        // itself is not destroyed.
        obj.GetComponent<IAnimEvents>().UtilityToggle();

        for (int i = 0; i < FXTracks.Count; i++)
        {
            if (FXTracks[i].noteIndex == index)
            {
                FXTracks.RemoveAt(i);
                return;
            }
        }
    }
}
