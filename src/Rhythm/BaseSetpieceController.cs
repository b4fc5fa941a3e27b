/*
 * Base for set-piece scripts, which are told about each SetpieceNote as it spawns, is hit or is
 * missed.
 */
using UnityEngine;

namespace Rhythm
{
    public abstract class BaseSetpieceController : MonoBehaviour
    {
        public abstract void OnNoteSpawn(SetpieceNote note);
        public abstract void OnNoteHit(SetpieceNote note);
        public abstract void OnNoteMiss(SetpieceNote note);
    }
}
