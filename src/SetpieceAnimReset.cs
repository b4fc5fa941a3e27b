/*
 * At Start, records every descendant of the listed objects so that ResetStates can put them back.
 * The walk is depth-first and stores each child's active flag, world position and SpriteRenderer
 * enabled state. The listed root objects themselves are not recorded. Rotation and scale are not
 * captured, and the state as of Start is the state that gets restored.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetpieceAnimReset : MonoBehaviour
{
    [SerializeField] List<GameObject> useList = new List<GameObject>();
    List<ObjAndState> objects = new List<ObjAndState>();

    void Start()
    {
        foreach (GameObject o in useList)
        {
            RecursiveGetChild(o);
        }
    }

    void RecursiveGetChild(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        foreach (Transform child in obj.transform)
        {
            if (child == null)
            {
                continue;
            }
            
            SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();
            // An object listed together with one of its ancestors is recorded twice, which only
            // repeats its restore.
            objects.Add(new ObjAndState(child.gameObject, child.gameObject.activeSelf, renderer));
            RecursiveGetChild(child.gameObject);
        }
    }

    public void ResetStates()
    {
        Debug.Log("ResetStates()");
        foreach (ObjAndState s in objects)
        {
            s.obj.transform.position = s.savedPosition;
            s.obj.SetActive(s.state);

            // Objects with no SpriteRenderer have only their position and active flag restored.
            if (s.renderer != null)
            {
                s.renderer.enabled = s.enableRend;
            }
        }
    }

    struct ObjAndState
    {
        public GameObject obj;
        public bool state;
        public SpriteRenderer renderer;
        public bool enableRend;
        public Vector3 savedPosition;

        public ObjAndState(GameObject obj, bool state, SpriteRenderer renderer = null)
        {
            this.state = state;
            this.obj = obj;
            this.renderer = renderer;

            if (renderer != null)
            {
                // Read once at construction, so the renderer's enabled state at Start is what
                // ResetStates reapplies.
                enableRend = renderer.enabled;
            }
            else
            {
                enableRend = false;
            }

            savedPosition = obj.transform.position;
        }
    }
}
