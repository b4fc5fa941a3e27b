/*
 * Serializable record of one chart event: its type name, start time and raw parameters.
 */
using System;
using UnityEngine;

namespace Rhythm {
    [Serializable]
    public class EventInfo {
        public string eventType;
        public int startTime;
        public string[] eventParams;
    }
}
