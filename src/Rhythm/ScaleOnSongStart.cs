/*
 * Collapses the chosen axes of the object's scale to 0 at Start, grows them back to the authored
 * scale while a beatmap song plays, and shrinks them again when it stops. A random start delay of
 * up to 0.3 s, counted in scaled time, staggers objects that use this script.
 */
using UnityEngine;

namespace Rhythm 
{

    public class ScaleOnSongStart : MonoBehaviour 
    {
        public RhythmController controller;

        public bool scaleX;
        public bool scaleY;
        public bool scaleZ;

        private Vector3 targetScale;
        private Vector3 initScale;
        private Vector3 scaleVel;

        private float delayTimer;

        // Start is called before the first frame update
        void Start()
        {
            targetScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
            // Only the flagged axes start at 0; the others keep their authored size from the
            // start.
            initScale = new Vector3(scaleX ? 0 : targetScale.x, scaleY ? 0 : targetScale.y, scaleZ ? 0 : targetScale.z);
            transform.localScale = initScale;
            delayTimer = Random.Range(0f, 0.3f);
        }

        // Update is called once per frame
        void Update()
        {
            if (delayTimer <= 0f)
            {
                Vector3 goTo = (QuaroRaController.isPlayingBeatmap && controller.song.isPlaying) ? targetScale : initScale;

                transform.localScale = Vector3.SmoothDamp(transform.localScale, goTo, ref scaleVel, 0.3f);
            }
            else
            {
                delayTimer -= Time.deltaTime;
            }
        }
    }

}
