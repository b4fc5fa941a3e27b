// The stand-in's own host driver (not Unity API): plays Unity's part for a console program or a test.
// It registers the code that composes each scene by name, loads scenes, runs frames and feeds input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// Length of one frame in unscaled seconds.
        public static float FrameLength = 1f / 60f;
        /// Set by Application.Quit: the host's run ends.
        public static bool QuitRequested { get; internal set; }

        /// After each FixedUpdate pass (physics triggers, character motor).
        public static event Action FixedStepped;
        /// After all Update calls and coroutines, before LateUpdate (tweens, audio timelines, camera blends).
        public static event Action Updated;
        /// After LateUpdate and end-of-frame work.
        public static event Action FrameEnded;
        /// When Reset clears the engine: stand-ins drop their static state.
        public static event Action Resetting;
        /// When Debug.LogException logs an exception (a script's message or coroutine threw).
        public static event Action<Exception> ExceptionLogged;

        public static void RegisterScene(string name, Action compose)
        {
            scenes[name] = compose;
        }
        internal static Action SceneCode(string name) => scenes.TryGetValue(name, out var a) ? a : null;

        /// Loads a scene at once (single mode), as the player does with the first scene; the first load runs
        /// the [RuntimeInitializeOnLoadMethod] methods before (BeforeSceneLoad) and after it.
        public static void Load(string scene)
        {
            bool first = !initialised;
            initialised = true;
            if (first) RunInitialisers(Assembly.GetCallingAssembly(), RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadNow(scene, LoadSceneMode.Single);
            if (first) RunInitialisers(Assembly.GetCallingAssembly(), RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static bool initialised;
        static void RunInitialisers(Assembly host, RuntimeInitializeLoadType when)
        {
            foreach (AssemblyName name in host.GetReferencedAssemblies()) Assembly.Load(name);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == typeof(Host).Assembly.GetName().Name)) continue;
                foreach (Type type in assembly.GetTypes())
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && a.loadType == when) m.Invoke(null, null);
            }
        }
        public static void Step() => Engine.Frame(FrameLength);
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameLength);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static void PressKey(KeyCode key) => Input.SetKey(key, true);
        public static void ReleaseKey(KeyCode key) => Input.SetKey(key, false);
        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);

        /// Destroys every object and clears the engine's state (tests start from here).
        public static void Reset()
        {
            Engine.Reset();
            Resetting?.Invoke();
            Input.Clear();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            QuitRequested = false;
        }

        internal static void RaiseFixedStepped() => FixedStepped?.Invoke();
        internal static void RaiseUpdated() => Updated?.Invoke();
        internal static void RaiseFrameEnded() => FrameEnded?.Invoke();
        internal static void RaiseExceptionLogged(Exception exception) => ExceptionLogged?.Invoke(exception);
    }
}
