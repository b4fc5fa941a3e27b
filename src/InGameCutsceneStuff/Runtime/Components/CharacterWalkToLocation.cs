/*
 * Cutscene component type that adds no fields or behaviour beyond its base.
 */
using Platformer.Components;
using UnityEngine;

namespace InGameCutsceneStuff.Runtime.Components {
    public class CharacterWalkToLocation : CutsceneComponentBase
    {
        
    }
}
