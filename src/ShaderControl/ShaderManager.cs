/*
 * Keeps a static instance and a queue of burst groups to hand out in turn. Setup refills the queue
 * from burstGroups. GetBurst takes the front group and puts it back at the end, so with groups A,
 * B and C calls return A, B, C, A. In play mode, Start also activates every group and puts it in
 * one-shot mode. OdinCopy gives every group this manager's settings object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Minigames;

namespace ShaderControl
{
    [ExecuteInEditMode]
    public class ShaderManager : MonoBehaviour
    {
        public static ShaderManager instance;

        public List<BurstGroupController> burstGroups = new List<BurstGroupController>();

        protected Queue<BurstGroupController> bursts = new Queue<BurstGroupController>();

        public BurstGroupController.AnimationOptions settings;
        public BeatballNoteType noteType;

        #region OdinMethods

        public void OdinSetOneShot()
        {
            foreach (var burst in burstGroups)
            {
                burst.gameObject.SetActive(true);
                burst.OdinSetOneShot();
            }
        }

        void OdinCopy()
        {
            //copies stats to all effects, useful for when you need to edit them all the same way
            foreach (var burst in burstGroups)
            {
                // AnimationOptions is a class, so every group then shares this one settings
                // object, and a later ApplyGroupSet on any of them changes all of them.
                burst.settings = settings;
            }
        }

        #endregion

        protected void Start()
        {
            // Each manager sets instance in its Start, so the last one to start is the one
            // GetBurst callers reach.
            instance = this;
            Setup();

            if (!Application.isPlaying)
            {
                return;
            }
            OdinSetOneShot();
        }

        protected void OnValidate()
        {
            Setup();
            settings.ValidateGroups();
        }

        protected void Setup()
        {
            // Clearing first keeps repeated OnValidate calls from adding duplicate entries.
            bursts.Clear();
            foreach (var group in burstGroups)
            {
                bursts.Enqueue(group);
            }
        }

        public BurstGroupController GetBurst()
        {
            // The group stays in the queue, so one group can serve several callers in turn.
            // Dequeue on an empty queue throws InvalidOperationException.
            var result = bursts.Dequeue();
            bursts.Enqueue(result);

            return result;
        }

        public void OdinSetPlayType()
        {
            settings.ApplyGroupSet(noteType);
        }
    }
}
