namespace QuaroRa
{
    /// <summary>
    /// The activity shown while the named rhythm scene is played.
    /// </summary>
    [System.Serializable]
    public class DiscordRhythmScenePair
    {
        public string scene;
        public string activity;
    }
}
