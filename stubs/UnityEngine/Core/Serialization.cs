// Stand-in for the Unity engine: the serialization rules shared by scenes, Instantiate and JsonUtility
// (public and [SerializeField] fields of serializable types; strings start as "", events, lists and
// [Serializable] classes as empty ones, as a scene would give them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> all = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform) };

        static IEnumerable<FieldInfo> Declared(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// The fields Unity would serialize.
        internal static FieldInfo[] Fields(Type type)
        {
            if (serialized.TryGetValue(type, out var fields)) return fields;
            fields = Declared(type).Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType)).ToArray();
            return serialized[type] = fields;
        }

        /// The fields a copy takes: Unity's for the game's types, every field for the stand-ins' own.
        static FieldInfo[] CopiedFields(Type type)
        {
            if (type.Assembly != engine) return Fields(type);
            if (all.TryGetValue(type, out var fields)) return fields;
            return all[type] = Declared(type).Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType)).ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            // Nested lists and jagged arrays pass this check, because only the element type is
            // tested; Unity does not serialize a list or array whose elements are themselves lists
            // or arrays.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(UnityEventBase).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && !typeof(UnityEventBase).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == engine && t.IsValueType;
        }

        static object New(Type t)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// Gives unset serialized fields what a scene would: "" for strings, empty events, arrays, lists and classes.
        internal static void FillDefaults(object obj, int depth = 0)
        {
            // Filling stops past nesting depth 6; Unity's serializer follows nested classes down
            // to 10 levels.
            if (obj == null || depth > 6) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsAbstract) continue;
                    else v = New(t);
                    f.SetValue(obj, v);
                }
                if (!t.IsArray && t != typeof(string) && !(v is IList)) FillDefaults(v, depth + 1);
            }
        }

        /// Copies one object's fields into another, pointing references found in the map at their copies.
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        internal static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                // A copied event starts with no listeners, so listeners set on the original are
                // lost; Unity's Instantiate copies an event's persistent listeners to the clone.
                case UnityEventBase e: return New(e.GetType());
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 8) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (v is IDictionary dict && t.IsGenericType) return Activator.CreateInstance(t, dict);
            if (t.IsValueType && t.Assembly != engine && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            if (!t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != engine) return v;
            object clone = t.IsValueType ? Activator.CreateInstance(t) : New(t);
            CopyFields(v, clone, map, depth + 1);
            return clone;
        }
    }
}
