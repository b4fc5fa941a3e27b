/*
 * Serializable option data for burst effects. Each BurstOptions holds a disappear offset and an
 * array of CutoutSettings, and BurstGroupController writes these values into shader properties
 * named by ValueName.
 */
using UnityEngine;

namespace ShaderControl
{
    [System.Serializable]
    public class CutoutSettings
    {
        [Range(0.2f, 3.0f)]
        [Tooltip("Default: 1")]
        public float tilingX = 1;
        [Range(-2.5f, 2.5f)]
        [Tooltip("Default: 0")]
        public float offsetX;
        [Range(-1f, 1f)]
        [Tooltip("Default: 0")]
        public float offsetY;
        [Range(0f, 2f)]
        [Tooltip("Default: 0.37")]
        public float scale = 0.37f;

        public static string ValueName(int i)
        {
            // Names are numbered from one, so i = 0 gives "_Cutout1".
            string result = "_Cutout" + (i + 1).ToString();

            return result;
        }
    }

    [System.Serializable]
    public class BurstOptions
    {
        [Header("Disappear Offset")]
        public Vector2 offsetDis;

        [Header("Cutout Settings")]
        public CutoutSettings[] cutouts;
    }
}
