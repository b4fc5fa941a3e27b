/*
 * Names the ways a character's animator can turn to face directions.
 */
namespace Platformer.Character
{
    public enum AnimatorTurnaroundType
    {
        Billboard,
        EightWay,
        FourWayPerpendicular,
        TwoWayLeftRight,
    }
}
