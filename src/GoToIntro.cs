/*
 * Plays a song preview once after a five-second unscaled wait. When Interact is pressed, it stops
 * the preview, grants an achievement and loads the main menu. The FMOD instance is stopped with
 * fade-out and released whenever it is replaced, stopped, or the object is destroyed.
 */
using UnityEngine;
using Rewired;
using FMODUnity;
using Rhythm;

public class GoToIntro : MonoBehaviour
{
    private Rewired.Player rewired;

    public EventReference songPreviewEvent;
    FMOD.Studio.EventInstance songPreviewInstance;
    private float waitForVideo = 5;

    // Start is called before the first frame update
    void Start()
    {
        rewired = ReInput.players.GetPlayer(0);
    }

    void Update()
    {
        if (waitForVideo > 0)
        {
            waitForVideo -= Time.unscaledDeltaTime;
        }
        else if (waitForVideo > -5)
        {
            PlaySongPreview();
            waitForVideo = -100;
        }

        if (rewired.GetButtonDown("Interact"))
        {
            StopSongPreview();

            QuaroRaController.steam.call_achievement("a0_start");

            LevelManager.LoadLevel(QuaroRaController.mainMenuScene, 0, true, false);
        }
    }

    // called on scene reload in dev mode - seems to fix doover in intro
    private void OnDestroy()
    {
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }
    }

    private void PlaySongPreview(string audioPath)
    {
        // Any earlier instance is stopped and released first, so two previews from this component
        // never overlap.
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }

        // create song preview instance
        songPreviewInstance = RuntimeManager.CreateInstance(songPreviewEvent);
        // The instance is prepared from the table source with the given name before it starts at
        // normal pitch.
        RhythmTracker.PrepareInstance(songPreviewInstance, PlaySource.FromTable, audioPath);
        songPreviewInstance.setPitch(1.0f);
        songPreviewInstance.start();
    }

    public void PlaySongPreview()
    {
        PlaySongPreview("EMPTY DIARY");
    }

    public void StopSongPreview()
    {
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }
    }
}
