/*
 * Records the object's authored local scale in the public scale field at Start, giving a resting
 * size for the beat-pulse settings declared alongside it.
 */
using UnityEngine;

namespace Rhythm 
{
    public class ScalePulse : MonoBehaviour 
    {
        private RhythmController controller;

        public float scaleX;
        public float scaleY;
        public float scaleZ;
        public bool oddBeat = true;
        public bool bothBeat;

        public int skipAmount;
        public bool skipOffset;
        /// <summary>
        /// HideInInspector keeps this runtime state public but out of the Inspector.
        /// </summary>
        [HideInInspector] public int skipped;
        [HideInInspector] public Vector3 scale;
        [HideInInspector] public Vector3 scaleVel;

        // Start is called before the first frame update
        void Start()
        {
            scale = transform.localScale;
        }
    }

}
