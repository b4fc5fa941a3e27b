/*
 * Animates a group of burst renderers by writing shader values over time. Each EffectInstance
 * pairs a renderer with an AnimationTracking timer. In LateUpdate, each instance takes a progress
 * value, either manualProgress or its timer's elapsed fraction times speedModifier. That value is
 * mapped into the instance's group window and into progressMinMax, and it then drives masks,
 * y-scale, cutouts and the disappear offset on the renderer's material. All trackers read the one
 * settings object linked in Start and OnValidate, so ApplyGroupSet changes timing and colour for
 * every instance. activeRenderer picks the instance that PlayEffects, SetEffects and CutoutsUpdate
 * work on, so it must be set before they are called.
 */
using System.Collections.Generic;
using UnityEngine;
using Minigames;

namespace ShaderControl
{
    [ExecuteInEditMode]
    public class BurstGroupController : MonoBehaviour
    {
        [Header("Shader Options")]
        [SerializeField] List<BurstOptions> options = new List<BurstOptions>();
        [SerializeField] List<EffectInstance> effects = new List<EffectInstance>();

        /// <summary>
        /// Scales only the progress value. Finished still compares raw elapsed time with
        /// animDuration, so the instance's timer ends at the same moment whatever this value is.
        /// </summary>
        public float speedModifier = 1;

        #region OdinMethods

        public BeatballNoteType odinApplyType;

        void OdinPlay()
        {
            Play();
        }

        /// <summary>
        /// Switches to manual progress. In edit mode, every tracker gets a new random option and
        /// disappear offset. useRandomOption is then turned off, so later Resets keep the chosen
        /// option.
        /// </summary>
        public void OdinSetManual()
        {
            effectsOn = true;
            manuallyEditProgress = true;

            playEffect = true;
            replayAllEffects = true;
            activeRenderer = 0;
            settings.useRandomOption = true;

            if (!Application.isPlaying)
            {
                foreach (var effect in effects)
                {
                    effect.tracker.Reset(options.Count);
                    // Needed here because tracker.Reset skips the offset roll outside play mode.
                    effect.tracker.RandomizeDisOffset();
                }

                RotateAnchor();
            }

            settings.useRandomOption = false;
            manualProgress = 0;
        }

        public void OdinSetOneShot()
        {
            effectsOn = true;
            manuallyEditProgress = false;

            playEffect = true;
            replayAllEffects = false;
            activeRenderer = 0;
            settings.useRandomOption = true;
            // Reset ends with playEffect false, so this leaves the group drawn at progress 0 and
            // idle.
            Reset();

            //offset to have same randomness as play
            foreach (var effect in effects)
            {
                // A start time of -1 makes Elapsed equal Time.time + 1. For example, it is 1
                // second at scene start, so with animDuration 1 these trackers already count as
                // finished.
                effect.tracker.MinusStartTime();
            }
        }

        public void OdinApplyType()
        {
            settings.ApplyGroupSet(odinApplyType);
        }

        #endregion

        public bool effectsOn = true;

        private void Start()
        {
            // The trackers read the group's settings, as OnValidate links them in the editor
            foreach (var effect in effects)
            {
                // Links every tracker to the group's settings, as OnValidate does in the editor.
                effect.tracker.settings = settings;
            }

            if (Application.isPlaying)
            {
                effectsOn = true;
                Reset();
            }

            settings.ValidateGroups();
        }

        private void Update()
        {
        }

        void LateUpdate()
        {
            if (!CanRunEffects())
            {
                return;
            }

            for (int i = 0; i < effects.Count; i++)
            {
                activeRenderer = i;

                // Example: elapsed 0.5 s of animDuration 1 with speedModifier 1.5 gives 0.75.
                float progress = manuallyEditProgress? manualProgress : effects[i].tracker.Progress * speedModifier;    //get progress of animation
                PlayEffects(progress);
            }

            // Stored after every instance is drawn. PlayEffects compares it with playEffect to
            // spot the first frame after Play, which sets the two to differ.
            lastPlayingState = playEffect;

            //check if all effects finished so we can set this off
            bool allFinished = true;
            foreach (var item in effects)
            {
                if (!item.tracker.Finished)
                {
                    allFinished = false;
                    break;
                }
            }
            // Once every tracker has run its full animDuration, PlayEffects returns early from
            // then on.
            if (allFinished)
            {
                playEffect = false;
            }
        }

        #region Animation Controls

        bool CheckIndexOK()
        {
            //safety check for shaders
            if (options == null || effects == null)
            {
                return false;
            }

            // Checks only the current activeRenderer against the effects list.
            if (activeRenderer < 0 || activeRenderer >= effects.Count)
            {
                return false;
            }

            return true;
        }

        void SetEffects(float yDrift, float scaleDrift, float disDrift)
        {
            int activeOption = effects[activeRenderer].tracker.optionIndex;

            //----------------CUTOUTS-----------------//
            for (int i = 0; i < 4; i++)
            {
                CutoutsUpdate(activeOption, i, yDrift, scaleDrift);
            }

            //----------------EXTRA-----------------//
            var v2 = options[activeOption].offsetDis + effects[activeRenderer].tracker.randomDisappearOffset; 
            // Example: offsetDis (0.5, 0) plus a random offset (0.2, -0.1) with disDrift 1.2 gives
            // (0.7, 1.1).
            effects[activeRenderer].renderer.material.SetVector("_DisappearOffset", v2 + (Vector2.up * disDrift));
        }

        void CutoutsUpdate(int optionIndex, int i, float yDrift = 0, float scaleDrift = 0)
        {
            // With i = 0, the names are "_Cutout1TilingX", "_Cutout1X", "_Cutout1Y" and
            // "_Cutout1Scale".
            string tilingXName = CutoutSettings.ValueName(i) + "TilingX";
            string xName = CutoutSettings.ValueName(i) + "X";
            string yName = CutoutSettings.ValueName(i) + "Y";
            string scaleName = CutoutSettings.ValueName(i) + "Scale";
            
            effects[activeRenderer].renderer.material.SetFloat(tilingXName, options[optionIndex].cutouts[i].tilingX);
            effects[activeRenderer].renderer.material.SetFloat(xName, options[optionIndex].cutouts[i].offsetX);
            // Only the y offset and the scale are multiplied by drift. Tiling and the x offset are
            // written as they are set.
            effects[activeRenderer].renderer.material.SetFloat(yName, options[optionIndex].cutouts[i].offsetY * yDrift);
            effects[activeRenderer].renderer.material.SetFloat(scaleName, options[optionIndex].cutouts[i].scale * scaleDrift);
        }

        void OnValidate()
        {
            foreach (var effect in effects)
            {
                // Labels each entry by group and by the renderer's object name.
                effect.name = $"EffectGroup{effect.group}: {effect.renderer.gameObject.name}";
                effect.tracker.settings = settings;
            }
            // Renumbers the groups so each groupNumber matches its list index.
            settings.ValidateGroups();
        }

        #endregion

        #region Animation Methods

        bool CanRunEffects()
        {
            if (!effectsOn)
            {
                return false;
            }

            if (!CheckIndexOK())
            {
                return false;
            }

            return true;
        }

        int numberOfGroups;

        private float lastRotateTime;

        void RotateAnchor()
        {
            //centers the effects on the burst
            if (Time.time <= lastRotateTime + Time.fixedDeltaTime)
            {
                return;
            }
            rotationAnchor.Rotate(new Vector3(0, 0, 45));
            lastRotateTime = Time.time;
        }

        public bool playEffect;
        bool lastPlayingState;

        public bool replayAllEffects;

        public int activeRenderer;  //used to select which of the renderers is being drawn

        [Header("Components")]
        [SerializeField] Transform rotationAnchor;  //rotate this GameObject to rotate the group

        [Header("Animation Options")]
        public AnimationOptions settings;

        public bool manuallyEditProgress;
        [Range(-0.01f, 1.0f)]
        public float manualProgress;
        public IShaderControl progressControl;

        public void Play()
        {
            //we want to trigger the animation
            effectsOn = true;
            manuallyEditProgress = false;

            foreach (var effect in effects)
            {
                effect.tracker.Reset(options.Count);
            }
            playEffect = true;
            // Makes lastPlayingState differ from playEffect. The first PlayEffects call after Play
            // then restarts each tracker and may rotate the anchor.
            lastPlayingState = !playEffect; //used to trigger reset behavior in LateUpdate()
        }

        public void Reset()
        {
            //NOTE: you can still use Play(),
            //Reset forces animation to play, then sets to off state values
            playEffect = true;
            for (int i = 0; i < effects.Count; i++)
            {
                activeRenderer = i;
                // Progress 0 maps to progressMinMax.x. When that is 0 or less, each instance's
                // parent is hidden.
                PlayEffects(0);
            }
            playEffect = false;


            //optional rotation when in play mode
            if (Application.isPlaying)
            {
                RotateAnchor();
            }
        }

        void PlayEffects(float progress)
        {
            if (!playEffect)
            {
                return;
            }

            int index = activeRenderer;

            #region General Material Settings

            if (effects[index].renderer.material.color != settings.color)
            {
                // renderer.material gives the renderer its own material instance, so these values
                // are set per renderer. Each is written only when it differs.
                effects[index].renderer.material.color = settings.color;
            }

            if (effects[index].renderer.material.GetFloat("_EmissionStrength") != settings.emissionStrength)
            {
                effects[index].renderer.material.SetFloat("_EmissionStrength", settings.emissionStrength);
            }

            #endregion

            // Maps progress into the group's window. With start 0.2 and end 0.6, a raw 0.4 becomes
            // 0.5, and a raw 0.1 becomes -0.25. Mathf.Lerp clamps its t to 0 to 1, so -0.25
            // becomes progressMinMax.x and, if that is 0 or less, the instance is hidden.
            progress = settings.EvaluateGroupPos(effects[index].group, progress);   //determines where the animation is based on group properties
            
            progress = Mathf.Lerp(settings.progressMinMax.x, settings.progressMinMax.y, progress);

            if (progress <= 0)
            {
                effects[index].renderer.transform.parent.gameObject.SetActive(false);
                return;
            }
            else
            {
                effects[index].renderer.transform.parent.gameObject.SetActive(true);
            }

            // Runs only on the first frame after Play: the tracker restarts, and the anchor
            // rotates unless progress is manual.
            if (lastPlayingState != playEffect)
            {
                //reset random rotation with new play button, but not with manual progress
                effects[index].tracker.Reset(options.Count);
                if (!manuallyEditProgress)
                {
                    RotateAnchor();
                }
            }

            effects[index].tracker.forceReplay = replayAllEffects;

            #region Animation Progress Properties

            // ENTRANCE MASK
            // trigger entrance mask when progress is greater than 0
            float entranceProgress = (progress > 0)
                ? Mathf.Lerp(settings.minimumEntranceValue, 1, 
                (progress / settings.entranceDuration))
                : 0;
            effects[index].renderer.material.SetFloat("_EntranceMask", entranceProgress);

            // EXIT MASK
            // have exit mask follow end of entrance mask
            float exitProgress = Mathf.Clamp(((progress - (1 - settings.exitDuration)) * (1 / settings.exitDuration)), 0, 1);
            effects[index].renderer.material.SetFloat("_FollowupMask", Mathf.Lerp(0, 1, exitProgress));

            // Y-SCALING
            effects[index].renderer.transform.parent.localScale =
                Vector3.Lerp(settings.EnterScale, settings.ExitScale, settings.scaleCurve.Evaluate(progress));

            // DRIFTS
            float yDrift = Mathf.Lerp(1, settings.yDrift, settings.yDriftCurve.Evaluate(progress));
            float scaleDrift = Mathf.Lerp(1, settings.scaleDrift, settings.scaleDriftCurve.Evaluate(progress));
            float disDrift = Mathf.Lerp(1, settings.disappearDrift, settings.disappearDriftCurve.Evaluate(progress));

            SetEffects(yDrift, scaleDrift, disDrift);

            // DISAPPEAR MASK
            effects[index].renderer.material.SetFloat("_Disappear", settings.disappearTimingCurve.Evaluate(progress));

            #endregion

            // Without replay, the first finished tracker turns playEffect off for the whole group.
            // With replay, the tracker restarts, rolls a new option and turns the anchor, except
            // in manual mode.
            if (!replayAllEffects && effects[index].tracker.Finished)
            {
                playEffect = false;
                return;
            }
            else if (effects[index].tracker.Finished)
            {
                //reset random rotation at end of group cycle, but not with manual progression
                effects[index].tracker.Reset(options.Count);
                if (!manuallyEditProgress)
                {
                    RotateAnchor();
                }
                return;
            }
        }

        #endregion

        /// <summary>
        /// Holds the settings shared by a group's trackers, plus per-note-type presets that
        /// ApplyGroupSet copies in.
        /// </summary>
        [System.Serializable]
        public class AnimationOptions
        {
            #region Variables

            // ------------------ Unit Variables ------------------

            [Header("Durations")]
            [Tooltip("The full duration of the animation")]
            public float animDuration = 1;

            [Tooltip("The durations for each group")]
            public List<GroupDuration> groups = new List<GroupDuration>();

            public List<TypeDuration> types = new List<TypeDuration>();

            [System.Serializable]
            public struct GroupDuration
            {
                public int groupNumber;
                [Range(0, 1)]
                public float start;
                [Range(0, 1)]
                public float end;
            }

            [System.Serializable]
            public struct TypeDuration
            {
                /// <summary>
                /// A preset for one note type. ApplyGroupSet copies its duration, groups, colour,
                /// emission and progress range into the live settings.
                /// </summary>
                public BeatballNoteType type;
                public Color color;
                public float emissionStrength;
                public Vector2 progressMinMax;
                public float duration;
                public List<GroupDuration> groups;
            }

            public Color color;

            public float emissionStrength = 2.8f;

            [Header("Progress Scale")]
            [Tooltip("Min(x)-Max(y) for Progress")]
            public Vector2 progressMinMax;

            [Range(0, 5)]
            public float minimumEntranceValue;
            [Header("Shader Mask")]
            [Range(0, 1)]
            public float entranceDuration = 0.4f;
            [Range(0, 1)]
            public float exitDuration = 0.4f;

            [Header("Y Scale")]
            public float startScale = 1;
            public float endScale = 2;

            public AnimationCurve scaleCurve;

            [Header("Drift Values")]
            public float yDrift = 1.5f;
            public float scaleDrift = 1.5f;
            public AnimationCurve yDriftCurve;
            public AnimationCurve scaleDriftCurve;

            [Header("Randomization")]
            public float maxRandomDisOffset = 2;
            public bool useRandomOption;

            [Header("Disappear Timing")]
            public AnimationCurve disappearTimingCurve;

            public float disappearDrift = 1.5f;
            public AnimationCurve disappearDriftCurve;
            #endregion

            #region Setup

            public void ValidateGroups()
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    GroupDuration duration = groups[i];
                    // List indexers return struct copies, so each changed copy is written back.
                    duration.groupNumber = i;
                    groups[i] = duration;
                }


                // result is a copy of the struct, but its groups list is shared by reference, so
                // writing to result.groups changes the stored preset.
                foreach (TypeDuration result in types)
                {
                    for (int i = 0; i < result.groups.Count; i++)
                    {
                        GroupDuration duration = result.groups[i];
                        duration.groupNumber = i;
                        result.groups[i] = duration;
                    }
                }
            }

            /// <summary>
            /// The first preset matching the type is applied. If none matches, the settings stay as
            /// they are. groups is assigned by reference, so the live settings and the preset then
            /// share one list.
            /// </summary>
            public void ApplyGroupSet(BeatballNoteType type)
            {
                foreach (TypeDuration result in types)
                {
                    if (result.type == type)
                    {
                        animDuration = result.duration;
                        groups = result.groups;
                        color = result.color;
                        emissionStrength = result.emissionStrength;
                        progressMinMax = result.progressMinMax;

                        break;
                    }
                }
            }

            #endregion

            #region Utility Methods

            /// <summary>
            /// Returns where progress sits inside the window, clamped to -1 to 1. Example: start
            /// 0.2, end 0.6 and progress 0.5 give 0.75. group indexes the groups list directly.
            /// </summary>
            public float EvaluateGroupPos(int group, float progress)
            {
                progress -= groups[group].start;
                float totalSpan = groups[group].end - groups[group].start;

                return Mathf.Clamp(progress / totalSpan, -1, 1);
            }

            #endregion

            #region Properties

            /// <summary>
            /// Only the y axis changes from the entry scale to the exit scale.
            /// </summary>
            public Vector3 EnterScale
            {
                get { return new Vector3(1, startScale, 1); }
            }

            public Vector3 ExitScale
            {
                get { return new Vector3(1, endScale, 1); }
            }

            #endregion
        }

        /// <summary>
        /// A per-instance timer measured in Time.time. Its values come from the shared settings
        /// object, which must be linked before any member is read.
        /// </summary>
        [System.Serializable]
        public class AnimationTracking
        {
            [HideInInspector]
            public AnimationOptions settings;

            #region Properties

            /// <summary>
            /// Starts at -1 until Reset stamps the current time.
            /// </summary>
            float startTime = -1;

            public int optionIndex;

            public bool forceReplay;

            public float EntranceMax
            {
                get { return settings.animDuration * settings.entranceDuration; }
            }

            public float ExitMinTime
            {
                // Absolute time when the exit part begins. With startTime 10, animDuration 1 and
                // exitDuration 0.4, it is 10.6.
                get { return (settings.animDuration - (settings.animDuration * settings.exitDuration)) + startTime; }
            }

            public float ExitTime
            {
                get { return settings.animDuration * settings.exitDuration; }
            }

            public float Elapsed
            {
                get { return Time.time - startTime; }
            }

            public bool Finished
            {
                get { return Elapsed >= settings.animDuration; }
            }

            public float Progress
            {
                get { return Elapsed / settings.animDuration; }
            }

            public float EndTime
            {
                get { return startTime + settings.animDuration; }
            }

            public Vector2 randomDisappearOffset;

            #endregion

            #region Methods

            public void Reset(int numOptions)
            {
                startTime = Time.time;
                // The integer Random.Range leaves out its maximum, so the index falls in 0 to
                // numOptions - 1. Without useRandomOption, the previous index is kept.
                optionIndex = settings.useRandomOption ? UnityEngine.Random.Range(0, numOptions) : optionIndex;

                // In edit mode, the disappear offset keeps its last value.
                if (!Application.isPlaying)
                {
                    return;
                }

                RandomizeDisOffset();
            }

            public void MinusStartTime()
            {
                startTime = -1f;
            }

            public void RandomizeDisOffset()
            {
                var max = settings.maxRandomDisOffset;
                // Each axis is drawn from -maxRandomDisOffset to maxRandomDisOffset.
                randomDisappearOffset = new Vector2(UnityEngine.Random.Range(-max, max), UnityEngine.Random.Range(-max, max));
            }
            #endregion
        }

        /// <summary>
        /// One renderer in the group. group indexes the settings' groups list to pick its time
        /// window.
        /// </summary>
        [System.Serializable]
        public class EffectInstance
        {
            [HideInInspector]
            public string name;
            public int group;
            public Renderer renderer;
            public AnimationTracking tracker = new AnimationTracking();
        }
    }
}
