/*
 * The ways a waypoint sequence can repeat: Loop, PingPong, or None for no repeat.
 */
namespace Platformer.Components
{
    public enum CharacterControllerWaypointLoopTypes
    {
        Loop, PingPong, None
    }
}
