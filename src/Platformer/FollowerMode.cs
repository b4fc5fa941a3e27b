namespace Platformer {
	/// <summary>
	/// What a party member does while it is not the current follower.
	/// </summary>
	public enum FollowerMode {
		StayHidden,
		StayIdle,
		FollowWaypoint,
		Follow,
	}
}
