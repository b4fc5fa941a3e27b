/*
 * Plays the named animator state each time the object is enabled, and needs an Animator on the
 * same GameObject.
 */
using UnityEngine;

public class OnEnablePlayAnim : MonoBehaviour
{
    public string clip = "";
    void OnEnable()
    {
        GetComponent<Animator>().Play(clip);
    }
}
