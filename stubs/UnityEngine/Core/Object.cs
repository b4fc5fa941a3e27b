// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
// A destroyed object compares equal to null and converts to false.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        internal readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        /// <summary>
        /// Unity writes the type's full name with its namespace, such as "Cube
        /// (UnityEngine.GameObject)"; this stub writes only the short type name.
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // Unity throws an exception when Destroy is called off the main thread; this stub
            // returns without destroying anything or reporting it.
            if (Environment.CurrentManagedThreadId != Engine.MainThread) return;   // refused off the main thread, as Unity does
            Engine.ScheduleDestroy(obj, t);
        }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneHandle = Engine.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Engine.Find(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static Object FindObjectOfType(Type type) => Engine.Find(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T), false).OfType<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.Find(typeof(T), includeInactive).OfType<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.Find(type, false).ToArray();
    }
}
