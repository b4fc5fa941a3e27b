/*
 * Plays a scene's background music through FMODEventController, which then tracks its beats for
 * the rest of the scene; the previous music fades out as this fades in. It starts the music after
 * the scene's FMODEventController has reset the shared beat info in its own Start, hence the
 * execution order. A level without one of these has the music paused by LevelManager; leaving to
 * the main menu stops it.
 */
using FMODUnity;
using UnityEngine;

namespace Audio
{
    [DefaultExecutionOrder(1)]
    public class BackgroundMusicController : MonoBehaviour
    {
        public EventReference music;

        /// <summary>
        /// Fade length in seconds, FMODEventController's default.
        /// </summary>
        const float fadeLength = 2f;

        void Start()
        {
            FMODEventController.Play(music, fadeLength);
        }

        public static void Pause()
        {
            FMODEventController.Pause(fadeLength);
        }

        public static void Stop(bool fade)
        {
            FMODEventController.Stop(fade ? fadeLength : 0f);
        }
    }
}
