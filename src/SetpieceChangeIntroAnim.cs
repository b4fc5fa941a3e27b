/*
 * Each time the object is enabled, replays the animation state picked by an index set through
 * SetIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetpieceChangeIntroAnim : MonoBehaviour
{
    [SerializeField] List<string> animNames = new List<string>();
    int usingIndex = -1;
    Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        // Start resets the index, so a SetIndex call made before Start plays on the first enable only.
        usingIndex = -1;
    }

    void OnEnable()
    {
        if (usingIndex >= 0 && usingIndex < animNames.Count)
        {
            animator = GetComponent<Animator>();
            animator.Play(animNames[usingIndex]);
        }
    }

    public void SetIndex(int index)
    {
        usingIndex = index;
    }
}
