/*
 * Plays the background fade-in as soon as any DodgeNote exists in the scene, and the fade-out once
 * when the controller's song is over. songOver latches, so the background never fades in again.
 */
using UnityEngine;

namespace Rhythm
{
    public class NOISZBGController : MonoBehaviour
    {
        public Animator animator;
        public RhythmController controller;
        bool isVisible, songOver;

        void Update()
        {
            if (!isVisible && !songOver && FindAnyObjectByType<DodgeNote>() != null)
            {
                animator.Play("NOISZBGFadeIn");
                isVisible = true;
            }
            if(controller.song.over && isVisible && !songOver)
            {
                animator.Play("NOISZBGFadeOut");
                isVisible = false;
                songOver = true;
            }
        }
    }
}
