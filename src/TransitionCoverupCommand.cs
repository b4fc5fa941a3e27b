/*
 * Coroutines that play the screen transition on the Animator attached to the scene's LevelManager
 * and wait out its length. Callers must yield on them to hold back until the cover has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class TransitionCoverupCommand
{
    public static IEnumerator CoverupBegin()
    {
        var animator = GetTransitionAnimator();

        // Starts the clip at its midpoint, normalized time 0.5, rather than at the beginning.
        animator.Play("Transition", -1, 0.5f);
        // The state info describes the played state from the next frame on.
        yield return null;
        Debug.Log($"Close Transition: {animator.GetCurrentAnimatorStateInfo(0).length}");
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length + .02f);
    }

    public static IEnumerator CoverupEnd()
    {
        var animator = GetTransitionAnimator();

        animator.Play("TransitionAway");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length + .02f);
    }

    static Animator GetTransitionAnimator()
    {
        return Object.FindObjectOfType<LevelManager>().GetComponent<Animator>();
    }
}
