/*
 * Runs a scene interaction that takes control away from normal movement for a while. Setup swaps
 * scene objects, moves characters to set spots, points dialogue speakers at fixed targets and
 * starts a camera takeover. End reverses those steps, then starts a success or failure dialogue
 * trigger. Subclasses hook in through the Custom*, LateSetup and blend-finished virtuals, because
 * Start, Update and FixedUpdate stay in this class. Camera blends are tracked by the camTakeover
 * and camReturn flags: the setup and wrap-up coroutines poll them every frame, and the static
 * blend-finished event clears them. For the whole mode, movement and pausing are held off through
 * QuaroRaController's static flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Platformer.Components;

using Interactables;

namespace Interactables
{
    // inheriting this class will greatly simplify anything that has to do with "interacting" with a given "space" in our levels. (interacting meaning having a temporary custom system run independent from bezos movement and camera.)


    public class InteractBase : MonoBehaviour
    {
        [Header("Mode Toggling")]
        public bool hideCharactersDuringMode = true;
        [Tooltip("How many seconds to wait before the next mode can start")]
        public float modeSwitchDelay = 2.0f;
        [Tooltip("How many seconds to wait before resuming from dialogue")]
        public float modeResumeDelay = 0.5f;
        public List<Transform> charactersToHide = new List<Transform>();
        public List<Animator> animators = new List<Animator>(); // For the animation purposes (If needed)

        [Header("Character Relocation")]
        public List<Transform> repositionTargetTransforms = new List<Transform>();
        public List<Transform> otherCharsToMove = new List<Transform>();
        /// <summary>
        /// Filled in the same order as otherCharsToMove, so index i in each stored list belongs to
        /// otherCharsToMove[i]. Entries are only added while no player position is saved, and both
        /// lists are replaced with empty ones on restore.
        /// </summary>
        private List<Vector3?> storedOtherCharsPositions = new List<Vector3?>();
        private List<Quaternion?> storedOtherCharsRotations = new List<Quaternion?>();

        /// <summary>
        /// Set true in Setup and false in End; ToggleInteractive reads it to decide which of the
        /// two to call.
        /// </summary>
        protected bool interactableOn; // use a bool if the interaction is only supposed to be triggered. We need to also move the camera in out as well as manage an input. 
        protected Rewired.Player rewiredPlayer;

        [Header("Source Trigger")]
        public DialogueTrigger trigger;

        [Header("Unity Events")]
        public UnityEvent triggerEvent;

        public List<GameObject> disableOnInteractable = new List<GameObject>(); // if some objects need to be disabled during a mode, it can be done via unity events or via this list

        public List<GameObject> enableOnInteractable = new List<GameObject>(); // if some objects need to be enabled during a mode, it can be done via unity events or via this list

        /// <summary>
        /// Null means nothing is saved. MoveCharacters(true) saves only while this is null, so
        /// entering twice without a return keeps the first saved positions. MoveCharacters(false)
        /// restores them and nulls this again.
        /// </summary>
        private Vector3? storedPlayerPosition; // also just stores char positions

        [Header("DialogueSpeaker Follow Overrides")]
        public bool useSpeakerFollowOverride = true; // extra features for this, enter all speakers in otherSpeakers list
        [Tooltip("This refers to speakers other than Beat")]
        public List<DialogueSpeaker> otherSpeakers = new List<DialogueSpeaker>();
        /// <summary>
        /// Needs at least otherSpeakers.Count + 1 entries: ToggleSpeakerOverrides gives index 0 to
        /// the player's speaker and index i + 1 to otherSpeakers[i].
        /// </summary>
        [Tooltip("Index 0 will always be for Beat")]
        public List<Transform> speakerTargetTransforms = new List<Transform>();

        [Header("Camera Overrides")]
        public InteractCameraOverride cameraOverride;

        [Space]
        public float cameraTakeoverStartDelay = 0;
        [Space]
        public float cameraReturnStartDelay = 0;

        public bool waitForCameraTakeoverFinish = true;
        public bool waitForCameraReturnFinish = true;

        /// <summary>
        /// Set only when a takeover blend starts with waitForCameraTakeoverFinish on.
        /// SetupCoroutine keeps movement locked and waits while it is true, and CameraBlendFinished
        /// clears it.
        /// </summary>
        private bool camTakeover = false;
        /// <summary>
        /// Same role for the return blend: WrapUpCoroutine holds characters and movement in place
        /// until CameraBlendFinished clears it.
        /// </summary>
        private bool camReturn = false;

        /// <summary>
        /// Becomes true only at the end of SetupCoroutine or ResumeDelay, and goes false in Pause,
        /// during ResumeDelay's wait and in WrapUpCoroutine, so subclasses can gate input on it.
        /// </summary>
        [HideInInspector] public bool interactStarted = false;
        /// <summary>
        /// WrapUpCoroutine reads this to choose between nextTriggerSuccess and nextTriggerFailure;
        /// this class only reads it.
        /// </summary>
        [HideInInspector] public bool interactSuccess = false;

        [Header("Utility Yarn Nodes")]
        public string cancelDialogNode; // for the player to go back
        public string interactDialogNode; // for the player to go in

        [Header("Optional Yarn Stuff")]
        [Tooltip("This trigger is for in-interactable dialogue only")]
        public DialogueTrigger dialogueTrigger;
        [Tooltip("Next triggers will happen after you exit the interactable")]
        public DialogueTrigger nextTriggerSuccess;
        [Tooltip("Next triggers will happen after you exit the interactable")]
        public DialogueTrigger nextTriggerFailure;
        private BaseCharacterController3D player;

        /// <summary>
        /// The blend-finished subscription lives only while the object is enabled, so the
        /// deactivation in CustomFinishInteraction also removes it.
        /// </summary>
        protected virtual void OnEnable()
        {
            GetCinemachineBlendState.onCameraBlendFinished += CameraBlendFinished;
        }

        protected virtual void OnDisable()
        {
            GetCinemachineBlendState.onCameraBlendFinished -= CameraBlendFinished;
        }

        /// <summary>
        /// The event is global, so any blend that completes while a flag is set counts as the end
        /// of that takeover or return. Both flags are checked, so one event can clear both.
        /// </summary>
        protected virtual void CameraBlendFinished()
        {
            if (camTakeover)
            {
                camTakeover = false;
                CameraTakeoverBlendFinished();
            }

            if (camReturn)
            {
                camReturn = false;
                CameraReturnBlendFinished();
            }
        }

        protected virtual void CameraTakeoverBlendFinished() { }
        protected virtual void CameraReturnBlendFinished() { }


        protected void Start()
        {
            rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);

            // Animators stay inactive until Setup turns them on, and FinishInteraction turns them
            // off again.
            foreach (var anim in animators)
                anim.gameObject.SetActive(false);

            storedPlayerPosition = null; // in case player doesn't return to og pos but next minigame instance resues stored char poses
            storedOtherCharsPositions = new List<Vector3?>();
            storedOtherCharsRotations = new List<Quaternion?>();

            // Runs after the input player and the stored positions are set up, so subclasses can
            // use rewiredPlayer here.
            CustomStart();
        }

        protected virtual void CustomStart() { }

        /// <summary>
        /// Kept non-virtual; subclasses put their per-step logic in CustomFixedUpdate instead.
        /// </summary>
        protected void FixedUpdate()
        {
            CustomFixedUpdate(); // puts our interactables into their own update loop somewhat, we may need to split this to custom update but but we dont have the simplest one... crawler gets complicated when it comes to movement
        }

        protected virtual void CustomFixedUpdate() { }

        protected void Update()
        {
            CustomUpdate();
        }

        protected virtual void CustomUpdate() { }

        /// <summary>
        /// The camera takeover starts before the coroutine, so camTakeover is already set when
        /// SetupCoroutine first checks it. The player is looked up and cached here, so every method
        /// that touches player depends on Setup having run.
        /// </summary>
        public void Setup(DialogueTrigger trigger)
        {
            QuaroRaController.inMinigame = true;

            this.trigger = trigger;
            this.trigger.showIcon = false;

            // Requires an object tagged Player that has a BaseCharacterController3D. The cached
            // reference is reused by ToggleSpeakerOverrides, MoveCharacters and
            // SetCharacterVisibility, during End as well.
            player = GameObject.FindGameObjectWithTag("Player").GetComponent<BaseCharacterController3D>();
            CameraTakeover();

            interactableOn = true;

            if (useSpeakerFollowOverride)
                ToggleSpeakerOverrides(true);

            // The default CustomSetup repositions characters, so overrides should call base to
            // keep that step.
            CustomSetup();

            foreach (var anim in animators)
                anim.gameObject.SetActive(true);

            StartCoroutine(SetupCoroutine());
        }

        protected virtual void CustomSetup()
        {
            MoveCharacters(true);
        }

        /// <summary>
        /// Every frame until the takeover blend reports done, this keeps movement and pausing off.
        /// Then it swaps objects, hides characters, calls LateSetup and only then marks
        /// interactStarted. Without a camera override or a requested wait, camTakeover is never
        /// set, so these steps run on the first frame.
        /// </summary>
        protected virtual IEnumerator SetupCoroutine()
        {
            while (camTakeover)
            {
                SetBezos(false);
                yield return null;
            }

            SetObjects(false);
            SetCharacterVisibility(false);

            LateSetup();

            interactStarted = true;

            yield return null;
        }

        protected virtual void LateSetup() { }

        /// <summary>
        /// Undoes Setup roughly in reverse order. Objects are restored and the trigger icon shown,
        /// CustomEnd runs before the camera return starts, animators get Exit, and speaker
        /// overrides are cleared. WrapUpCoroutine then waits out the return blend.
        /// </summary>
        public void End()
        {
            Debug.Log("ENDING INTERACTABLE!");

            SetObjects(true);
            trigger.showIcon = true;

            CustomEnd(); // do before camera takeover

            ReturnCamera();

            interactableOn = false;

            // The animators stay active after this trigger until FinishInteraction deactivates
            // them.
            foreach (var anim in animators)
                anim.SetTrigger("Exit");

            if (useSpeakerFollowOverride)
                ToggleSpeakerOverrides(false);

            StartCoroutine(WrapUpCoroutine());
        }

        protected virtual void CustomEnd() { }

        /// <summary>
        /// interactStarted drops first so subclasses stop reacting to input. Characters are shown
        /// and moved back only after the return blend. Then movement comes back and the minigame
        /// flag is cleared before the outcome trigger fires.
        /// </summary>
        protected IEnumerator WrapUpCoroutine()
        {
            interactStarted = false;

            while (camReturn)
            {
                SetBezos(false);
                yield return null;
            }

            SetCharacterVisibility(true);
            MoveCharacters(false);
            SetBezos(true);

            QuaroRaController.inMinigame = false;

            FinishInteraction(interactSuccess);
        }

        protected virtual bool FinishAnims() { return false; }

        /// <summary>
        /// Turns the animators off, then activates the success or the failure trigger (if assigned)
        /// and starts its main dialogue, then calls CustomFinishInteraction, whose default
        /// deactivates this object.
        /// </summary>
        protected void FinishInteraction(bool success)
        {
            foreach (var anim in animators)
                anim.gameObject.SetActive(false);

            if (success)
            {
                if (nextTriggerSuccess != null)
                {
                    nextTriggerSuccess.gameObject.SetActive(true);
                    nextTriggerSuccess.StartMainDialogue();
                }
            }

            else
            {
                if (nextTriggerFailure != null)
                {
                    nextTriggerFailure.gameObject.SetActive(true);
                    nextTriggerFailure.StartMainDialogue();
                }
            }

            CustomFinishInteraction(success);
        }

        /// <summary>
        /// Deactivating here fires OnDisable, which removes the blend subscription; overrides that
        /// skip base keep the object active.
        /// </summary>
        protected virtual void CustomFinishInteraction(bool success)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits duration seconds of scaled time by polling Time.time each frame, e.g. duration 1.5
        /// waits about 1.5 s. It then points dialogueTrigger at node and starts it, so
        /// dialogueTrigger must be assigned.
        /// </summary>
        public virtual IEnumerator DelayStartNode(float duration, string node)
        {
            float started = Time.time;
            while ((Time.time - started) < duration)
            {
                yield return null;
            }

            dialogueTrigger.startNode = node;
            dialogueTrigger.StartMainDialogue();
        }

        /// <summary>
        /// Locks movement at once, then lets ResumeDelay restore interaction after modeResumeDelay.
        /// </summary>
        public virtual void Resume()
        {
            SetBezos(false);
            StartCoroutine(ResumeDelay());
        }

        /// <summary>
        /// Touches only interactStarted and the subclass's detection; movement flags and the camera
        /// stay as they are.
        /// </summary>
        public virtual void Pause()
        {
            interactStarted = false;
            SetInteractDetection(false);
        }

        /// <summary>
        /// For modeResumeDelay seconds (0.5 by default) it re-locks movement every frame and
        /// destroys every InteractIcon in the scene. Afterwards it sets interactStarted and turns
        /// detection back on.
        /// </summary>
        protected IEnumerator ResumeDelay()
        {
            interactStarted = false;
            float startTime = Time.time;
            while ((Time.time - startTime) < modeResumeDelay)
            {
                SetBezos(false);

                // DestroyInteractIcons
                foreach (InteractIcon tip in FindObjectsOfType<InteractIcon>())
                    Destroy(tip.gameObject);

                yield return null;
            }

            interactStarted = true;
            SetInteractDetection(true);
        }

        protected virtual void SetInteractDetection(bool state)
        {
            //No Options Here, they'll be implemented class by class
        }

        /// <summary>
        /// Passing true restores the normal scene: disableOnInteractable objects on,
        /// enableOnInteractable objects off. False swaps both. Null entries are skipped.
        /// </summary>
        protected void SetObjects(bool enabled)
        {
            foreach (GameObject x in disableOnInteractable)
            {
                if (x == null)
                    continue;

                x.SetActive(enabled);
            }

            foreach (GameObject x in enableOnInteractable)
            {
                if (x == null)
                    continue;

                x.SetActive(!enabled);
            }
        }


        /// <summary>
        /// The player and each listed character need a direct child named Root, since
        /// Transform.Find with a plain name only searches direct children. ExtraRoot is optional
        /// and is toggled along with Root when present.
        /// </summary>
        protected void SetCharacterVisibility(bool enabled)
        {
            // this is why putting all ur actor prefabs as children of one indivudal "base" gameobject becomes more important
            player.transform.Find("Root").gameObject.SetActive(enabled);

            // hide chars
            foreach (var c in charactersToHide)
            {
                c.Find("Root").gameObject.SetActive(enabled);

                
                if (c.Find("ExtraRoot") != null) // if char's skin m,esh resides in diffent location under skeleton // it doesnt actually affect the prefab integrity but whatever
                    c.Find("ExtraRoot").gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Two other speakers, for example, need three targets: index 0 for the player and 1 and 2
        /// for them. Disabling sets every override back to null.
        /// </summary>
        protected void ToggleSpeakerOverrides(bool enabled)
        {
            if (enabled)
            {
                player.GetComponent<DialogueSpeaker>().followTransformOverride = speakerTargetTransforms[0];

                for (int i = 0; i < otherSpeakers.Count; i++)
                    otherSpeakers[i].followTransformOverride = speakerTargetTransforms[i+1];
            }

            else
            {
                player.GetComponent<DialogueSpeaker>().followTransformOverride = null;

                for (int i = 0; i < otherSpeakers.Count; i++)
                    otherSpeakers[i].followTransformOverride = null;
            }
        }

        /// <summary>
        /// Does nothing without at least one target. Each moved character needs a
        /// KinematicCharacterMotor. Entering saves positions once, then places the player at target
        /// 0 and otherCharsToMove[i] at target i + 1, so two extra characters need three targets.
        /// Leaving moves them back to the saved values and clears the save.
        /// </summary>
        public virtual void MoveCharacters(bool state)
        {
            if (repositionTargetTransforms.Count < 1)
                return;

            if (state)
            {
                if (!storedPlayerPosition.HasValue) 
                {
                    storedPlayerPosition = player.transform.position;
                    for (int i = 0; i < otherCharsToMove.Count; i++)
                    {
                         storedOtherCharsPositions.Add(otherCharsToMove[i].position);
                         storedOtherCharsRotations.Add(otherCharsToMove[i].rotation);
                    }
                }

                player.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(repositionTargetTransforms[0].position);
                player.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetRotation(repositionTargetTransforms[0].rotation);

                for (int i = 0; i < otherCharsToMove.Count; i++) // index 0 undergoes a different process because its our main character
                {
                    otherCharsToMove[i].GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(repositionTargetTransforms[i+1].position);
                    otherCharsToMove[i].GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetRotation(repositionTargetTransforms[i+1].rotation);
                }

            }
            else
            {
                // With no saved position there is nothing to restore, whether nothing was moved or
                // it was already put back.
                if (!storedPlayerPosition.HasValue)
                    return;

                player.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(storedPlayerPosition.Value);

                for (int i = 0; i < otherCharsToMove.Count; i++)
                {
                    otherCharsToMove[i].GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetPosition(storedOtherCharsPositions[i].Value);
                    otherCharsToMove[i].GetComponent<KinematicCharacterController.KinematicCharacterMotor>().SetRotation(storedOtherCharsRotations[i].Value);
                }

                storedPlayerPosition = null;

                storedOtherCharsPositions = new List<Vector3?>();
                storedOtherCharsRotations = new List<Quaternion?>();
            }
        }

        /// <summary>
        /// True only on the frame either the Cancel or the Back action goes down.
        /// </summary>
        protected virtual bool CheckCancelInput()
        {
            if (rewiredPlayer.GetButtonDown("Cancel") || rewiredPlayer.GetButtonDown("Back"))
                return true;
            else
                return false;
        }

        protected virtual bool CheckInteractInput()
        {
            if (rewiredPlayer.GetButtonDown("Jump"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Blocks or allows both player movement and pausing. Waiting loops call it every frame
        /// with false to keep them blocked.
        /// </summary>
        protected void SetBezos(bool value)
        {
            QuaroRaController.playerCanMove = value;
            QuaroRaController.canPause = value;
        }

        /// <summary>
        /// Without an override there is no blend and no wait. The move itself is delayed by
        /// cameraTakeoverStartDelay, but camTakeover is set right away, so setup waits through the
        /// delay as well as the blend.
        /// </summary>
        protected void CameraTakeover()
        {
            if (cameraOverride == null)
                return;

            StartCoroutine(CameraTakeoverDelay());

            if (waitForCameraTakeoverFinish)
                camTakeover = true;
        }

        private IEnumerator CameraTakeoverDelay()
        {
            yield return new WaitForSeconds(cameraTakeoverStartDelay);
            cameraOverride.MoveCamera();
        }

        /// <summary>
        /// Mirrors CameraTakeover: the reset waits cameraReturnStartDelay, while camReturn is set
        /// at once so WrapUpCoroutine holds for the delay and the blend.
        /// </summary>
        protected void ReturnCamera()
        {
            if (cameraOverride == null)
                return;

            StartCoroutine(CameraReturnDelay());

            if (waitForCameraReturnFinish)
                camReturn = true;
        }

        private IEnumerator CameraReturnDelay()
        {
            yield return new WaitForSeconds(cameraReturnStartDelay);
            cameraOverride.ResetCamera();
        }

        /// <summary>
        /// Setup and End flip interactableOn, so ToggleCamera receives the new state: true after
        /// entering, false after leaving.
        /// </summary>
        protected void ToggleInteractive()
        {
            if (!interactableOn)
                Setup(trigger);
            else
                End();

            if (cameraOverride == null)
                return;

            cameraOverride.ToggleCamera(interactableOn);
        }
    }
}
