// Stand-in for Unity's serialization rules (Unity engine): which fields are serialized, deep copies for Instantiate,
// non-null defaults for serialized fields. Engine-private.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Serialized
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields of a type, base classes first (engine base classes excluded).
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var r)) return r;
            var chain = new List<Type>();
            for (var c = type; c != null && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject) && c != typeof(Object)
                 && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                chain.Insert(0, c);
            var list = new List<FieldInfo>();
            foreach (var c in chain)
                foreach (var f in c.GetFields(Declared))
                    if (IsSerialized(f)) list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsDefined(typeof(SerializeReference))) return !f.FieldType.IsValueType;
            bool engineStruct = f.DeclaringType.IsValueType && f.DeclaringType.Namespace == "UnityEngine";
            return (f.IsPublic || engineStruct || f.IsDefined(typeof(SerializeField))) && CanSerialize(f.FieldType);
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static Type ElementOf(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        internal static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray && t.GetArrayRank() != 1) return false;
            var e = ElementOf(t);
            if (e != null) return ElementOf(e) == null && CanSerialize(e);
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)
                || typeof(IDictionary).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
            return (t.IsValueType && t.Namespace == "UnityEngine") || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(Declared, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
        }

        // Deep copy of a value: engine objects remapped through map (shared when not in it), lists, arrays and
        // [Serializable] values copied, anything else shared.
        internal static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                {
                    var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
                    return r;
                }
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
            if (IsList(t) || v is IDictionary)
            {
                var r = Activator.CreateInstance(t);
                if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)r)[e.Key] = Copy(e.Value, map);
                else foreach (var x in (IList)v) ((IList)r).Add(Copy(x, map));
                return r;
            }
            if (!CanSerialize(t)) return v;
            var n = New(t);
            CopyObject(v, n, map);
            return n;
        }

        internal static void CopyObject(object src, object dst, Dictionary<Object, Object> map)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        internal static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledField = sb.enabledField;
            if (src is Transform st) { ((Transform)dst).CopyPose(st); CopyAll(src, dst, map, typeof(Transform)); }
            else if (src is MonoBehaviour) CopyObject(src, dst, map);
            else CopyAll(src, dst, map, src is Behaviour ? typeof(Behaviour) : typeof(Component));
        }

        // Built-in components (stand-ins): every writable field below the engine base class.
        static void CopyAll(object src, object dst, Dictionary<Object, Object> map, Type stop)
        {
            for (var c = src.GetType(); c != null && c != stop; c = c.BaseType)
                foreach (var f in c.GetFields(Declared))
                    if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        // Serialized fields are never null in Unity: empty strings, lists, arrays and fresh [Serializable] values.
        internal static void FillNulls(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || f.IsDefined(typeof(SerializeReference)) || t.IsPrimitive || t.IsEnum) continue;
                var v = f.GetValue(o);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else v = New(t);
                    f.SetValue(o, v);
                }
                if (ElementOf(t) == null && t != typeof(string) && !(t.IsValueType && t.Namespace == "UnityEngine"))
                {
                    FillNulls(v, depth + 1);
                    if (t.IsValueType) f.SetValue(o, v);
                }
            }
        }
    }
}
