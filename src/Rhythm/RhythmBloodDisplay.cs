/*
 * Makes an image more opaque as song health drops. Health 100 gives alpha 0, and health 25 gives
 * alpha 0.75.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rhythm
{
    public class RhythmBloodDisplay : MonoBehaviour
    {
        RhythmController controller;
        Image image;

        void Start()
        {
            controller = GameObject.FindObjectOfType<RhythmController>();
            image = GetComponent<Image>();
        }

        void Update()
        {
            image.color = new Color(1, 1, 1, 1 - controller.song.health / 100f);
        }
    }
}
