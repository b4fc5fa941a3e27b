/*
 * Keeps a VideoPlayer in step with the song: it scales playback speed by time scale and song
 * pitch, plays while a beatmap is playing the song or after the song ends, and pauses for good
 * once the video reaches its end. Awake fetches the player, which Unity runs before OnEnable
 * subscribes to its end event.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Video;

namespace Rhythm
{
    public class VideoSync : MonoBehaviour
    {
        public RhythmController controller;
        
        VideoPlayer video;
        public bool slowdownForSongEnd;
        private bool reachedEnd;
        void OnEnable()
        {
            video.loopPointReached += LoopPoint;
        }
        private void OnDisable()
        {
            video.loopPointReached -= LoopPoint;
        }
    
        void Awake()
        {
            reachedEnd = false;
            video = GetComponent<VideoPlayer>();
        }
        
        void Update()
        {
            if (reachedEnd)
            {
                video.Pause();
                return;
            }
            // After the song ends the speed keeps its last value unless slowdownForSongEnd keeps
            // it following time scale and pitch.
            if (!controller.song.over || slowdownForSongEnd)
            {
                video.playbackSpeed = Time.timeScale * controller.songTracker.Pitch;
            }
            // && binds tighter than ||, so this reads as (beatmap playing and song playing) or
            // song over; reachedEnd is false here because of the early return.
            if (QuaroRaController.isPlayingBeatmap && controller.song.isPlaying || (controller.song.over && !reachedEnd))
            {
                video.Play();
            } else
            {
                video.Pause();
            }
        }

        void LoopPoint(VideoPlayer vp)
        {
            // From then on Update keeps the video paused.
            reachedEnd = true;
        }
    }
}
