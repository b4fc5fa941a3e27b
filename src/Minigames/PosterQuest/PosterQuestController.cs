/*
 * Runs a beat-timed poster-smacking minigame on top of the interactable base. After the camera
 * takeover, each Low or Top press inside the downbeat leniency window smacks the next queued
 * poster and copaganda piece, plays a hit sound, and tweens the trail target and virtual camera
 * toward that poster. Only one hit counts per window, because hasHitThisBeat is cleared only in
 * fixed steps outside it. Once the poster queue empties, the camera drifts back, about a second
 * passes, and a finish camera blend starts. That blend's callback plays the closing effects and
 * ends the interactable through the dialogue trigger.
 */
using DG.Tweening;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

using Audio;

using Minigames.PosterQuest;

using Rewired;

namespace Minigames.PosterQuest
{
    public class PosterQuestController : Interactables.InteractBase
    {
        [Space]
        [Header("POSTERQUEST SETTINGS")]
        public PosterQuestNode node;

        [Space]
        [Header("Effects")]
        public List<TrailRenderer> trails;

        public Transform tweenedTrailTarget;

        public SmokeRingController finishBurstEffect;

        [Space]
        [Header("Camera")]
        public CinemachineVirtualCamera finishVCam;

        [Space]
        [Header("Audio")]
        public EventReference openEvent;
        public EventReference closeEvent, offBeatEvent;
        public EventReference[] smackEvent;

        /// <summary>
        /// Taken from cameraOverride.vCam in Awake. Its starting local position is kept so hits can
        /// offset the camera and the finish can tween it back.
        /// </summary>
        private CinemachineVirtualCamera vcam;
        private Vector3 vcamInitPosition;

        private Queue<PosterQuestPoster> posters;
        private Queue<PosterQuestCopaganda> copaganda;

        /// <summary>
        /// startDelay is a grace period counted down in fixed steps before presses count; endDelay
        /// is the pause before the finish camera.
        /// </summary>
        float startDelay = 0.1f, endDelay = 1f;
        int posterhitSFXcounter = 0;
        /// <summary>
        /// finishCamActive marks the finish blend as pending, which stops PosterFinish and lets the
        /// next blend callback wrap up. isFinished makes the drift-back tween start once.
        /// playOffbeat requests one offbeat sound on the next upbeat.
        /// </summary>
        bool finishCamActive, isFinished, hasHitThisBeat, playOffbeat;

        /// <summary>
        /// If a round is running, forces the finish camera at once. Then it clears the visited flag
        /// so InitializeQueues rebuilds hidden posters, resets the trail and camera, and restores
        /// endDelay and the smack sound counter.
        /// </summary>
        void Reset()
        {
            if (interactStarted)
                PosterFinish(true);

            FileStorage.variables.SetValue(dialogueTrigger.visitedHash, false);

            InitializeQueues();
            InitializeTrail();

            vcam.transform.localPosition = vcamInitPosition;
            endDelay = 1;
            posterhitSFXcounter = 0;
            playOffbeat = false;
        }

        /// <summary>
        /// Rebuilds node.posters from this object's child posters, including inactive ones, in
        /// hierarchy order.
        /// </summary>
        private void ImportPosters()
        {
            node.posters.Clear();
            PosterQuestPoster[] foundPosters = GetComponentsInChildren<PosterQuestPoster>(true);
            foreach (PosterQuestPoster poster in foundPosters)
                node.posters.Add(poster);
        }

        /// <summary>
        /// True inside the downbeat window until the first accepted hit of that window.
        /// </summary>
        bool canHit => FMODEventController.GetDownbeatLeniencyNormalized(0.5f) && !hasHitThisBeat;
        /// <summary>
        /// rewiredPlayer is only fetched in the base Start, so it is null-checked here.
        /// </summary>
        bool getHitButtonDown => rewiredPlayer != null && (rewiredPlayer.GetButtonDown("Low") || rewiredPlayer.GetButtonDown("Top"));

        protected override void OnEnable()
        {
            base.OnEnable();
            FMODEventController.OnBeat += Beat;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FMODEventController.OnBeat -= Beat;
        }

        /// <summary>
        /// Builds queues and trail before Start; node, dialogueTrigger and cameraOverride must
        /// already be assigned.
        /// </summary>
        private void Awake()
        {
            InitializeQueues();
            InitializeTrail();

            vcam = cameraOverride.vCam;
            vcamInitPosition = vcam.transform.localPosition;
        }

        /// <summary>
        /// playOffbeat is set by each smack and cleared on the first upbeat during a round, so each
        /// smack yields at most one offbeat sound.
        /// </summary>
        private void Beat()
        {
            if (interactStarted && FMODEventController.eventBeat == BeatType.UPBEAT && playOffbeat)
            {
                RuntimeManager.PlayOneShot(offBeatEvent);
                playOffbeat = false;
            }
        }

        /// <summary>
        /// Example: 0.6 s per downbeat gives a 0.3 s grace period before presses count.
        /// </summary>
        protected override void CustomSetup()
        {
            base.CustomSetup();
            startDelay = FMODEventController.secondsPerDownbeat * 0.5f;
            EnableTrail();
        }

        /// <summary>
        /// base runs first so the takeover and return flags are handled. When finishCamActive is
        /// set, this blend ending is the finish camera's: the round stops, the close sound and
        /// burst play, trails hide, and the interactable ends as a success.
        /// </summary>
        protected override void CameraBlendFinished()
        {
            base.CameraBlendFinished();

            if (finishCamActive)
            {
                finishCamActive = false;
                isFinished = false;
                interactStarted = false;
                RuntimeManager.PlayOneShot(closeEvent);
                finishBurstEffect.gameObject.SetActive(true);
                finishBurstEffect.Play();
                DisableTrail();
                dialogueTrigger.EndInteractable(true);
            }
        }

        /// <summary>
        /// The first poster's approach circle only appears once the takeover blend is done.
        /// </summary>
        protected override void CameraTakeoverBlendFinished()
        {
            base.CameraTakeoverBlendFinished();

            RuntimeManager.PlayOneShot(openEvent);

            if (posters.Count > 0)
                posters.Peek().DisplayApproachCircle();
        }

        protected override void CustomFixedUpdate()
        {
            base.CustomFixedUpdate();

            // Cleared on every step outside the window, even when no round is running, so the next
            // window starts open.
            if (!FMODEventController.GetDownbeatLeniencyNormalized(0.5f))
                hasHitThisBeat = false;

            if (interactStarted)
            {
                // Returning here skips hit detection and trail updates for the whole grace period.
                if (startDelay > 0)
                {
                    startDelay -= Time.fixedDeltaTime;
                    return;
                }

                if (getHitButtonDown && canHit) // get hit!!
                {
                    hasHitThisBeat = true;
                    CameraOperator.CameraShake(1.5f);

                    if (posters.Count > 0)
                    {
                        var poster = posters.Dequeue();
                        poster.Smack();
                        MoveTrail(poster.transform.localPosition); // update tween trail target

                        // sfx
                        RuntimeManager.PlayOneShot(smackEvent[Mathf.Clamp(posterhitSFXcounter, 0, smackEvent.Length - 1)]);
                        // The clamp above keeps reusing the last sound once the counter passes the
                        // array; with three sounds, hit 3 and every later hit plays smackEvent[2].
                        posterhitSFXcounter++;

                        playOffbeat = true;
                    }

                    // Copaganda pieces go one per accepted hit, in step with posters, while any
                    // remain.
                    if (copaganda.Count > 0)
                        copaganda.Dequeue().Smack();

                    if (posters.Count > 0) // display the next approach circle when a poster is smacked
                        posters.Peek().DisplayApproachCircle();
                }
                // Runs every step of a round so the trails follow the target while it tweens.
                UpdateTrail(tweenedTrailTarget.localPosition);

                // Keeps calling PosterFinish every step until the finish camera has been
                // requested.
                if (posters.Count == 0 && !finishCamActive)
                    PosterFinish();
            }
        }

        /// <summary>
        /// Does not call base, so the controller stays active after finishing; only the finish
        /// flags are reset.
        /// </summary>
        protected override void CustomFinishInteraction(bool success)
        {
            finishCamActive = false;
            isFinished = false;
        }

        /// <summary>
        /// A visited trigger shows every poster revealed, hides copaganda and leaves the queues
        /// untouched. Otherwise posters are hidden and queued in list order, and each is linked to
        /// the one before. With two or more posters the chain starts at the last one, so for A, B,
        /// C: A points to C, B to A, C to B. A single poster gets null.
        /// </summary>
        private void InitializeQueues()
        {
            if (dialogueTrigger.visited)
            {
                foreach (var p in node.posters)
                    p.Reveal();

                foreach (var c in node.copaganda)
                    c.gameObject.SetActive(false);

                return;
            }

            posters = new Queue<PosterQuestPoster>();
            copaganda = new Queue<PosterQuestCopaganda> ();

            Transform prev = (node.posters.Count > 1 )? node.posters[node.posters.Count - 1].transform: null;

            foreach (PosterQuestPoster poster in node.posters)
            {
                poster.Hide();
                posters.Enqueue(poster);

                
                poster.prevPoster = prev; //  per mesh, set the prev poster mono to fetch localtrans values

                prev = poster.transform;
            }

            foreach (PosterQuestCopaganda c in node.copaganda)
            {
                c.gameObject.SetActive(true);
                copaganda.Enqueue(c);
            }
        }

        /// <summary>
        /// Trails and target start at the last poster's x and y, matching the first poster's link
        /// to the last. Each trail keeps its own z; the target's z is forced to 0.
        /// </summary>
        private void InitializeTrail()
        {
            foreach (TrailRenderer trail in trails)
            {
                // init pos previous to last poster
                if (node.posters.Count > 0)
                {
                    PosterQuestPoster lastPoster = node.posters[node.posters.Count - 1];
                    tweenedTrailTarget.localPosition = new Vector3(lastPoster.transform.localPosition.x, lastPoster.transform.localPosition.y, 0.0f);
                    trail.transform.localPosition = new Vector3(lastPoster.transform.localPosition.x, lastPoster.transform.localPosition.y, trail.transform.localPosition.z);
                }

                trail.Clear();
                trail.emitting = false;
                trail.gameObject.SetActive(false);
            }
        }

        private void EnableTrail()
        {
            foreach (TrailRenderer trail in trails)
            {
                trail.gameObject.SetActive(true);
                trail.emitting = true;
            }
        }

        private void DisableTrail()
        {
            foreach (TrailRenderer trail in trails)
            {
                trail.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Example: a poster at local (2, 1) with a camera start z of -10 sends the target to (2,
        /// 1, 0) and the camera to (-2, -1, -7.5), both over 0.1 s.
        /// </summary>
        private void MoveTrail(Vector3 newPosition)
        {
            tweenedTrailTarget.DOLocalMove(new Vector3(newPosition.x, newPosition.y, 0.0f), 0.1f);
            vcam.transform.DOLocalMove(new Vector3(-newPosition.x, -newPosition.y, vcamInitPosition.z * 0.75f), 0.1f).SetAs(new TweenParams().SetLoops(0).SetEase(Ease.InQuad));
        }

        private void UpdateTrail(Vector3 newPosition)
        {
            foreach (TrailRenderer trail in trails)
                trail.transform.localPosition = new Vector3(newPosition.x, newPosition.y, trail.transform.localPosition.z);
        }

        /// <summary>
        /// Called every fixed step once posters run out. The first call starts the camera's drift
        /// back to its start after a 0.5 s delay. Every call takes one fixed step off endDelay, and
        /// once it drops below zero (about 1 s at the default) the view blends to finishVCam in
        /// 0.075 s. immediate skips the wait.
        /// </summary>
        private void PosterFinish(bool immediate = false)
        {
            if (endDelay < 0 || immediate)
            {
                CameraOperator.CameraTween(finishVCam, CinemachineBlendDefinition.Style.EaseIn, 0.075f, false, true, true, true);
                finishCamActive = true;
            }

            else
            {
                if (!isFinished)
                {
                    vcam.transform.DOLocalMove(vcamInitPosition, 0.15f).SetAs(new TweenParams().SetLoops(0).SetDelay(0.5f).SetEase(Ease.InQuad));
                    isFinished = true;
                }

                endDelay -= Time.fixedDeltaTime;
            }
        }
    }
}
