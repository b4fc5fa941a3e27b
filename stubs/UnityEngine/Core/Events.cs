// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with 0 to 3 arguments, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// List.Remove drops only the first matching entry, while Unity's RemoveListener removes
        /// every runtime listener with the same target and method.
        /// </summary>
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        /// <summary>
        /// Only listeners added in code are called; Unity's UnityEvent also calls persistent
        /// listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in listeners.ToArray()) d(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> d in listeners.ToArray()) d(arg0, arg1, arg2); }
    }
}
