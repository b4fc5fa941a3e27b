// Stand-in for the Unity engine: UnityEngine.Video. Nothing is decoded or drawn: a playing VideoPlayer advances
// its time on the engine's unscaled time times playbackSpeed, and at the clip's end raises loopPointReached and
// loops or stops.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        static readonly List<VideoPlayer> playing = new List<VideoPlayer>();
        static bool hooked;

        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        VideoClip videoClip;
        /// Setting a clip starts it over from its beginning.
        public VideoClip clip { get => videoClip; set { videoClip = value; time = 0; } }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        double time;
        public bool isPlaying { get; private set; }

        /// Plays from where it was paused; a clip that had played to its end starts again.
        public void Play()
        {
            if (clip == null || isPlaying) return;
            if (time >= clip.length) time = 0;
            isPlaying = true;
            Hook();
            playing.Add(this);
        }

        public void Pause()
        {
            isPlaying = false;
            playing.RemoveAll(p => ReferenceEquals(p, this));
        }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            StandIn.Host.Updated += Advance;
            StandIn.Host.Resetting += playing.Clear;
        }

        static void Advance()
        {
            foreach (VideoPlayer v in playing.ToArray())
            {
                if (v.destroyed) { playing.RemoveAll(p => ReferenceEquals(p, v)); continue; }
                if (!v.isActiveAndEnabled || v.clip == null) continue;
                v.time += Time.unscaledDeltaTime * v.playbackSpeed;
                if (v.time < v.clip.length) continue;
                if (v.isLooping) v.time %= v.clip.length > 0 ? v.clip.length : 1;
                else
                {
                    v.time = v.clip.length;
                    v.Pause();
                }
                v.loopPointReached?.Invoke(v);
            }
        }
    }

    /// A video clip: its name and length in seconds, as the scene gives them.
    public class VideoClip : Object
    {
        public double length { get; set; }
    }
}
