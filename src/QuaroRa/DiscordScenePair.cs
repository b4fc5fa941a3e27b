namespace QuaroRa
{
    /// <summary>
    /// The activity shown while the named scene is loaded.
    /// </summary>
    [System.Serializable]
    public class DiscordScenePair
    {
        public string scene;
        public string activity;
    }
}
