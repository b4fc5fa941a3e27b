/*
 * A RhythmController that adds nothing except requiring a BeatmapParser on the same object.
 */
using UnityEngine;

namespace Rhythm
{
    [RequireComponent(typeof(BeatmapParser))]
    public class SetpieceRhythmController : RhythmController
    {
        
    }
}
