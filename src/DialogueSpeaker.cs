/*
 * Holds a speech-bubble speaker's display name, name color, bubble offset and optional follow
 * target, and finds speakers in the scene by GameObject name.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class DialogueSpeaker : MonoBehaviour
{
  [Tooltip("If this is set, displays it instead of the gameobject name")]
  public string displayNameOverride = "";

  [Tooltip("Color of this character's name inside speech bubbles")]
  public Color nameColor;

  [Tooltip("The offset of speech bubble above this object")]
  public Vector2 BoxOffsetRelative;

  [Tooltip("Have the text box follow this instead of the object itself")]
  public Transform followTransformOverride;

  public bool isCurrentSpeaker => QuaroRaController.currentSpeakers.Contains(this);
  public string displayName => displayNameOverride.Length == 0 ? gameObject.name : displayNameOverride;

  public static bool TryFind(string name, out DialogueSpeaker speaker)
  {
    // Attempt to find speakers in the scene with the given name
    var speakers = FindObjectsOfType<DialogueSpeaker>().Where(s => s.gameObject.name == name).ToArray();
    // Matching uses the GameObject name, not the display name; with several matches the first
    // array element is returned, and with none the out value is null and the result false.
    switch (speakers.Length)
    {
      case 0:
        speaker = default;
        return false;
      case 1:
        speaker = speakers[0];
        return true;
      default:
        speaker = speakers[0];
        return true;
    }
  }

  public void SetDisplayName(string name)
  {
    displayNameOverride = name;
  }

  public void ResetDisplayName()
  {
    displayNameOverride = "";
  }
}
