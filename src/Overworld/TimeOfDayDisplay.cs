/*
 * Shows the current time slot as a label, first from the stored time when the component is enabled
 * and then from each pair the day/night system raises.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

namespace Overworld{
    public class TimeOfDayDisplay : MonoBehaviour
    {
        public TextMeshPro text;

        /// <summary>
        /// Found in Awake, which runs before OnEnable, so the subscription has an event to join; a
        /// scene without a DayNightSystem fails in Awake.
        /// </summary>
        private DayTimeEvent dayTimeEvent;

        private void Awake()
        {
            dayTimeEvent = FindObjectOfType<DayNightSystem>().dayTimeEvent;
        }

        private void OnEnable()
        {
            // Shown before subscribing, so the label is correct even if no change happens while
            // enabled.
            UpdateText(FileStorage.variables.currentDay, FileStorage.variables.currentTime);
            dayTimeEvent.AddListener(UpdateText);
        }

        private void OnDisable()
        {
            dayTimeEvent.RemoveListener(UpdateText);
        }

        /// <summary>
        /// Only time is used: slots 0 to 4 have their own labels, and any other value shows LATE
        /// NIGHT.
        /// </summary>
        private void UpdateText(int day, int time){
            switch(time){
                case 0:
                    text.text = "MORNING";
                    break;
                case 1:
                    text.text = "MID-DAY";
                    break;
                case 2:
                    text.text = "AFTERNOON";
                    break;
                case 3:
                    text.text = "SUNSET";
                    break;
                case 4:
                    text.text = "EVENING";
                    break;
                default:
                    text.text = "LATE NIGHT";
                    break;
            }
        }
        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
