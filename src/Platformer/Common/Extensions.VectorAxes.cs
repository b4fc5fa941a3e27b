using UnityEngine;

namespace Platformer.Common {
	public static partial class Extensions {
		public static Vector3 onlyX(this Vector3 vector3) {
			vector3.y = 0;
			vector3.z = 0;
			return vector3;
		}

		public static Vector3 onlyY(this Vector3 vector3) {
			vector3.x = 0;
			vector3.z = 0;
			return vector3;
		}

		public static Vector3 onlyZ(this Vector3 vector3) {
			vector3.x = 0;
			vector3.y = 0;
			return vector3;
		}

		public static Vector3 onlyXZ(this Vector3 vector3) {
			vector3.y = 0;
			return vector3;
		}

		/// <summary>
		/// Doesn't utilise Square Root. Thus execution time cost is low.
		/// </summary>
		/// <param name="magnitude">The magnitude you want to compare with.</param>
		public static bool isExceeding(this Vector3 vector3, float magnitude) {
			return (vector3.sqrMagnitude > (magnitude * magnitude * 1.01f));
		}
	}
}
