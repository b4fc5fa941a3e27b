/*
 * Each frame while dialogue is stoppable, picks the closest usable interaction trigger overlapping
 * the player, enters it and makes all the others leave, and lets Interact stop the current
 * dialogue and start the chosen one. Whenever a main dialogue view exists, Interact advances it
 * and the left and right buttons move its choice.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(DialogueSpeaker))]
public class DialoguePlayer : MonoBehaviour
{
  public float overlapRadius = 0.05f;

  private int dialogueLayerMask;

  private Rewired.Player rewired;
  private bool paused => QuaroRaController.isPaused;
  /// <summary>
  /// While paused these read false, so no dialogue input fires.
  /// </summary>
  private bool interact => !paused && rewired.GetButtonDown("Interact");
  private bool interactLeft => !paused && rewired.GetButtonDown("Interact Left");
  private bool interactRight => !paused && rewired.GetButtonDown("Interact Right");

  private HashSet<BaseInteractionTrigger> triggers = new HashSet<BaseInteractionTrigger>();

  private void Awake()
  {
    dialogueLayerMask = 1 << LayerMask.NameToLayer("Dialogue");
    rewired = Rewired.ReInput.players.GetPlayer(0);
  }

  private void Update()
  {
    // If can stop dialogue
    if (QuaroRaController.mainDialogueViewIsStoppable)
    {
      // Find all overlaps
      BaseInteractionTrigger toStartDialogue = null;
      DialogueTrigger triggerStartDialogue = null;
      HashSet<BaseInteractionTrigger> newTriggers = OverlapTrigger(transform.position);
      foreach (BaseInteractionTrigger newTrigger in newTriggers)
      {
        // Find one we can start dialogue from
        if (toStartDialogue == null || DistanceTo(newTrigger) < DistanceTo(toStartDialogue))
        {
          if (newTrigger.TryGetComponent(out DialogueTrigger dialogueTrigger))
          {
            if (dialogueTrigger.startNode != "")
            {
              toStartDialogue = newTrigger;
              triggerStartDialogue = dialogueTrigger;
            }
          }
          else
          {
            // A plain interaction trigger wins on distance but clears any dialogue to start.
            toStartDialogue = newTrigger;
            triggerStartDialogue = null;
          }
        }
      }

      // Enter the closest trigger
      if (toStartDialogue != null)
      {
        toStartDialogue.PlayerEnterArea();
      }

      // Exit all triggers but the one we want to start dialogue
      HashSet<BaseInteractionTrigger> newInteractables = new HashSet<BaseInteractionTrigger>() { toStartDialogue };

      // Update triggers
      triggers.UnionWith(newTriggers);
      // Last frame's triggers plus this frame's, minus the chosen one, so both triggers that
      // stopped overlapping and every non-closest overlap get PlayerLeaveArea, repeated each
      // frame.
      HashSet<BaseInteractionTrigger> toRemove = new HashSet<BaseInteractionTrigger>(triggers);
      toRemove.ExceptWith(newInteractables);
      foreach (BaseInteractionTrigger trigger in toRemove)
      {
        trigger.PlayerLeaveArea();
      }
      triggers = newTriggers;

      // Start dialogue
      if (interact && triggers.Count > 0)
      {
        QuaroRaController.StopCurrentDialogue();
        if (triggerStartDialogue != null)
        {
          triggerStartDialogue.StartMainDialogue();
        }
      }
    }

    var mainDialogueView = QuaroRaController.mainDialogueView;
    // ReferenceEquals bypasses Unity's overloaded null check, so a destroyed view that is still
    // referenced passes.
    if (!ReferenceEquals(mainDialogueView, null))
    {
      if (interact)
      {
        mainDialogueView.Next();
      }
      else
      {
        if (interactLeft)
        {
          mainDialogueView.ChoiceUp();
        }
        if (interactRight)
        {
          mainDialogueView.ChoiceDown();
        }
      }
    }
  }

  private HashSet<BaseInteractionTrigger> OverlapTrigger(Vector3 position)
  {
    HashSet<BaseInteractionTrigger> result = new HashSet<BaseInteractionTrigger>();
    // Colliders on any layer count, and several colliders on one trigger add it once because the
    // result is a set.
    foreach (Collider col in Physics.OverlapSphere(position, overlapRadius))
    {
      if (col.TryGetComponent(out BaseInteractionTrigger interaction))
      {
        result.Add(interaction);
      }
    }

    return result;
  }

  private float DistanceTo(BaseInteractionTrigger trigger)
  {
    return Vector3.Distance(transform.position, trigger.transform.position);
  }
}
