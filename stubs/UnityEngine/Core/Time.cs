// Stand-in for the Unity engine: Time, simulated and deterministic (advanced only by the host's frames).
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta, fixedStep = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This follows the simulated frames, not the wall clock as Unity's does.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float deltaTime => Engine.inFixedUpdate ? fixedStep : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameLength)
        {
            frameCount++;
            unscaledDelta = frameLength;
            unscaledTime += frameLength;
            scaledDelta = frameLength * timeScale;
            time += scaledDelta;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = scaledDelta = unscaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedStep = 0.02f;
        }
    }
}
