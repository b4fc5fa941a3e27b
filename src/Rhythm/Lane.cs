/*
 * A note lane: a height on a side. Two lanes are equal when both parts are, so a lane can key a
 * dictionary (the upcoming notes, the score billboards).
 */
using System;

namespace Rhythm {
    [Serializable]
    public struct Lane : IEquatable<Lane> {
        public Height height;
        public Side side;

        public static Lane TopLeft { get { return Top(Side.Left); } }
        public static Lane MidLeft { get { return Mid(Side.Left); } }
        public static Lane LowLeft { get { return Low(Side.Left); } }
        public static Lane TopRight { get { return Top(Side.Right); } }
        public static Lane MidRight { get { return Mid(Side.Right); } }
        public static Lane LowRight { get { return Low(Side.Right); } }

        public static Lane Top(Side side) {
            return new Lane() { height = Height.Top, side = side };
        }

        public static Lane Mid(Side side) {
            return new Lane() { height = Height.Mid, side = side };
        }

        public static Lane Low(Side side) {
            return new Lane() { height = Height.Low, side = side };
        }

        public bool Equals(Lane other) {
            return height == other.height && side == other.side;
        }

        public override bool Equals(object obj) {
            return obj is Lane && Equals((Lane)obj);
        }

        public override int GetHashCode() {
            return (int)height * 4 + (int)side;
        }
    }
}
