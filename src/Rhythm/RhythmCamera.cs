/*
 * Drives the rhythm camera rig and exposes static controls for offsets and shake. Awake registers
 * the first instance, and every static method writes to that instance. Each FixedUpdate eases the
 * base position toward cameraPositionTarget, SmoothDamps the horizontal, zoom (z) and roll offsets
 * toward their targets, then adds the shake offset. It also decays chromatic aberration toward
 * 0.15 and the VHS vertical offset toward 0.0015, and it refits the field of view when the aspect
 * ratio changes. The option flags gate zoom, tilt, shake and rumble.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using DG.Tweening;
using Rewired;

namespace Rhythm
{
    public class RhythmCamera : MonoBehaviour
    {
        // singleton stuff
        public static RhythmCamera instance;

        /// <summary>
        /// Taken from the first PostProcessVolume's profile in Start; the property below reads and
        /// writes its intensity directly.
        /// </summary>
        ChromaticAberration chromaticAbberation;
        float chromaticAbberationIntensity
        {
            get { return chromaticAbberation.intensity.value; }
            set { chromaticAbberation.intensity.value = value; }
        }

        VHS_Effect vhs;
        public Vector3 cameraPositionTarget;
        private new Camera camera; 
        /// <summary>
        /// Holds the aspect ratio from the last field of view fit, so it is recalculated only when
        /// the aspect changes.
        /// </summary>
        private float prevAspect;

        void Awake()
        {
            // The first instance wins; a later one logs an error and stays active but is never
            // reached by the static calls.
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Debug.LogError($"Another RhythmCamera already exists)", this);
                Debug.Log($"RhythmCamera instance", instance);
            }
        }

        // offset fields
        Transform cam;
        /// <summary>
        /// originalPosition is the base position and is itself tweened toward cameraPositionTarget.
        /// offSetPosition keeps the y it got in Start, because only x and z are rewritten each
        /// step.
        /// </summary>
        Vector3 originalPosition;
        Vector3 offSetPosition;
        Vector3 originalRotation;
        Vector3 offsetRotation;
        Vector3 shakeOffset;
        float zoomOffset;
        /// <summary>
        /// Each offset has a target, a SmoothDamp velocity that must persist between steps, and a
        /// smoothing time.
        /// </summary>
        float zoomTarget;
        float zoomSpeed;
        float zoomTime;
        float horizontalOffset;
        float horizontalTarget;
        float horizontalSpeed;
        float horizontalTime;
        float rotationOffset;
        float rotationTarget;
        float rotationSpeed;
        float rotationTime;

        void Start()
        {
            originalPosition = transform.localPosition;
            offSetPosition = originalPosition;
            originalRotation = transform.eulerAngles;
            offsetRotation = originalRotation;
            shakeOffset = Vector3.zero;

            FindObjectOfType<PostProcessVolume>().profile.TryGetSettings(out chromaticAbberation);

            vhs = GetComponentInChildren<VHS_Effect>();

            camera = GetComponentInChildren<Camera>();
            // Narrow screens keep the horizontal view of 60° vertical at 1.778. At 4:3 (1.333),
            // the horizontal view of about 91.5° gives a vertical field of view of about 75°.
            if (camera.aspect < 1.7f) //anything more narrow vertically than 16:9
            {
                camera.fieldOfView = Camera.HorizontalToVerticalFieldOfView(Camera.VerticalToHorizontalFieldOfView(60, 1.778f), camera.aspect);
            }
            else
            {
                camera.fieldOfView = 60;
            }
            prevAspect = camera.aspect;
        }

        void FixedUpdate()
        {
            // A new 0.7 s tween toward the target starts every fixed step, so the base position
            // keeps easing toward wherever cameraPositionTarget currently is.
            DOTween.To(() => originalPosition, x => originalPosition = x, cameraPositionTarget, 0.7f);

            if (prevAspect != camera.aspect)
            {
                if (camera.aspect < 1.7f) //anything more narrow vertically than 16:9
                {
                    camera.fieldOfView = Camera.HorizontalToVerticalFieldOfView(Camera.VerticalToHorizontalFieldOfView(60, 1.778f), camera.aspect);
                }
                else
                {
                    camera.fieldOfView = 60;
                }
                prevAspect = camera.aspect;
            }

            // horizontal
            horizontalOffset = Mathf.SmoothDamp(horizontalOffset, horizontalTarget, ref horizontalSpeed, horizontalTime);
            offSetPosition.x = originalPosition.x + horizontalOffset;

            // zoom offset
            zoomOffset = Mathf.SmoothDamp(zoomOffset, zoomTarget, ref zoomSpeed, zoomTime);
            offSetPosition.z = originalPosition.z + zoomOffset;

            // rotation
            rotationOffset = Mathf.SmoothDamp(rotationOffset, rotationTarget, ref rotationSpeed, rotationTime);
            offsetRotation.z = originalRotation.z + rotationOffset;

            // setting the final position
            transform.localPosition = offSetPosition + shakeOffset;
            transform.eulerAngles = offsetRotation;

            // The intensity moves back at 1 per second. After Shake with amount 0.5 sets it to 5,
            // it takes about 4.85 s to reach 0.15.
            chromaticAbberationIntensity = Mathf.MoveTowards(chromaticAbberationIntensity, 0.15f, Time.deltaTime);

            // Uses unscaled delta while paused outside a transition, and scaled delta otherwise.
            if (QuaroRaController.isPaused && !QuaroRaController.inTransition)
            {
                vhs._verticalOffset = Mathf.MoveTowards(vhs._verticalOffset, 0.0015f, Time.unscaledDeltaTime);
            }
            else
            {
                vhs._verticalOffset = Mathf.MoveTowards(vhs._verticalOffset, 0.0015f, Time.deltaTime);
            }

        }


        public void SetTargetPoint(Vector3 target)
        {
            cameraPositionTarget = target;
        }

        public Vector3 GetOriginalPosition()
        {
            // x and z come from the base position; y is the current height minus the shake.
            return new Vector3(originalPosition.x, transform.localPosition.y - shakeOffset.y, originalPosition.z);
        }

        /// <summary>
        /// The shake amount also sets the effect strength.
        /// </summary>
        public static void Shake(float duration, float amount)
        {
            Shake(duration, amount, amount);
        }

        /// <summary>
        /// Moves the rhythm camera around for the duration provided.
        /// </summary>
        /// <param name="duration">How many seconds the shake will last</param>
        /// <param name="amount">How hard will the shake be?</param>
        /// <param name="chromaticAbberationAmount">FX intensity - recommended to be same as amount</param>
        public static void Shake(float duration, float amount, float chromaticAbberationAmount)
        {
            if (FileStorage.options.GetScreenShake())
            { 
                // Stops every coroutine on this component, so a new shake replaces any running
                // one.
                instance.StopAllCoroutines();
                instance.StartCoroutine(instance.ShakeCoroutine(duration, amount, chromaticAbberationAmount));
            }

            if(FileStorage.options.GetRumble())
            {
                Player input = ReInput.players.GetPlayer(0);
                // Vibrates motor 0 of the first Rewired player, with strength clamped to 0–1, for
                // the shake's duration.
                input.SetVibration(0, Mathf.Clamp(amount, 0f, 1f), duration);
            }

        }

        public IEnumerator ShakeCoroutine(float duration, float amount, float chromaticAbberationAmount)
        {
            // The effects spike here and are then decayed back by FixedUpdate.
            chromaticAbberationIntensity = 10 * chromaticAbberationAmount;
            vhs._verticalOffset = 0.5f * chromaticAbberationAmount;

            // Counts down in unscaled time, so the shake lasts its real duration whatever the time
            // scale. It picks a new random 2D offset each frame and clears it at the end.
            for (float count = duration; count > 0; count -= Time.unscaledDeltaTime)
            {
                shakeOffset = Random.insideUnitCircle * amount;
                yield return new WaitForEndOfFrame();
            }
            shakeOffset = Vector3.zero;
        }

        /// <summary>
        /// Sets a value instead of adding one, and no option gates it. Reverse places the offset
        /// itself at the amount, so it damps back toward the existing target.
        /// </summary>
        public static void HorizontalOffset(float amount, float time, bool reverseFromDestination = false)
        {
            if (!reverseFromDestination)
            {
                instance.horizontalTarget = amount;
            }
            else
            {
                instance.horizontalOffset = amount;
            }
            instance.horizontalTime = time;
        }

        /// <summary>
        /// Adds to the target, which damps in, or with reverse to the current offset, which jumps
        /// and then damps back.
        /// </summary>
        public static void ZoomOffset(float amount, float time, bool reverseFromDestination = false)
        {

            if(FileStorage.options.GetScreenZoom())
            {
                if (!reverseFromDestination)
                {
                    instance.zoomTarget += amount;
                }
                else
                {
                    instance.zoomOffset += amount;
                }

                instance.zoomTime = time;
            }

        }

        public static void RotOffset(float amount, float time, bool reverseFromDestination = false)
        {
            if (FileStorage.options.GetScreenTilt())
            {
                if (!reverseFromDestination)
                {
                    instance.rotationTarget += amount;
                }
                else
                {
                    instance.rotationOffset += amount;
                }

                instance.rotationTime = time;
            }      
        }

        /// <summary>
        /// Setting both offset and target applies the zoom at once with no motion.
        /// </summary>
        public static void SetZoomOffset(float amount)
        {
            if (FileStorage.options.GetScreenZoom())
            {
                instance.zoomTarget = amount;
                instance.zoomOffset = amount;
            }
        }

        /// <summary>
        /// Sets the target absolutely, so the zoom damps to it over time.
        /// </summary>
        public static void SetZoomTarget(float amount, float time)
        {
            if (FileStorage.options.GetScreenZoom())
            {
                instance.zoomTarget = amount;
                instance.zoomTime = time;
            }

        }

        /// <summary>
        /// Setting both offset and target applies the tilt at once with no motion.
        /// </summary>
        public static void SetRotOffset(float amount)
        {
            if (FileStorage.options.GetScreenTilt())
            {
                instance.rotationOffset = amount;
                instance.rotationTarget = amount;
            }
             
        }

        /// <summary>
        /// Sets the tilt target absolutely, so the roll damps to it over time.
        /// </summary>
        public static void SetRotTarget(float amount, float time)
        {
            if (FileStorage.options.GetScreenTilt())
            {
                instance.rotationTarget = amount;
                instance.rotationTime = time;
            }
        }
    }
}
