/*
 * Applies one progress value between 0 and 1 to its MinMaxData targets and GUITextData outlines
 * every frame in play mode. A TimedMin hold wins first, then a TimedMax hold, then MaxSet.
 * Otherwise AnimProgress is used: the preview slider while editing, else a running loop's value,
 * else whatever Progress last received. In edit mode only OnValidate and OnEnable apply values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QTE
{
    [ExecuteInEditMode]
    public class QTEIndicator : MonoBehaviour
    {
        [SerializeField]
        private List<MinMaxData> transformData = new();

        [SerializeField]
        private List<GUITextData> textData = new();

        /// <summary>
        /// Inspector preview: while set, AnimProgress returns editingProgress instead of the
        /// runtime value; Awake clears it in play mode.
        /// </summary>
        [SerializeField]
        private bool isEditing;
        [SerializeField, Range(0.0f, 1.0f)]
        private float editingProgress;

        private bool isSetMax;
        
        private float progress;
        public float AnimProgress { get => isEditing ? editingProgress : progress; }

        [SerializeField]
        private float loopDuration;
        /// <summary>
        /// Loop start time; Update treats only positive values as looping, and OnEnable and
        /// SetLoop(false) set it to -1.
        /// </summary>
        [SerializeField]
        private float startTime;
        
        /// <summary>
        /// Seconds left to hold the targets at 1 or at 0, counted down in Update and ignored while
        /// looping.
        /// </summary>
        private float timedMax = 0;
        private float timedMin = 0;

        private float LoopingTime => Time.time - startTime;
        /// <summary>
        /// Fraction through the current loop: with loopDuration 2 and 5 s since startTime, 5 % 2 =
        /// 1, giving 0.5.
        /// </summary>
        private float LoopingProgress => LoopingTime % loopDuration / loopDuration;

        // Awake, not Start: OnEnable's Init already moves the targets, so their positions are stored before it
        private void Awake()
        {
            if (Application.isPlaying)
            {
                isEditing = false;
            }

            foreach (var data in transformData)
            {
                data.Init();
            }
        }

        /// <summary>
        /// Reapplies the current values whenever an inspector field changes, including in edit
        /// mode.
        /// </summary>
        private void OnValidate()
        {
            SetData(AnimProgress);
            SetText(AnimProgress);
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (startTime > 0)
            {
                progress = LoopingProgress;
            }
            else
            {
                // With TimedMin(0.5) the targets show 0 for about half a second. On the frame the
                // count drops below zero it is reset, and that frame falls through to the normal
                // path without checking timedMax.
                if (timedMin > 0)
                {
                    SetData(0);
                    SetText(0);
                    timedMin -= Time.deltaTime;
                    return;
                }
                else if (timedMin < 0)
                {
                    timedMin = 0;
                }
                else
                {
                    if (timedMax > 0)
                    {
                        SetData(1);
                        SetText(1);
                        timedMax -= Time.deltaTime;
                        return;
                    }
                    else if(timedMax < 0)
                    {
                        timedMax = 0;
                    }
                }
            }

            if (isSetMax)
            {
                SetData(1);
                SetText(1);
            }
            else
            {
                SetData(AnimProgress);
                SetText(AnimProgress);
            }
        }

        private void LateUpdate()
        {
        }

        /// <summary>
        /// Entries marked disabled are skipped. With stopIfDisabled, the first entry whose target
        /// is inactive ends the loop, so later entries are left untouched and list order matters.
        /// </summary>
        private void SetData(float progress, bool stopIfDisabled = true)
        {
            foreach (var data in transformData)
            {
                if (data.disabled)
                {
                    continue;
                }
                
                if (stopIfDisabled && !data.target.gameObject.activeSelf)
                {
                    break;
                }

                if (data.useManualOrigin)
                {
                    data.SetToUsePosition();
                }
                
                data.SetValues(progress);
            }
        }

        private void SetText(float progress)
        {
            foreach (var data in textData)
            {
                data.OutlineUpdate(progress);
            }
        }

        /// <summary>
        /// Stops any running loop before Init resets the targets.
        /// </summary>
        private void OnEnable()
        {
            startTime = -1;
            Init();
        }
        
        /// <summary>
        /// SetData is called with false here, so every entry is updated even if its target is
        /// inactive and a re-enabled indicator starts from 0.
        /// </summary>
        public void Init()
        {
            progress = 0f;
            
            SetData(0, false);
            SetText(0);
        }

        /// <summary>
        /// Starting records Time.time only when not already looping, so QTESingle calling
        /// SetLoop(true) every frame does not restart it. Stopping resets progress and applies 0 to
        /// all entries.
        /// </summary>
        public void SetLoop(bool active)
        {
            if (active)
            {
                if (startTime < 0)
                {
                    startTime = Time.time;
                }
            }
            else
            {
                startTime = -1;
                progress = 0;
                
                SetData(0, false);
                SetText(0);
            }
        }

        /// <summary>
        /// Has no visible effect while a loop runs, a timed hold is active, MaxSet is on or the
        /// preview is on.
        /// </summary>
        public void Progress(float progress)
        {
            this.progress = progress;
        }

        public void MaxSet()
        {
            isSetMax = true;
        }
        
        public void MaxRelease()
        {
            isSetMax = false;
        }

        /// <summary>
        /// Entries with keepOnFail or disabled keep their active state, so QTESingle hides only the
        /// other targets after a press result.
        /// </summary>
        public void ToggleAll(bool active)
        {
            foreach (var data in transformData)
            {
                if (data.keepOnFail || data.disabled)
                {
                    continue;
                }
                
                data.target.gameObject.SetActive(active);
            }
        }

        public void TimedMax(float amount)
        {
            timedMax = amount;
        }

        public void TimedMin(float amount)
        {
            timedMin = amount;
        }
    }
}
