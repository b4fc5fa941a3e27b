/*
 * Moves a measure bar from its spawn position to its side's target point, arriving at endTime on
 * the song clock, then destroys it.
 */
using UnityEngine;

namespace Rhythm {
    public class MeasureBar : MonoBehaviour
    {
        [HideInInspector]
        public RhythmController controller;

        public SpriteRenderer sprite;

        [HideInInspector]
        public float measure;

        [HideInInspector]
        public Side side;

        [HideInInspector]
        public Vector3 spawnPoint;

        [HideInInspector]
        public Vector3 targetPoint;

        [HideInInspector]
        public float endTime;

        public float songPosition { get => controller.songTracker.Position; }

        public void Init(RhythmController controller, Side side, bool second, float time) {
            this.controller = controller;
            this.side = side;
            this.measure = second ? 3f : 2f;
            this.endTime = time;

            this.spawnPoint = transform.localPosition;
            // The target is pushed 0.1 along forward, so the bar sits at a different depth from
            // the target point.
            this.targetPoint = controller.GetTargetPoint(side) + 0.1f * Vector3.forward;
        }

        void FixedUpdate() {
            if (songPosition >= endTime) {
                measure += 2;
            }
            // Progress runs from 0 at endTime - noteTravelMs to 1 at endTime. Example:
            // noteTravelMs 2000, endTime 10000 and song position 9000 give 0.5, halfway. Being
            // unclamped, it is negative before the start.
            float progress = GetProgress(endTime - controller.noteTravelMs, endTime);
            transform.position = Vector3.LerpUnclamped(spawnPoint, targetPoint, progress);
            if (progress >= 1) {
                Destroy(gameObject);
            }
        }

        public float GetProgress(float time1, float time2) {
            return InverseLerpUnclamped(time1, time2, songPosition);
        }

        public static float InverseLerpUnclamped(float a, float b, float value) {
            return (value - a) / (b - a);
        }
    }
}
