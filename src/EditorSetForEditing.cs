/*
 * Switches a list of objects between two setups. OdinSetForPlay sets each object active to its
 * stored state and OdinSetForEdit sets the opposite, so each object is on in exactly one mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorSetForEditing : MonoBehaviour
{
    [System.Serializable]
    public class PlayState
    {
        public GameObject obj;
        public bool state = false;
    }
    
    public List<PlayState> playObj;

    public void OdinSetForPlay()
    {
        foreach(var group in playObj)
        {
            group.obj.SetActive(group.state);
        }
    }
    public void OdinSetForEdit()
    {
        foreach(var group in playObj)
        {
            group.obj.SetActive(!group.state);
        }
    }
}
