/*
 * Runs a day-transition screen. On Start it stores the target scene and shows the current day and
 * time period in prevDay. It then advances the saved day, resets the time period, shows the new
 * values in nextDay and plays a one-shot FMOD sound. LoadNextScene then loads sceneToLoad at
 * spawnpoint.
 */
using FMODUnity;
using Minigames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WakeUpController : MonoBehaviour
{
	[Header("Loading")]
    [SerializeField] public string sceneToLoad;
    public int spawnpoint;
    public bool useTransition;
    
    [Header("Audio")]
    [SerializeField] public EventReference sound;

    public TextMeshPro prevDay, nextDay;

    // Start is called before the first frame update
    void Start()
    {
    	FileStorage.variables.currentScene = sceneToLoad;
    	prevDay.text = ConstructDayTimeString(FileStorage.variables.currentDay, FileStorage.variables.currentTime);

    	FileStorage.variables.currentDay += 1;
    	// A time index above 4 (in timeMap, index 5, LATE NIGHT) starts the next day at MIDDAY;
    	// any earlier period starts it at MORNING.
    	if (FileStorage.variables.currentTime > 4) {
    		FileStorage.variables.currentTime = 1;
    	} else {
    		FileStorage.variables.currentTime = 0;
    	}
    	nextDay.text = ConstructDayTimeString(FileStorage.variables.currentDay, FileStorage.variables.currentTime);
    	
    	RuntimeManager.PlayOneShot(sound);
    }


    private string[] onesMap = new string[] {"ZERO", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN", "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN"};
    private string[] tensMap = new string[] {"ZERO", "TEN", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY"};
    private string[] timeMap = new string[] {"MORNING", "MIDDAY", "AFTERNOON", "SUNSET", "EVENING", "LATE NIGHT"};

    private string ConstructDayTimeString(int day, int time) {
    	//misread this; Games have 0-1 conventions, but for Day we'd prefer 1-2.
    	day+=1;

    	// Numbers under 20 come straight from onesMap; larger ones join a tens word and a ones
    	// word. For example, stored day 22 shows as TWENTY THREE, and stored 29 shows as THIRTY.
    	string daysString = day < 20 ? onesMap[day] : (day % 10 > 0 ? tensMap[day / 10] + " " + onesMap[day % 10] : tensMap[day / 10]);
    	
    	// Time indices outside 0 to 5 clamp to the nearest end of timeMap.
    	string timeString = timeMap[Mathf.Clamp(time, 0, 5)];
    	// The size tag is TextMeshPro rich text, drawing the time period line at 40 percent size
    	// under the day.
    	return "DAY " + daysString + "\n<size=40%>" + timeString;
    }

    public void LoadNextScene() {
    	LevelManager.LoadLevelStory(sceneToLoad, spawnpoint, -1, useTransition);
    }
}
