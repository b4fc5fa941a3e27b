using System.Collections.Generic;
using UnityEngine;

namespace Overworld {
    [System.Serializable]
    public class TimeSlots {
        /// <summary>
        /// Name of an entry in DayNightSystem.weather.
        /// </summary>
        public string weather;
        /// <summary>
        /// Active only during this time slot.
        /// </summary>
        public List<GameObject> dependentObjects = new List<GameObject>();
    }
}
