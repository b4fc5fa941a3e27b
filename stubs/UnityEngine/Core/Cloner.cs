// Stand-in for the Unity engine: Instantiate copies a whole hierarchy with its components' field values,
// pointing references inside the copy at the copy; the copy wakes (Awake, OnEnable) once it is whole.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is GameObject || original is Component)
            {
                GameObject source = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                GameObject copy = null;
                Engine.Compose(() =>
                {
                    copy = Structure(source, map);
                    copy.name = source.name + "(Clone)";
                    foreach (var pair in map.ToArray())
                        if (pair.Key is Component c && !(c is Transform)) SerializedFields.CopyFields(c, pair.Value, map);
                    Transform t = copy.transform;
                    if (parent != null) t.SetParent(parent, worldPositionStays);
                    if (position.HasValue) t.position = position.Value;
                    if (rotation.HasValue) t.rotation = rotation.Value;
                }, Engine.CurrentSceneHandle);
                return original is GameObject ? copy : map[original];
            }
            // A null original fails here with a NullReferenceException, whereas Unity's
            // Instantiate throws an ArgumentException for a null original.
            Type type = original.GetType();
            Object clone = (Object)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type));
            SerializedFields.CopyFields(original, clone, new Dictionary<Object, Object>());
            clone.SetName(original.name + "(Clone)");
            if (clone is ScriptableObject so) { Messages.CallOnAsset(so, "Awake"); Messages.CallOnAsset(so, "OnEnable"); }
            return clone;
        }

        static GameObject Structure(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                layer = source.layer,
            };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rt) SerializedFields.CopyFields(rt, copy.transform, map);
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var added = (Component)Activator.CreateInstance(c.GetType(), true);
                added.gameObject = copy;
                copy.components.Add(added);
                Engine.ComponentAdded(added);
                map[c] = added;
                if (c is Behaviour b) ((Behaviour)added).enabled = b.enabled;
            }
            foreach (Transform child in source.transform.children.ToArray())
                Structure(child.gameObject, map).transform.SetParent(copy.transform, false);
            copy.SetActive(source.activeSelf);
            return copy;
        }
    }
}
