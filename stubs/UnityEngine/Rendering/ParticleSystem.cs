// Stand-in for the Unity engine: ParticleSystem. No particles are simulated; the system keeps its playing
// state on the engine's scaled time: Play starts it (and the systems below it), a system that does not
// loop stops by itself once its duration and the last particles' lifetime have passed, Stop ends it.
// A system set to play on awake starts the first time it is looked at while its object is active.
using System.Linq;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        float duration = 5f;
        bool looping = true;
        bool playOnAwake = true;
        float startLifetime = 5f;
        float simulationSpeed = 1f;

        bool everPlayed;
        bool playing;
        bool paused;
        float startTime;

        public uint randomSeed { get; set; }

        public MainModule main => new MainModule(this);

        public bool isPlaying
        {
            get
            {
                WakeIfNeeded();
                if (!playing || paused) return false;
                if (!looping && (Time.time - startTime) * simulationSpeed >= duration + startLifetime) playing = false;
                return playing;
            }
        }
        public bool isPaused => paused;

        void WakeIfNeeded()
        {
            if (everPlayed || !playOnAwake || gameObject == null || !gameObject.activeInHierarchy) return;
            Begin();
        }

        void Begin()
        {
            everPlayed = true;
            if (!paused) startTime = Time.time;
            playing = true;
            paused = false;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.Begin();
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.everPlayed = true; ps.playing = false; ps.paused = false; }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) if (ps.playing) { ps.everPlayed = true; ps.paused = true; }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }

        ParticleSystem[] Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// The main module: a view on its system's settings, as in Unity (setting through a copy changes the system).
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.looping; set => system.looping = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value.constant; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
        }

        /// A value that may vary; only its constant form is kept here.
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
