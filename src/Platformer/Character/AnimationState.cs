/*
 * Names the states a platformer character's animation can be in.
 */
namespace Platformer.Character
{
    public enum AnimationState
    {
        Idle,
        Run,
        JumpUp,
        JumpDown,
        WallHang,
        Skid,
        Custom,
        Transition,
        Invalid,
    }
}
