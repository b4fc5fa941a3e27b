/*
 * Flashes a sprite's alpha up to endAlpha on selected song beats and lets it ease back toward
 * startAlpha. Each physics step, it reads beat flags from the scene's RhythmController.
 */
using UnityEngine;

namespace Rhythm
{
    public class OpacityPulse : MonoBehaviour
    {
        private RhythmController controller;
        private SpriteRenderer render;
        private float alpha;
        private float vel;

        public float startAlpha = .5f;
        public float endAlpha = 1;

        /// <summary>
        /// bothBeat takes precedence over oddBeat. When both are false, the sprite flashes on even
        /// beats.
        /// </summary>
        public bool bothBeat;
        public bool oddBeat;
        // otherwise will be even beat

        void Start()
        {
            controller = GameObject.FindObjectOfType<RhythmController>();
            render = GetComponent<SpriteRenderer>();
        }

        void FixedUpdate()
        {
            // Once the song is over, no new flashes start, but the fade below keeps running.
            if (!controller.song.over)
            {
                if (bothBeat)
                {
                    if (controller.song.isBeat)
                    {
                        alpha = endAlpha;
                    }
                }
                else if (oddBeat)
                {
                    if (controller.song.oddBeat)
                    {
                        alpha = endAlpha;
                    }
                }
                else
                {
                    if (controller.song.evenBeat)
                    {
                        alpha = endAlpha;
                    }
                }
            }

            // alpha is applied before it is damped, so a beat step shows endAlpha in full.
            // SmoothDamp then pulls it back toward startAlpha with a smoothing time of about 0.33
            // seconds.
            render.color = new Color(render.color.r, render.color.g, render.color.b, alpha);
            alpha = Mathf.SmoothDamp(alpha, startAlpha, ref vel, .33f);
        }
    }
}
