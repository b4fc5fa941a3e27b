/*
 * Base for a per-scene controller that Yarn dialogue scripts drive. set_group_state picks an
 * AnimGroup by index and switches its virtual camera, its enable or disable event and its two
 * object lists. anim_command goes to HandleCommand, which is empty here for subclasses to
 * override. Instance has a protected setter, so a subclass must assign it before either command
 * runs. Preload and LoadLevel hand off to LevelManager.
 */
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;


public abstract class SceneAnimMaster : MonoBehaviour
{
    [System.Serializable]
    public class AnimGroup
    {
        public GameObject vcam;

        [SerializeField]
        public UnityEngine.Events.UnityEvent OnVCamEnable;
        [SerializeField]
        public UnityEngine.Events.UnityEvent OnVCamDisable;

        public List<GameObject> enableObjects = new List<GameObject>();
        public List<GameObject> disableObjects = new List<GameObject>();

        void ToggleVCam()
        {
            bool state = vcam.activeSelf ? false : true;
            SetState(state, true);
        }

        /// <summary>
        /// A null vcam skips the camera and both events, but the object lists are still switched.
        /// True enables enableObjects and disables disableObjects, and false does the reverse.
        /// </summary>
        public void SetState(bool state, bool toggleObjects = true)
        {
            if(vcam != null)
            {
                vcam.SetActive(state);
                if(state) OnVCamEnable.Invoke();
                else OnVCamDisable.Invoke();
            }

            if(!toggleObjects) return;
            
            foreach(GameObject enObj in enableObjects)
            {
                enObj.SetActive(state);
            }
            foreach(GameObject disObj in disableObjects)
            {
                disObj.SetActive(!state);
            }
        }
    }

    static public SceneAnimMaster Instance {get; protected set;} 

    public List<AnimGroup> animGroups = new List<AnimGroup>();
    public static List<AnimGroup> Groups {get {return Instance.animGroups; } } 

    [YarnCommand("set_group_state")]
    static public void SetGroupState(int i, bool state)
    {
        // Groups reads through Instance, so these guards cover a missing or empty list but not a
        // missing Instance.
        if(Groups == null) return;
        if(Groups.Count < 1 ) return;
        Instance.GroupStateExtension(i, state);
    }
    protected virtual void GroupStateExtension(int i, bool state)
    {
        // With 3 groups, i = 7 becomes 2 and i = -1 becomes 0, so an out-of-range command hits the
        // nearest group instead of throwing.
        i = Mathf.Clamp(i,0, Groups.Count -1);
        Groups[i].SetState(state);
    }

    [YarnCommand("anim_command")]
    static public void AnimCommand(int i, string command)
    {
        Instance.HandleCommand(i, command);
    }
    protected virtual void HandleCommand(int i, string command)
    {

    }

    public void Preload(string sceneIndex)
    {
        LevelManager.PreloadLevel(sceneIndex, 0);
    }
    public void LoadLevel()
    {
        LevelManager.LoadLevel();
    }
}
