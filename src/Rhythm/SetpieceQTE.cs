/*
 * Serializable setpiece QTE with a hit time in seconds, early and late windows in seconds, an
 * input mode and a world position. The wasSuccessfullyHit flag is hidden from the Inspector.
 */
using UnityEngine;

namespace Rhythm
{
  [System.Serializable]
  public struct SetpieceQTE
  {
    public float hitTimeInSeconds;
    public SetpieceQTEInputMode inputMode;
    public float earlyWindowInSeconds;
    public float lateWindowInSeconds;
    public Vector3 worldPosition;

    [HideInInspector] public bool wasSuccessfullyHit;
  }
}
