namespace QuaroRa
{
    /// <summary>
    /// The activity shown once the named story variable is true.
    /// </summary>
    [System.Serializable]
    public class DiscordStoryBoolPair
    {
        public string variable;
        public string activity;
    }
}
