/*
 * A note with no update logic of its own whose ShouldUnpause always returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace Rhythm
{
    public class LyricNote : BaseNote
    {
        // Init rely on BaseNote
        void Start()
        {
        }

        public override bool ShouldUnpause()
        {
            return true;
        }

        void Update()
        {
            
        }
    }
}
