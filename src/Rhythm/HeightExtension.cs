/*
 * Maps a height to a knockback sign, to the opposite height and to a note's vertical offset.
 */
using UnityEngine;

namespace Rhythm {
    static class HeightExtension {
        public static float GetKnockbackSign(this Height playerHeight) {
            switch(playerHeight) {
                // Low pushes with +1 and Top with -1; other heights give 0.
                case Height.Low: return 1;
                case Height.Top: return -1;
                default: return 0;
            }
        }

        public static Height GetOpposite(this Height height) {
            switch (height) {
                case Height.Low: return Height.Top;
                case Height.Top: return Height.Low;
                default: return Height.None;
            }
        }
        
        // @base is the lower height
        // @total is the total height of the note
        public static Vector3 GetNoteOffset(this Height height, float @base, float total) {
            // Example: base 1 and total 2 give Top 3, Mid 2 and Low 1 units up; other heights give
            // no offset.
            switch (height) {
                case Height.Top: return Vector3.up * (@base + total);
                case Height.Mid: return Vector3.up * (@base + total / 2);
                case Height.Low: return Vector3.up * @base;
                default: return Vector3.zero;
            }
        }
    }    
}
