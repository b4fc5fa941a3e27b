using UnityEngine;

namespace Platformer.Common
{
    /*
		Extension Methods
		
		Some utility functions written as extension methods.
	*/

    public static partial class Extensions
    {
        /*
			Extension Vector
		*/
        public static float Remap(this float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        public static bool isExceeding(this Vector3 reference, Vector3 value)
        {
            return reference.x > value.x && reference.y > value.y && reference.z > value.z;
        }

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
