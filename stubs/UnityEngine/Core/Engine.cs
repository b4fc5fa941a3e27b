// Stand-in for the Unity engine: the player loop (object registry, lifecycle messages, frames, scene loads).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal enum Phase { Fixed, Update, EndOfFrame }
        internal const int DontDestroyScene = -1;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static List<MonoBehaviour> deferred;    // components added while a scene is composed
        internal static int CurrentSceneHandle;
        internal static bool inFixedUpdate;
        /// The thread that runs the frames and loads the scenes (a finalizer runs on another).
        internal static int MainThread;

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour target; internal readonly string method;
            internal float time; internal readonly float repeat;
            internal Invocation(MonoBehaviour target, string method, float time, float repeat)
            { this.target = target; this.method = method; this.time = time; this.repeat = repeat; }
        }

        internal static IEnumerable<GameObject> Live() => gameObjects.Where(g => !g.destroyed).ToArray();

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (GameObject g in Live())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (deferred != null) deferred.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.transform is RectTransform rt) return rt;
            Transform old = go.transform;
            rt = new RectTransform { gameObject = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            Transform parent = old.parent;
            int index = old.GetSiblingIndex();
            foreach (Transform child in old.children.ToArray()) child.SetParent(rt, false);
            old.SetParent(null, false);
            if (parent != null) { rt.SetParent(parent, false); rt.SetSiblingIndex(index); }
            go.components[go.components.IndexOf(old)] = rt;
            go.transform = rt;
            old.destroyed = true;
            return rt;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Messages.Call(mb, "Awake"); }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.everEnabled = true; Messages.Call(mb, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            if (deferred != null) return;
            foreach (GameObject g in go.SelfAndDescendants(false).ToArray())
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.destroyed && g.activeInHierarchy) Wake(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in ActiveSubtree(go).ToArray())
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    foreach (var co in coroutines) if (co.owner == mb) co.done = true;
                    if (mb.awoken && mb.enabled && !mb.destroyed) Messages.Call(mb, "OnDisable");
                }
        }

        static IEnumerable<GameObject> ActiveSubtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (GameObject g in ActiveSubtree(child.gameObject)) yield return g;
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (deferred != null && !mb.awoken) return;
            if (mb.enabled) Wake(mb);
            else if (mb.awoken) Messages.Call(mb, "OnDisable");
        }

        internal static void DestroyBehaviour(MonoBehaviour mb)
        {
            if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
            if (mb.awoken) Messages.Call(mb, "OnDestroy");
            behaviours.Remove(mb);
            foreach (var co in coroutines) if (co.owner == mb) co.done = true;
            invokes.RemoveAll(i => i.target == mb);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f) pendingDestroy.Add((obj, -1f));
            else pendingDestroy.Add((obj, Time.time + delay));
        }

        /// Runs a scene's composing code; the components it adds wake (Awake, OnEnable) once it is done, as in a loaded scene.
        internal static void Compose(Action compose, int sceneHandle)
        {
            int previous = CurrentSceneHandle;
            CurrentSceneHandle = sceneHandle;
            MainThread = Environment.CurrentManagedThreadId;
            List<MonoBehaviour> outer = deferred;   // an Instantiate inside composing code nests
            deferred = new List<MonoBehaviour>();
            try { compose?.Invoke(); }
            finally
            {
                var woken = deferred;
                deferred = outer;
                CurrentSceneHandle = previous;
                foreach (MonoBehaviour mb in woken.OrderBy(b => b.executionOrder))
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
            }
        }

        static IEnumerable<MonoBehaviour> Running()
            => behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy)
                         .OrderBy(b => b.executionOrder).ThenBy(b => b.creation).ToArray();

        static void StartPending()
        {
            foreach (MonoBehaviour mb in Running())
                if (!mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Messages.Call(mb, "Start");
                }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in Running())
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Call(mb, message);
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.Ready(phase)) co.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Frame(float frameLength)
        {
            MainThread = Environment.CurrentManagedThreadId;
            Time.BeginFrame(frameLength);
            StartPending();
            while (Time.timeScale > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                inFixedUpdate = true;
                try
                {
                    CallAll("FixedUpdate");
                    StandIn.Host.RaiseFixedStepped();
                    ResumeCoroutines(Phase.Fixed);
                }
                finally { inFixedUpdate = false; }
                Input.FixedStepDone();
            }
            StartPending();
            CallAll("Update");
            ResumeCoroutines(Phase.Update);
            RunInvokes();
            StandIn.Host.RaiseUpdated();
            CallAll("LateUpdate");
            SceneManager.ProcessLoads();
            ResumeCoroutines(Phase.EndOfFrame);
            StandIn.Host.RaiseFrameEnded();
            // Objects passed to Destroy are removed only here, after the end-of-frame coroutines.
            // Unity removes them after the Update loop and before rendering, which is ahead of
            // WaitForEndOfFrame.
            DestroyPending();
            Input.EndFrame();
        }

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (Time.time < inv.time || !invokes.Contains(inv)) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat; else invokes.Remove(inv);
                if (!inv.target.destroyed && inv.target.gameObject.activeInHierarchy) Messages.Call(inv.target, inv.method);
            }
        }

        static void DestroyPending()
        {
            var due = pendingDestroy.Where(p => p.time < 0f || Time.time >= p.time).ToArray();
            pendingDestroy.RemoveAll(p => due.Contains(p));
            foreach (var (obj, _) in due) if (!obj.destroyed) obj.DestroyNow();
        }

        /// Destroys every object not kept by DontDestroyOnLoad (a single-mode scene load).
        internal static void UnloadScenes(Func<GameObject, bool> which)
        {
            foreach (GameObject g in Live().Where(g => g.transform.parent == null && which(g)).ToArray())
                if (!g.destroyed) g.DestroyNow();
        }

        internal static void Reset()
        {
            foreach (GameObject g in Live().Where(g => g.transform.parent == null).ToArray()) if (!g.destroyed) g.DestroyNow();
            gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            deferred = null;
            CurrentSceneHandle = 0;
        }
    }
}
