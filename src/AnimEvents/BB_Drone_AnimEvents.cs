/*
 * Runs one drone's burst effect from animation calls. Begin clears the ended flag, and in play
 * mode with isDebug off takes the next burst from ShaderManager.instance, applies the note type's
 * preset to it and draws it in its reset state. PlayOneShot then starts the burst at the
 * Animator's speed, and End deactivates it once and may destroy the drone. Each Update can move
 * the burst's parent onto transformToMatch and then, through Step, matches the burst's active
 * state to the serialized burstActive flag. SetType has to come before Begin, because Setup reads
 * the stored type.
 */
using UnityEngine;
using Minigames;
using ShaderControl;

namespace AnimEvents
{
    [ExecuteInEditMode]
    public class BB_Drone_AnimEvents : MonoBehaviour, IAnimEvents, IShaderControl, IBaseball
    {
        public bool isDebug = true;


        [SerializeField]
        BurstGroupController burst;

        [SerializeField]
        GameObject drone;

        [SerializeField]
        bool burstActive;

        [SerializeField, Range(0, 1)]
        float progress;

        [Header("Burst Position")]
        public bool maintainBurstScenePosition;
        public bool moveBurstToPosition;
        public Transform transformToMatch;

        public bool destroyOnEnd = true;

        BeatballNoteType type;

        /// <summary>
        /// Makes End run its work once. It is cleared again by Start and Begin.
        /// </summary>
        bool ended;

        bool burstMoved;

        // Start is called before the first frame update
        void Start()
        {
            ended = false;
        }

        private void OnDestroy()
        {
            // When End itself calls Destroy, ended is already true, so this second End call
            // returns at once.
            End();
        }

        #region IBaseballAnimEvents

        public void Begin()
        {
            ended = false;
            Setup();
            Reset();
        }

        public void ResetMoved()
        {
            burstMoved = false;
        }

        public void End()
        {
            // This has to be called or else the Drone will continue playing the FX
            // over and over.

            // If we've had this before, don't bother.
            if (ended)
                return;

            //always deactivate to prevent repeat animation
            if (burst != null)
            {
                burst.gameObject.SetActive(false);
            }

            ended = true;

            // If we don't destroy we own this object and should reset it lest it be messed with.
            if (!destroyOnEnd)
                return;

            // Outside play mode, or with isDebug on, the drone object stays in place and only its
            // burst is deactivated.
            if (Application.isPlaying && !isDebug)
            {
                // This will destroy this Drone instance
                Destroy(gameObject);
            }
        }
 
        public void PlayOneShot()
        {
            if (burst == null)
            {
                return;
            }

            // The burst multiplies each tracker's progress by this value, so an Animator speed of
            // 2 moves the effect through its shape twice as fast.
            burst.speedModifier = GetComponent<Animator>().speed;

            burst.Play();
        }

        public void SetType(BeatballNoteType type)
        {
            this.type = type;
        }

        public void UtilityToggle()
        {
            if (drone == null)
            {
                return;
            }

            drone.SetActive(false);
        }

        #endregion

        #region Setup

        void Setup()
        {
            if (Application.isPlaying && !isDebug)
            {
                // Bursts are handed out in turn from a shared queue, so the same burst can later
                // be taken by another drone.
                burst = ShaderManager.instance.GetBurst();
                burst.progressControl = this;

                // Overwrites the burst's shared settings with the preset for the type given to
                // SetType.
                burst.settings.ApplyGroupSet(type);
            }
        }

        /// <summary>
        /// Setup and play, used in animator for when setup is already complete
        /// </summary>
        void SetupAndPlay()
        {
            Setup();
            PlayOneShot();
        }

        void Reset()
        {
            if (burst == null)
            {
                return;
            }

            burst.Reset();
        }

        void Step()
        {
            Debug.Assert(Application.isPlaying);


            if (burst == null)
            {
                return;
            }


            if (burst.gameObject.activeSelf != burstActive)
            {
                burst.gameObject.SetActive(burstActive);
            }
        }

        #endregion

        public float GetProgress()
        {
            return progress;
        }

        void OnValidate()
        {
            Step();
        }

        private void Update()
        {
            if (!maintainBurstScenePosition && !burstMoved)
            {
                // Follows the target every frame until it is first seen away from the world
                // origin, then stops until ResetMoved clears burstMoved.
                if (moveBurstToPosition && transformToMatch != null && burst != null)
                {
                    // Moves the burst's parent, not the burst object itself.
                    burst.gameObject.transform.parent.position = transformToMatch.position;

                    if (transformToMatch.position != Vector3.zero)
                    {
                        burstMoved = true;
                    }
                }
            }

            Step();
        }
    }
}
