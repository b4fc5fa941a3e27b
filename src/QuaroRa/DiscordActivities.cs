/*
 * Holds three inspector-assigned arrays of pair data on a Unity component, with no behavior of its
 * own.
 */
namespace QuaroRa
{
    using UnityEngine;
    public class DiscordActivities : MonoBehaviour
    {
        public DiscordScenePair[] scenePairs;
        public DiscordRhythmScenePair[] rhythmScenePairs;
        public DiscordStoryBoolPair[] storyBoolPairs;
    }
}
