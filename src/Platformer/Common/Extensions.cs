/*
 * Extension helpers for linear float remapping and per-axis Vector3 comparison.
 */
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
            // Example: 5 from 0..10 onto 0..100 gives 50.
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        public static bool isExceeding(this Vector3 reference, Vector3 value)
        {
            // Strict on all three axes; a tie on any one axis gives false.
            return reference.x > value.x && reference.y > value.y && reference.z > value.z;
        }
    }
}
