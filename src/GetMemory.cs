/*
 * Picks which memory object to show after an arcade song and then moves on to the next scene.
 * Start compares the current progression's song name with five titles. It activates the matching
 * memory only if that memory's played flag in FileStorage is unset. A failed run, or any other
 * case, sets skip instead, which LateUpdate turns into a single call to GoToNextScene.
 * GoToNextScene returns to the arcade stage scene during the opening. Otherwise it completes the
 * episode once all five flags are set, or goes to the main menu.
 */
using UnityEngine;
using FMODUnity;

public class GetMemory : MonoBehaviour {

    [Header("Speakers")]
    public GameObject beat;
    [Header("Memories")]
    public GameObject emptyDiary;
    public GameObject properRhythm;
    public GameObject mirror;
    public GameObject foreverNow;
    public GameObject waiting;
    public GameObject noiszTrue;
    public GameObject noiszDoneInLove;
    private bool skip;
    /// <summary>
    /// When true, memories are shown without setting their played flags, and GoToNextScene always
    /// loads the arcade stage scene.
    /// </summary>
    public bool opening = true;

    private void Start() {
        QuaroRaController.canPause = false;
        // A failed previous run shows no memory; the flag is cleared here so it affects only this
        // one entry into the scene.
        if (QuaroRaController.prevFail) {
            QuaroRaController.prevFail = false;
            skip = true;
        } else if (QuaroRaController.rhythmProgression.GetSongName() == "EMPTY DIARY" && !FileStorage.variables.playedEmptyDiary) {
            emptyDiary.SetActive(true);
            // Played flags are recorded only outside the opening, so a memory shown in the opening
            // can still appear later.
            if(!opening) FileStorage.variables.playedEmptyDiary = true;
        } else if (QuaroRaController.rhythmProgression.GetSongName() == "PROPERRHYTHM" && !FileStorage.variables.playedProperRhythm) {
            properRhythm.SetActive(true);
            if(!opening) FileStorage.variables.playedProperRhythm = true;
        } else if (QuaroRaController.rhythmProgression.GetSongName() == "Mirror" && !FileStorage.variables.playedMirror) {
            mirror.SetActive(true);
            if(!opening) FileStorage.variables.playedMirror = true;
        } else if (QuaroRaController.rhythmProgression.GetSongName() == "FOREVER NOW" && !FileStorage.variables.playedForeverNow) {
            foreverNow.SetActive(true);
            if(!opening) FileStorage.variables.playedForeverNow = true;
        } else if (QuaroRaController.rhythmProgression.GetSongName() == "Waiting" && !FileStorage.variables.playedWaiting) {
            waiting.SetActive(true);
            if(!opening) FileStorage.variables.playedWaiting = true;
        } else {
            skip = true;
        }
    }

    /// <summary>
    /// Hides the beat object if one was assigned; an unset reference is ignored.
    /// </summary>
    private void DeactivateBeat() {
        if (beat != null) {
            beat.SetActive(false);
        }
    }

    void LateUpdate() {
        // Cleared before loading so the scene change is requested once, even if another LateUpdate
        // runs before the new scene takes over.
        if (skip) {
            skip = false;
            GoToNextScene();
        }
    }

    public void GoToNextScene() {
        if(opening) {
            LevelManager.LoadLevel((QuaroRaController.rhythmProgression as Rhythm.ArcadeProgression).stageScene);
        } else if(!FileStorage.variables.episodePointEightComplete && FileStorage.variables.playedEmptyDiary && FileStorage.variables.playedProperRhythm && FileStorage.variables.playedMirror && FileStorage.variables.playedForeverNow && FileStorage.variables.playedWaiting) {
            FileStorage.variables.episodePointEightComplete = true;
            QuaroRaController.steam.call_achievement("a2_ep1arcade"); //unlock Arcade achievement
            LevelManager.LoadLevel("C2_TrainStationNight");
        } else
            LevelManager.LoadLevel(QuaroRaController.mainMenuScene);
    }
}
