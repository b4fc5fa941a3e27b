/*
 * Holds an Animator reference, but Update only returns early when it is null and does nothing
 * else.
 */
using UnityEngine;

public class AnimatorProfiler : MonoBehaviour
{
    public Animator animator;
    void Update()
    {
        if(animator == null) return;
    }
}
