// Stand-in for the Unity engine: AudioSource and AudioClip. Nothing is heard: a source stores what is set, and
// once played it counts as playing on the engine's time until its clip's length has passed (or until Stop).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float startTime = float.NegativeInfinity;
        bool stopped = true;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public void Play()
        {
            startTime = Time.time;
            stopped = false;
        }

        public void Stop() => stopped = true;

        public bool isPlaying => !stopped && clip != null && (loop || Time.time - startTime < clip.length);
    }

    /// An audio clip: its name and length in seconds, as the scene gives them.
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
