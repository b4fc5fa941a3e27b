/*
 * Runs the intermission between songs. On start it offers a break when health is at or below the
 * threshold and continuing when health is above zero; left and right pick one and Interact
 * confirms. Continuing loads the venue for the next setlist entry after a short delay; a break
 * first heals to 100 with the camera moved aside, then clears hype and loads the same way, all on
 * unscaled time.
 */
using FMODUnity;
using Rewired;
using UnityEngine;
using Rhythm;

public class SetlistIntermissionController : MonoBehaviour {
    public SetlistIntermission intermission;
    public SetlistAudience audience;
    public RhythmCamera rhythmCamera;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuSelectEvent;

    [Space]
    public Vector3 rhythmCameraPositionTargetDuringBreak;

    private SetlistProgression progression;
    private float healTime;
    private Vector3 originalRhythmCameraPositionTarget;


    private void Start() {
        progression = QuaroRaController.rhythmProgression as SetlistProgression;

        if(progression != null) {
            // With the default threshold of 70, health 50 offers both options, 80 only continuing
            // and 0 only the break; the break, when present, is listed first.
            if(progression.health <= intermission.maxHitPointsToTakeABreak)
                intermission.eventOptions.Add(SetlistIntermissionEventType.TakeABreak);

            if(progression.health > 0)
                intermission.eventOptions.Add(SetlistIntermissionEventType.ContinueTheShow);
        }

        originalRhythmCameraPositionTarget = rhythmCamera.cameraPositionTarget;
    }

    private void Update() {
        if(intermission.isPlayingEvent) {
            // Event playback needs a setlist progression and waits while a level is preloading.
            if(progression == null || LevelManager.GetPreloadingState() != LevelManager.LoadState.None)
                return;

            if(intermission.shouldLoadNextScene) {
                intermission.timeToLoadNextScene -= Time.unscaledDeltaTime;

                if(intermission.timeToLoadNextScene <= 0) {
                    // Advances the progression to its next entry before reloading the venue.
                    progression.index++;
                    LevelManager.LoadLevel(progression.venueSceneName);
                }
            } else if(intermission.eventOptions[intermission.columnSelected] == SetlistIntermissionEventType.TakeABreak) {
                // Healing accumulates fractional points: at healingSpeed 10 and a 0.02 s frame,
                // 0.2 is added, so health rises by one every fifth frame.
                healTime += intermission.healingSpeed * Time.unscaledDeltaTime;

                while(healTime >= 1 && progression.health < 100) {
                    rhythmCamera.cameraPositionTarget = rhythmCameraPositionTargetDuringBreak;

                    progression.health++;
                    healTime -= 1;
                }

                // Once full, the camera returns, hype is cleared and the venue loads two seconds
                // later through the branch above.
                if(progression.health >= 100) {
                    rhythmCamera.cameraPositionTarget = originalRhythmCameraPositionTarget;

                    progression.health = 100;
                    progression.hype = 0;
                    audience.isInHypeMode = false;
                    intermission.shouldLoadNextScene = true;
                    intermission.timeToLoadNextScene = 2;
                }
            }
        }

        // No menu input is read once an event has started.
        if(!ReInput.isReady || intermission.isPlayingEvent)
            return;

        Player player = ReInput.players.GetPlayer(0);
        byte columnSelected = intermission.columnSelected;
        // Moves are clamped to the options that exist, at most columnCount.
        int optionCount = Mathf.Min(intermission.eventOptions.Count, intermission.columnCount);

        if(player.GetButtonDown("Horizontal") || player.GetButtonDown("Interact Right")) {
            if(columnSelected < optionCount - 1)
                columnSelected++;
        } else if(player.GetNegativeButtonDown("Horizontal") || player.GetButtonDown("Interact Left")) {
            if(columnSelected > 0)
                columnSelected--;
        }

        if(columnSelected != intermission.columnSelected) {
            intermission.columnSelected = columnSelected;
            intermission.shouldUIBeUpdated = true;
            RuntimeManager.PlayOneShot(menuSelectEvent);
        } else if(player.GetButtonDown("Interact")) {
            intermission.isPlayingEvent = true;

            if(intermission.eventOptions[intermission.columnSelected] == SetlistIntermissionEventType.ContinueTheShow) {
                intermission.shouldLoadNextScene = true;
                intermission.timeToLoadNextScene = 0.75f;
            }

            intermission.shouldUIBeUpdated = true;
            RuntimeManager.PlayOneShot(menuAcceptEvent);
        }
    }
}
