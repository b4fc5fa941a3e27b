/*
 * Holds one prefab per note type in a ScriptableObject asset, so a whole note set is referenced
 * through one asset.
 */
using UnityEngine;

namespace Rhythm {
    public class NotePrefabGroup : ScriptableObject
    {
        public DefaultNote defaultNotePrefab;
        public FreestyleNote freestyleNotePrefab;
        public DodgeNote dodgeNotePrefab;
        public SpamNote spamNotePrefab;
        public DoubleNote doubleNotePrefab;
        public HoldNote holdNotePrefab;
        public LyricNote lyricNotePrefab;
        public SetpieceNote setpieceNotePrefab;
    }
}
