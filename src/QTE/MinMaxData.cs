/*
 * Serializable settings that animate one target Transform from a progress value between 0 and 1.
 * MinMaxData remaps the progress into its own sub-range and shapes it with a curve. It then sets
 * the target's Image alpha and either its uniform scale or an offset along its up or right axis.
 * Init must run in play mode before SetValues for the stored origin to exist. GUITextData does the
 * same for a text outline width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QTE
{
    [Serializable]
    public class MinMaxData
    {
        public Transform target;
        public ScaleType type;

        public bool useManualOrigin;
        public Vector3 manualOrigin = Vector3.zero;
        public bool useManualTargetOrigin;
        public Transform manualPosTarget;

        public float startScale = 1;
        public float endScale = 1;
        [Range(0.0f, 1.0f)]
        public float startAlpha = 1;
        [Range(0.0f, 1.0f)]
        public float endAlpha = 1;

        public Vector2 animStartEnd = new(0, 1);

        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        public bool keepOnFail;
        
        public bool disabled;

        /// <summary>
        /// Null until Init runs in play mode; Init stores it only once, so later calls keep the
        /// first position.
        /// </summary>
        private Vector3? originalPosition;
        /// <summary>
        /// With a manual origin, manualOrigin is added to manualPosTarget's position when that is
        /// set. Otherwise this is the stored original position, or zero if none was stored.
        /// </summary>
        private Vector3 UsePosition =>
            useManualOrigin
                ? manualOrigin + (useManualOrigin ? manualPosTarget != null ? manualPosTarget.position : Vector3.zero : Vector3.zero)
                : originalPosition == null
                    ? Vector3.zero
                    : originalPosition.Value;

        public void Init()
        {
            if (originalPosition != null)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                originalPosition = null;
                return;
            }

            originalPosition = target.position;
        }

        public void SetToUsePosition()
        {
            target.position = UsePosition;
        }

        #region Grouped
        public void SetValues(float progress)
        {
            // Remaps progress so animStartEnd.x gives 0 and .y gives 1: with (0.2, 0.6), progress
            // 0.4 becomes (0.4 - 0.2) / 0.4 = 0.5 before the curve.
            progress -= animStartEnd.x;
            var maxMinDif = animStartEnd.y - animStartEnd.x;
            progress /= maxMinDif;
            var curvedProgress = curve.Evaluate(progress);

            // Alpha changes only when the target has a UI Image; other targets skip it.
            var img = target.GetComponent<Image>();
            if (img != null)
            {
                var color = img.color;
                color.a = Mathf.Lerp(startAlpha, endAlpha, curvedProgress);
                img.color = color;
            }
            
            if (type == ScaleType.LocScale)
            {
                Scale(curvedProgress);
                return;
            }
            
            MovePos(curvedProgress);
        }
        
        private void Scale(float curvedProgress)
        {
            var scale = Mathf.Lerp(startScale, endScale, curvedProgress);
            // Clamping stops a negative result, from negative scale settings or a curve outside 0
            // to 1, from mirroring the target.
            scale = Mathf.Clamp(scale, 0, 1000000000f);
            target.localScale = Vector3.one * scale;
        }

        private void MovePos(float curvedProgress)
        {
            // For position types, startScale and endScale are distances along the target's axis
            // from UsePosition; any other type just returns the target to UsePosition.
            var pos = UsePosition; 
            if (type == ScaleType.Ypos)
            {
                pos += target.up * Mathf.Lerp(startScale, endScale, curvedProgress);
            }
            else if (type == ScaleType.Xpos)
            {
                pos += target.right * Mathf.Lerp(startScale, endScale, curvedProgress);
            }

            target.position = pos;
        }
        #endregion
    }

    [Serializable]
    public class GUITextData
    {
        public TMPro.TMP_Text text;
        public float targetOutline;
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        public void OutlineUpdate(float progress)
        {
            text.outlineWidth = Mathf.Lerp(0, targetOutline, curve.Evaluate(progress));
        }
    }
}
