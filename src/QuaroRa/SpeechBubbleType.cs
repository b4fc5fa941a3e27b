/*
 * Names the two kinds of speech bubble, normal and option.
 */
namespace QuaroRa
{
    public enum SpeechBubbleType
    {
        Normal,
        Option
    }
}
