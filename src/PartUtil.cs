/*
 * A random seed shared by particle systems that should play alike: RandomizeSeed draws a new one,
 * and PartSeed holds it for every system that reads it afterwards.
 */
using UnityEngine;

namespace PartFX
{
    public static class PartUtil
    {
        public static uint PartSeed { get; private set; }

        public static void RandomizeSeed()
        {
            PartSeed = (uint)Random.Range(int.MinValue, int.MaxValue);
        }
    }
}
