/*
 * Types out this object's text one character at a time, then moves to the next scene. After a 3
 * second wait, one character is added every delay seconds. Once the full text shows, a second 3
 * second wait runs. The same end-of-memory check as in GetMemory then picks the train station
 * scene or the main menu.
 */
using UnityEngine;
using TMPro;

public class MemoryTextCrawl : MonoBehaviour
{
    public float delay = .2f;

    bool finished;
    int index;

    float timer;

    TextMeshPro text;
    string finalText = "";
    /// <summary>
    /// Counts down both the wait before typing and, after finished is set, the wait before leaving.
    /// </summary>
    float transitionTimer = 3f;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshPro>();
        finalText = text.text;
        text.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        if(transitionTimer <= 0) {
            if(text.text == finalText) {
                if(!finished) {
                    finished = true;
                    transitionTimer = 3f;
                } else {
                    if(!FileStorage.variables.episodePointEightComplete && FileStorage.variables.playedEmptyDiary && FileStorage.variables.playedProperRhythm && FileStorage.variables.playedMirror && FileStorage.variables.playedForeverNow && FileStorage.variables.playedWaiting) {
                        FileStorage.variables.episodePointEightComplete = true;
                        QuaroRaController.steam.call_achievement("a2_ep1arcade"); //unlock Arcade achievement
                        LevelManager.LoadLevel("C2_TrainStationNight");
                    } else
                        LevelManager.LoadLevel(QuaroRaController.mainMenuScene);
                }
                return;
            }

            // timer starts at 0, so the first character appears as soon as the opening wait ends.
            // The countdown skips the frame it fires on, so each step lasts about delay plus one
            // frame.
            if(timer <= 0) {
                timer = delay;
                index++;
            } else {
                timer -= Time.deltaTime;
            }
            
            // Min keeps Substring inside the string once index passes its length.
            text.text = finalText.Substring(0, Mathf.Min(index, finalText.Length));
        } else {
            transitionTimer -= Time.deltaTime;
        }
    }
}
