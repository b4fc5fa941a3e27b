// Stand-in for the Unity engine: MonoBehaviour (messages by name, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, everEnabled;
        internal readonly int executionOrder;
        internal readonly long creation = ++creationCounter;
        static long creationCounter;

        public MonoBehaviour()
        {
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(GetType(), typeof(DefaultExecutionOrder), true);
            executionOrder = attr?.order ?? 0;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }
        /// <summary>
        /// Only a parameterless method is looked up, and when none is found the Invoke call on null
        /// throws, while Unity logs that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName, 0).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.coroutines) if (co.owner == this && co.Contains(routine)) co.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines) if (co.owner == this) co.done = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation(this, methodName, Time.time + time, -1f));
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.target == this && i.method == methodName);
        public bool IsInvoking() => Engine.invokes.Any(i => i.target == this);
    }

    /// Calls the engine's messages (Awake, Update, OnTriggerEnter...) by name, public or private, on base classes too.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            if (cache.TryGetValue((type, name, args), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
            return cache[(type, name, args)] = m;
        }

        /// Awake / OnEnable of a ScriptableObject when it is created or loaded.
        internal static void CallOnAsset(ScriptableObject so, string name)
        {
            MethodInfo m = Find(so.GetType(), name, 0);
            try { m?.Invoke(so, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        /// Calls a parameterless message; an IEnumerator result runs as a coroutine.
        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m != null) Run(mb, m, null);
        }

        /// Calls a message with one argument (or none, where the receiver takes none).
        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = Find(mb.GetType(), name, 1);
            if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Run(mb, m, new[] { value });
                return true;
            }
            m = Find(mb.GetType(), name, 0);
            if (m == null) return false;
            Run(mb, m, null);
            return true;
        }

        static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
    }
}
