/*
 * Starts a Yarn node on a DialogueRunner when the player triggers it, and records whether that
 * dialogue was visited as a bool in FileStorage.variables under the key from visitedHash. Triggers
 * can form a chain: Start deactivates each visited trigger and moves to its successor.
 * OnDialogueComplete is registered just before a main dialogue starts and removed when it runs; it
 * marks the visit, restores the icon and hands over to the next trigger. The interactable methods
 * show, pause, resume and end a linked InteractBase; while it is active Update turns this
 * trigger's collider off, and a successful end can mark the visit in place of dialogue completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Yarn.Unity;
using Interactables;
using UnityEngine.SceneManagement;
using DG.Tweening;
using FMODUnity;

public class DialogueTrigger : BaseInteractionTrigger
{
    public bool playsInBackground;
    [Tooltip("Starts as soon as the scene is loaded")] public bool startAutomatically;
    [Tooltip("Starts as soon as the player enters the volume, without pressing [interact]")] public bool startOnEnter;
    [Tooltip("Show the icon when player enters the trigger")] public bool showIcon = true;
    [Header("Dialogue Trigger")]
    public bool canMoveDuringDialogue = true;
    public string startNode;

    [Header("Visited Variables")]
    public bool setVisitedAutomatically;
    [Tooltip("Overrides the visited variable name.")] public string visitedVariable;

    [Space]
    [Tooltip("Generates a unique hash for the dialogue trigger - identical nodes will not overwrite!")]
    public bool useUniqueHash;
    public string uniqueHash;

    [Space]
    public DialogueSpeechBubbleView dialogueView;
    public DialogueRunner dialogueRunner;

    #region PostDialogue

    [Header("Interactable")]
    public InteractBase interactable;

    [Header("Optional")]
    public DialogueSpeaker dialogueSpeaker;
    public DialogueTrigger nextTriggerInChain;

    private bool isInside;
    /// <summary>
    /// Counts frames, not seconds: Update reduces it by 1 each time.
    /// </summary>
    private float timer = 3; // audio fmod bug thingy
    #endregion

    #region Interactable
    private bool interactableEnabled;
    #endregion

    #region Methods

    private void GenerateHash()
    {
        // Hashes the text of the current DateTime tick count.
        Hash128 hash = Hash128.Compute(System.DateTime.Now.Ticks.ToString());
        uniqueHash = hash.ToString();
    }

    public string visitedHash
    {
        get
        {
            // With a unique hash, e.g. startNode "Intro" and hash "ab12", the key is
            // "Intro_visited_ab12", or "met_ab12" if visitedVariable is "met".
            if (useUniqueHash && !string.IsNullOrEmpty(uniqueHash))
            {
                if (!string.IsNullOrEmpty(visitedVariable))
                {
                    return visitedVariable + "_" + uniqueHash;
                }
                return startNode + "_visited_" + uniqueHash;
            }
            // Without a unique hash, the automatic key "Intro_visited" is used only when no
            // variable name was given; otherwise visitedVariable is returned as is, which may be
            // empty.
            if (setVisitedAutomatically && string.IsNullOrEmpty(visitedVariable))
            {
                return startNode + "_visited";
            }
            return visitedVariable;
        }
    }

    public bool visited
    {
        get
        {
            // An empty key counts as never visited, and a key missing from storage reads as false.
            return visitedHash != "" && FileStorage.variables.GetValueDefault<bool>(visitedHash, false);
        }
    }

    #endregion

    #region Unity Builtins
    private void Awake()
    {

    }
    private void Start()
    {
        DialogueTrigger dialogue = this;
        // E.g. with A and B visited and C not, A and B are deactivated and C is activated; if
        // every trigger in the chain is visited, the last one is left as it was.
        while (dialogue.visited && dialogue.nextTriggerInChain != null)
        {
            dialogue.gameObject.SetActive(false);
            dialogue = dialogue.nextTriggerInChain;
        }
        if (!dialogue.visited)
        {
            dialogue.gameObject.SetActive(true);
        }
    }
    private void Update()
    {
        if (dialogueSpeaker != null)
        {
            triggerNameOverride = dialogueSpeaker.displayName;
        }

        if (startAutomatically)
        {
            // Starting at 3, the countdown runs 3, 2, 1, 0 and the dialogue starts on the fourth
            // Update; clearing the flag makes it start only once.
            if (timer <= 0)
            {
                startAutomatically = false;
                StartMainDialogue();
            }
            else
            {
                timer--;
            }
        }

        if (interactable != null)
        {
            // The collider is off only while the interactable is active in the hierarchy and was
            // started through StartInteractable, and on in every other case.
            if (interactable.gameObject.activeInHierarchy && interactableEnabled)
            {
                GetComponent<Collider>().enabled = false;
            }
            else
            {
                GetComponent<Collider>().enabled = true;
            }
        }
    }

    public override void PlayerEnterArea()
    {
        if (visited || startNode == "" || (!enableInInteractable && QuaroRaController.inMinigame))
        {
            return;
        }
        base.PlayerEnterArea();
        // isInside stops a second start during the same stay; PlayerLeaveArea clears it.
        if (startOnEnter && !isInside)
        {
            StartMainDialogue();
            isInside = true;
        }
        else if (!startOnEnter && icon == null && showIcon)
        {
            // Reached only when no icon exists, so entering again does not stack icons.
            icon = Instantiate(iconAsset, iconLocation, Quaternion.identity);
            icon.Init(this, iconOffset);
        }
    }
    public override void PlayerLeaveArea()
    {
        base.PlayerLeaveArea();
        isInside = false;
    }

    private void OnDialogueComplete()
    {
        // Set as visited
        if (setVisitedAutomatically && interactable == null)
        {
            // With an interactable, the visit is recorded instead in EndInteractableCoroutine on
            // success.
            FileStorage.variables.SetValue(visitedHash, true);
        }

        // Restore icon if player is in area
        if (playerInArea && !visited && !startOnEnter)
        {
            icon = Instantiate(iconAsset, iconLocation, Quaternion.identity);
            icon.Init(this, iconOffset);
        }

        // Removed so later dialogues on the same runner do not call back into this trigger.
        dialogueRunner.onDialogueComplete.RemoveListener(OnDialogueComplete);

        // Conversation chaining
        if (visited && nextTriggerInChain != null && !nextTriggerInChain.visited)
        {
            nextTriggerInChain.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    ///  Prep + Plays the Dialogue
    /// </summary>
    public void StartMainDialogue()
    {
        if (visited || startNode == "" || (!enableInInteractable && QuaroRaController.inMinigame))
        {
            return;
        }
        if (!dialogueRunner.NodeExists(startNode))
        {
            return;
        }

        // Stops whatever dialogue is running before this one takes over the runner.
        QuaroRaController.StopCurrentDialogue();

        // Added before starting, and removed again inside OnDialogueComplete.
        dialogueRunner.onDialogueComplete.AddListener(OnDialogueComplete);
        dialogueRunner.StartDialogue(startNode);
        QuaroRaController.mainDialogueView = dialogueView;
        QuaroRaController.playerCanMove = canMoveDuringDialogue;

        if (icon != null)
        {
            icon.shouldClose = true;
        }
    }
    public void StartSideDialogue()
    {
        if (visited || startNode == "")
        {
            return;
        }
        if (!dialogueRunner.NodeExists(startNode))
        {
            return;
        }

        // A side dialogue advances itself every half second, skips the minigame check and
        // registers no completion handler, so it does not mark the trigger visited or move the
        // chain.
        dialogueView.autoAdvancing = true;
        dialogueView.autoAdvanceDelay = 0.5f;

        dialogueRunner.StartDialogue(startNode);
    }

    public void StartInteractable()
    {
        if (interactable == null)
        {
            return;
        }

        interactable.gameObject.SetActive(true);
        interactable.Setup(this);
        // This flag is what makes Update switch the collider off.
        interactableEnabled = true;
    }
    public void ResumeInteractable()
    {
        if (interactable == null)
        {
            return;
        }

        interactable.Resume();
    }
    public void EndInteractable(bool success, float delay = 0)
    {
        StartCoroutine(EndInteractableCoroutine(success, delay));
    }
    public void ResetInteractable()
    {
        // Only reactivates the next trigger in the chain; this trigger and its interactable are
        // left as they are.
        if (nextTriggerInChain == null)
        {
            return;
        }

        nextTriggerInChain.gameObject.SetActive(true);
    }
    public void PauseInteractable()
    {
        if (interactable == null)
        {
            return;
        }

        interactable.Pause();
    }
    private IEnumerator EndInteractableCoroutine(bool success, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Checked after the delay, as the reference may have been cleared in the meantime.
        if (interactable == null)
        {
            yield break;
        }

        interactable.interactSuccess = success;
        interactable.End();

        // Only a successful end marks the visit.
        if (setVisitedAutomatically && success)
        {
            FileStorage.variables.SetValue(visitedHash, true);
        }

        interactableEnabled = false;
    }

    #endregion
}
