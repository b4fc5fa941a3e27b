/*
 * Enables every collider on this object while a main dialogue view exists and disables them while
 * none does, acting only on frames where that view changes.
 */
using UnityEngine;

public class DialogueColliderToggle : MonoBehaviour
{
  private Collider[] colliders;
  private DialogueSpeechBubbleView prevDialogueView;

  private void Start()
  {
    colliders = GetComponents<Collider>();
    prevDialogueView = QuaroRaController.mainDialogueView;
  }

  private void Update()
  {
    if (QuaroRaController.mainDialogueView != prevDialogueView)
    {
      prevDialogueView = QuaroRaController.mainDialogueView;
      foreach (Collider c in colliders)
      {
        c.enabled = QuaroRaController.mainDialogueView != null;
      }
    }
  }
}
