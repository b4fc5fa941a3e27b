/*
 * Plays one-shot FMOD sound effects: each public method takes no arguments and plays its own event
 * reference at this object's current position through PlaySfx.
 */
using FMODUnity;
using UnityEngine;

public class WhiteLabelWalkman : MonoBehaviour
{
  public EventReference menuLsChangeDiffEvent;
  public EventReference menuLsChangeSongEvent;
  public EventReference menuLsOpenEvent;
  public EventReference menuLsCloseEvent;
  public EventReference menuLsTapereel1Event;
  public EventReference menuLsTapereel2Event;
  public EventReference menuLsTapereel3Event;
  public EventReference menuLsTapereel4Event;
  public EventReference menuLsTapewindow1Event;
  public EventReference menuLsTapewindow2Event;

  public void PlayChangeDiffEvent() { PlaySfx(menuLsChangeDiffEvent); }
  public void PlayChangeSongEvent() { PlaySfx(menuLsChangeSongEvent); }
  public void PlayOpenEvent() { PlaySfx(menuLsOpenEvent); }
  public void PlayCloseEvent() { PlaySfx(menuLsCloseEvent); }
  public void PlayTapereel1Event() { PlaySfx(menuLsTapereel1Event); }
  public void PlayTapereel2Event() { PlaySfx(menuLsTapereel2Event); }
  public void PlayTapereel3Event() { PlaySfx(menuLsTapereel3Event); }
  public void PlayTapereel4Event() { PlaySfx(menuLsTapereel4Event); }
  public void PlayTapewindow1Event() { PlaySfx(menuLsTapewindow1Event); }
  public void PlayTapewindow2Event() { PlaySfx(menuLsTapewindow2Event); }

  /// <summary>
  /// The position is read at call time, so each one-shot plays where the object is when triggered
  /// and does not follow later movement.
  /// </summary>
  private void PlaySfx(EventReference audioPath)
  {
    RuntimeManager.PlayOneShot(audioPath, transform.position);
  }
}
