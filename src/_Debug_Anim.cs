/*
 * Inspector debug tool that lists animation state names, each of which can be played on one shared
 * Animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class _Debug_Anim : MonoBehaviour
{
    public Animator anim;
    public List<AnimDebug> debug = new List<AnimDebug>();
    
    [Serializable]
    public class AnimDebug
    {
        public string name;
        [HideInInspector]
        public Animator anim;

        public void OdinPlay()
        {
            Play();
        }

        public AnimDebug(string n)
        {
            name = n;
        }

        public void Play()
        {
            anim.Play(name);
        }
    }
    void Start()
    {
        UpdateDebug();
    }

    private void OnValidate()
    {
        UpdateDebug();

    }

    /// <summary>
    /// Copies the shared Animator into each entry, since Play needs it. Runs at Start and on every
    /// inspector change.
    /// </summary>
    void UpdateDebug()
    {
        foreach(var d in debug)
        {
            d.anim = anim;
        }
    }
}
