/*
 * Selects a navigation mode: WAYPOINT, FOLLOW or NONE.
 */
namespace Platformer.Components
{
    public enum NavigationType
    {
        WAYPOINT,
        FOLLOW,
        NONE,
    }
}
