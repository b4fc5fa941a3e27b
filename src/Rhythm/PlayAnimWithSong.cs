/*
 * Switches an Animator between a playing clip and an idle clip, depending on whether a beatmap and
 * its song are playing. The animation speed is matched to the time scale and the song pitch.
 */
using UnityEngine;

namespace Rhythm
{
    [RequireComponent(typeof(Animator))]
    public class PlayAnimWithSong : MonoBehaviour
    {
        public string notPlayingAnim;
        public string playingAnim;
        public RhythmController controller;

        private Animator animator;

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        private void Update()
        {
            var animToPlay = QuaroRaController.isPlayingBeatmap && controller.song.isPlaying ? playingAnim : notPlayingAnim;

            // An empty clip name for the current case leaves the Animator's clip and speed
            // untouched.
            if (animToPlay != "")
            {
                // Multiplying by Pitch keeps the animation in step with a sped-up or slowed-down
                // song.
                animator.speed = Time.timeScale * controller.songTracker.Pitch;
                animator.Play(animToPlay);
            }
        }
    }
}
