/*
 * Player ids: the System player uses 9999999, which keeps it apart from the one regular player, id
 * 0.
 */
namespace RewiredConsts {
    public static class Player {
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
		public const int SYSTEM = 9999999;

		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player0")]
		public const int PLAYER0 = 0;
    }
}
