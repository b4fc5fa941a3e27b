/*
 * Holds one overworld day as a serializable list of time slots.
 */
using System.Collections.Generic;

namespace Overworld {
    [System.Serializable]
    public class Day {
        public List<TimeSlots> timeSlots = new List<TimeSlots>();
    }
}
