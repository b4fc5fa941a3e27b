/*
 * Flashes a UI image on song beats. On each chosen beat a fixed step sets colorStart, then tweens
 * from colorEnd back to it over fadeSpeed seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Rhythm {
    public class ColorPulse : MonoBehaviour
    {
        private Image image;

        private RhythmController controller;

        public Color colorStart;
        public Color colorEnd;

        public float fadeSpeed = 0.33f;

        public bool bothBeat;
        public bool oddBeat;

        void Start()
        {
            controller = FindObjectOfType<RhythmController>();

            image = GetComponent<Image>();
            image.color = colorStart;
        }   

        void FixedUpdate() 
        {
            // bothBeat wins over oddBeat; with neither set only even beats flash, and nothing
            // flashes once the song is over.
            if (!controller.song.over) {
                if (bothBeat) {
                    if (controller.song.isBeat) {
                        image.color = colorStart;
                        image.DOColor(colorEnd, fadeSpeed).From();
                    }
                } else if (oddBeat) {
                    if (controller.song.oddBeat) {
                        image.color = colorStart;
                        image.DOColor(colorEnd, fadeSpeed).From();
                    }
                } else if (controller.song.evenBeat) {
                    image.color = colorStart;
                    image.DOColor(colorEnd, fadeSpeed).From();
                }
            }
        }
    }
}
