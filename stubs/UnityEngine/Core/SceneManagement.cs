// Stand-in for the Unity engine: UnityEngine.SceneManagement. A scene is the code the host registered
// under its name; loading one destroys what DontDestroyOnLoad did not keep and runs that code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handleValue;
        internal Scene(int handle) { handleValue = handle; }
        public string name => SceneManager.NameOf(handleValue);
        public bool isLoaded => SceneManager.loaded.ContainsKey(handleValue);
        /// <summary>
        /// A default Scene has handle 0, which counts as loaded and valid until the first Single
        /// load removes it; in Unity a default Scene is never valid.
        /// </summary>
        public bool IsValid() => isLoaded;
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> loaded = new Dictionary<int, string> { [0] = "" };
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op, int frames)> pending = new List<(string, LoadSceneMode, AsyncOperation, int)>();
        static int activeHandle, nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static string NameOf(int handle) => handle == Engine.DontDestroyScene ? "DontDestroyOnLoad" : loaded.TryGetValue(handle, out var n) ? n : null;
        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static Scene GetSceneByName(string name)
        {
            foreach (var p in loaded) if (p.Value == name) return new Scene(p.Key);
            return new Scene(-2);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op, 0));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        /// <summary>
        /// The unload happens at once and the operation is already complete when it is returned; in
        /// Unity the unload finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            int h = scene.handleValue;
            if (loaded.ContainsKey(h))
            {
                Engine.UnloadScenes(g => g.sceneHandle == h);
                loaded.Remove(h);
            }
            op.Complete();
            return op;
        }

        /// At the end of each frame an async load reaches 0.9, then waits for allowSceneActivation.
        internal static void ProcessLoads()
        {
            for (int i = 0; i < pending.Count; i++)
            {
                var (name, mode, op, frames) = pending[i];
                if (op != null && frames == 0) { op.progress = 0.9f; pending[i] = (name, mode, op, 1); continue; }
                if (op != null && !op.allowSceneActivation) continue;
                pending.RemoveAt(i--);
                LoadNow(name, mode);
                op?.Complete();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in loaded.Keys.ToArray())
                {
                    Engine.UnloadScenes(g => g.sceneHandle == h);
                    loaded.Remove(h);
                }
            }
            int handle = nextHandle++;
            loaded[handle] = name;
            if (mode == LoadSceneMode.Single)
            {
                activeHandle = handle;
                Engine.CurrentSceneHandle = handle;
            }
            Action compose = StandIn.Host.SceneCode(name);
            if (compose == null) Debug.LogWarning($"Scene '{name}' has no code registered: it loads empty.");
            Engine.Compose(compose, handle);
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.Clear();
            loaded[0] = "";
            activeHandle = 0;
            Engine.CurrentSceneHandle = 0;
        }
    }
}
