// Stand-in for the Unity engine: GameObject, a named, tagged, activatable holder of components.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool active = true;
        string objectName;

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        internal override string GetName() => objectName;
        internal override void SetName(string value) => objectName = value;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            objectName = name;
            sceneHandle = Engine.CurrentSceneHandle;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.gameObjects.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform)) return Engine.MakeRectTransform(this);
            // [DisallowMultipleComponent] is not checked, so a second such component is added;
            // Unity refuses it and returns null. An abstract or non-Component type also throws
            // here, while Unity logs an error and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            SerializedFields.FillDefaults(c);
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // The object called on is always searched; below it, inactive objects only when asked for.
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive))
                        yield return g;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) received |= Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            // Every object is sent the message with DontRequireReceiver, so RequireReceiver never
            // logs here; Unity logs an error when no component in the hierarchy picks the message
            // up.
            foreach (GameObject g in SelfAndDescendants(false).ToArray())
                g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in Engine.Live().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.Live().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined just finds nothing and gives null in this stub, unlike Unity,
        /// which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            if (activeInHierarchy) Engine.Deactivate(this);
            active = false;
            foreach (var c in components.ToArray()) c.DestroyNow();
            transform.SetParent(null, false);
            destroyed = true;
            Engine.gameObjects.Remove(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public virtual Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal override string GetName() => gameObject.name;
        internal override void SetName(string value) => gameObject.name = value;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, null, options);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) Engine.DestroyBehaviour(mb);
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy) Engine.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
    }
}
