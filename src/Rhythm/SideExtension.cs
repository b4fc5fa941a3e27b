/*
 * Extension methods that turn a Side into values: a flip scalar of 1 for Left, -1 for Right and 0
 * otherwise, an x-axis flip vector built from it, the opposite side, and a pick between two
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rhythm
{
    public static class SideExtension
    {
        public static float GetFlipScalar(this Side side)
        {
            switch (side)
            {
                case Side.Left: return 1.0f;
                case Side.Right: return -1.0f;
                default: return 0.0f;
            }
        }
        
        public static Vector3 GetFlipVector(this Side side)
        {
            // The scalar is negated, so Left gives (-1, 0, 0), Right gives (1, 0, 0) and any other
            // side gives zero.
            return Vector3.right * -side.GetFlipScalar();
        }

        public static Vector3 GetFlipVector(this Side side, float magnitude)
        {
            return Vector3.right * -side.GetFlipScalar() * magnitude;
        }
        
        public static Side GetOpposite(this Side side)
        {
            switch (side)
            {
                case Side.Left: return Side.Right;
                case Side.Right: return Side.Left;
                default: return Side.None;
            }
        }

        public static T Pick<T>(this Side side, T lhs, T rhs)
        {
            switch (side)
            {
                case Side.Left: return lhs;
                case Side.Right: return rhs;
                // Sides other than Left and Right give default(T), such as null or 0.
                default: return default;
            }
        }
    }
}
