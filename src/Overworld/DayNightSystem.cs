/*
 * Sets the scene's directional light, skybox, ambient light and fog from a table of days, each
 * holding time slots that name an entry in the weather list. While playing, Update reads the
 * stored day and time every frame and reapplies settings only when they differ from the pair last
 * applied. Applying rebuilds a name-to-weather lookup, writes the render state, switches objects
 * tied to weather and slots, records the pair and raises dayTimeEvent with it. A coroutine variant
 * instead blends from the previous slot's weather to the new one over a given length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Overworld {
    /// <summary>
    /// Raised with (day, time) after the settings for that pair are in place; being serializable
    /// lets listeners be wired in the Inspector.
    /// </summary>
    [System.Serializable] public class DayTimeEvent : UnityEvent<int, int> {};

    [ExecuteInEditMode, RequireComponent(typeof(Light))]
    public class DayNightSystem : MonoBehaviour {
        /// <summary>
        /// Looked up by name, so names must be unique and every time slot's weather must match one
        /// of them.
        /// </summary>
        public List<Weather> weather;
        public List<Day> days;
        public DayTimeEvent dayTimeEvent = new DayTimeEvent();

        /// <summary>
        /// Read only when GetDayTime is asked for preview values; Start also seeds the previous
        /// pair from them.
        /// </summary>
        public int previewDay;
        [Range(0, 5)] public int previewTime;
        /// <summary>
        /// Day and time last applied; DayTimeChanged compares against them, and the blend coroutine
        /// starts from them.
        /// </summary>
        private int previousDay, previousTime;

        /// <summary>
        /// Read from the saved variables on every access, so a change made elsewhere is picked up
        /// on the next Update.
        /// </summary>
        private int currentDay => FileStorage.variables.currentDay;
        private int currentTime => FileStorage.variables.currentTime;

        private Dictionary<string, Weather> namedWeather = new Dictionary<string, Weather>();

        void Start() {
            // Start and Update do nothing outside play mode, even though the component also runs
            // in the editor.
            if (Application.isPlaying) {
                // With the previous pair seeded from the preview values, this first call applies
                // settings only if the stored day or time differs from them.
                previousDay = previewDay;
                previousTime = previewTime;
                UpdateDayTimeSettings();
            }
        }

        void Update() {
            if (Application.isPlaying) {
                UpdateDayTimeSettings();
            }
        }

        /// <summary>
        /// With preview set, the change check is skipped and the settings are always reapplied.
        /// </summary>
        void UpdateDayTimeSettings(bool preview = false) {
            GetDayTime(preview, out int day, out int time);

            if (preview || DayTimeChanged(day, time)) {
                // Rebuilt on each apply so edits to the weather list take effect; a slot that
                // names unknown weather throws KeyNotFoundException on the lookup below.
                RebuildNamedWeather();

                var ts = days[day].timeSlots[time];
                var w = namedWeather[ts.weather];
                var l = GetComponent<Light>();
                l.color = w.color;
                l.intensity = w.intensity;
                l.transform.eulerAngles = w.orientation;
                RenderSettings.sun = l;
                RenderSettings.skybox = w.skybox;
                RenderSettings.ambientLight = w.bounceLight;
                // Fog is switched on and its mode forced every time, so only colour and density
                // vary by weather.
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = w.fogColor;
                RenderSettings.fogDensity = w.fogDensity;
                UpdateDependentObjects(ts, w);
                // Recorded before the event fires, so listeners and later change checks both see
                // the new pair.
                previousDay = day;
                previousTime = time;
                this.dayTimeEvent.Invoke(day, time);
            }
        }

        void UpdateDayTimeSettingsLerp(float animLength) {
            GetDayTime(false, out int day, out int time);
            if (DayTimeChanged(day, time)) {
                // previousDay and previousTime keep the old slot until the coroutine ends, which
                // is where it takes its starting values from.
                StartCoroutine(UpdateDayTimeSettingsLerpCo(day, time, animLength));
            }
        }

        IEnumerator UpdateDayTimeSettingsLerpCo(int _day, int _time, float animLength) {
            RebuildNamedWeather();

            var pts = days[previousDay].timeSlots[previousTime];
            var pw = namedWeather[pts.weather];
            var ts = days[_day].timeSlots[_time];
            var w = namedWeather[ts.weather];
            var l = GetComponent<Light>();

            // Progress grows with frame time from 0 toward 1; for example, animLength 2 after 0.5
            // elapsed gives 0.25.
            for (float anim = 0; anim < animLength; anim += Time.deltaTime) {
                var animProgress = anim / animLength;

                l.color = Color.Lerp(pw.color, w.color, animProgress);
                l.intensity = Mathf.Lerp(pw.intensity, w.intensity, animProgress);
                l.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(pw.orientation), Quaternion.Euler(w.orientation), animProgress);
                RenderSettings.sun = l;
                // Skyboxes are not blended; the new one is swapped in once progress passes the
                // halfway point.
                RenderSettings.skybox = animProgress > 0.5f ? w.skybox : pw.skybox;
                RenderSettings.ambientLight = Color.Lerp(pw.bounceLight, w.bounceLight, animProgress);
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = Color.Lerp(pw.fogColor, w.fogColor, animProgress);
                RenderSettings.fogDensity = Mathf.Lerp(pw.fogDensity, w.fogDensity, animProgress);
                yield return null;
            }
            // Dependent objects, the recorded pair and the event change only after the blend loop
            // finishes.
            UpdateDependentObjects(ts, w);
            previousDay = _day;
            previousTime = _time;
            this.dayTimeEvent.Invoke(_day, _time);
        }

        /// <summary>
        /// Deactivates every non-null object listed by any slot of any day, or by that slot's
        /// weather, unless it is in the current weather or slot list. It then activates the current
        /// ones, so an object that both an old and a current list name ends up active.
        /// </summary>
        void UpdateDependentObjects(TimeSlots ts, Weather w) {
            RebuildNamedWeather();

            var ew = new HashSet<GameObject>();
            var ets = new HashSet<GameObject>();
            foreach (var t in w.dependentObjects)
                ew.Add(t);
            foreach (var s in ts.dependentObjects)
                ets.Add(s);

            foreach (var d in days) {
                foreach (var t in d.timeSlots) {
                    foreach (var o in namedWeather[t.weather].dependentObjects) {
                        if (o != null && !ew.Contains(o)) {
                            o.SetActive(false);
                        }
                    }
                    foreach (var o in t.dependentObjects) {
                        if (o != null && !ets.Contains(o)) {
                            o.SetActive(false);
                        }
                    }
                }
            }
            foreach (var o in w.dependentObjects) {
                if (o != null)
                    o.SetActive(true);
            }
            foreach (var o in ts.dependentObjects) {
                if (o != null)
                    o.SetActive(true);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if two weather entries share a name.
        /// </summary>
        void RebuildNamedWeather() {
            namedWeather.Clear();
            foreach (var w in weather)
                namedWeather.Add(w.name, w);
        }

        /// <summary>
        /// Clamps into the table, so an out-of-range stored value picks the nearest entry; for
        /// example, currentDay 7 with three days gives day 2. There must be at least one day, and
        /// the chosen day needs at least one slot.
        /// </summary>
        void GetDayTime(bool preview, out int day, out int time) {
            if (preview) {
                day = Mathf.Clamp(previewDay, 0, days.Count - 1);
                time = Mathf.Min(previewTime, days[day].timeSlots.Count - 1);
            }
            else {
                day = Mathf.Clamp(currentDay, 0, days.Count - 1);
                time = Mathf.Clamp(currentTime, 0, days[day].timeSlots.Count - 1);
            }
        }

        bool DayTimeChanged(int day, int time) {
            return day != previousDay || time != previousTime;
        }
    }
}
