/*
 * Declares a run flag and an Animator field; its Start and Update callbacks contain no code.
 */
using UnityEngine;
using Rewired;

public class PauseMenuBack : MonoBehaviour
{
    private bool runAnimation;

    private Animator animator;

    void Start()
    {

    }

    void Update()
    {
        
    }
}
