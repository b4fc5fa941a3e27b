using System.Collections.Generic;
using UnityEngine;

namespace Overworld {
    /// <summary>
    /// Sun, sky and fog settings that DayNightSystem applies for a time slot naming this weather.
    /// </summary>
    [System.Serializable]
    public class Weather {
        public string name;
        public Color color;
        public float intensity;
        /// <summary>
        /// Euler angles of the sun light.
        /// </summary>
        public Vector3 orientation;
        public Material skybox;
        public Color bounceLight;
        public Color fogColor;
        public float fogDensity;
        /// <summary>
        /// Active only while this weather is current.
        /// </summary>
        public List<GameObject> dependentObjects = new List<GameObject>();
    }
}
