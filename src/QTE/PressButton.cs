/*
 * Names four press buttons in two pairs: Top1 and Top2, Low1 and Low2.
 */
namespace QTE
{
    public enum PressButton
    {
        Top1, Top2, Low1, Low2
    }
}
