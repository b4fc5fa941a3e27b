/*
 * Ground movement modes a character can be in: default, crouching or sprinting.
 */
namespace Platformer.Components
{
    public enum GroundMovementState {
        Default,
        Crouching,
        Sprinting
    }
}
