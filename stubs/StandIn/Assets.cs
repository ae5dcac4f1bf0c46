// Stand-in for the Unity editor's asset side (host side): prefabs, ScriptableObject assets, inspector values, Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Assets
    {
        internal static readonly List<(string path, Object asset)> Resources = new List<(string, Object)>();

        // A prefab: in no scene, gets no messages. Parent children to it before adding their components.
        public static GameObject Prefab(string name)
        {
            var go = GameObject.Make(name, null, typeof(Transform));
            Engine.Objects.Add(go);
            return go;
        }

        public static T Create<T>(string name = null) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name ?? typeof(T).Name;
            return asset;
        }

        // What the editor does after inspector edits.
        public static void Validate(Object asset) => Engine.Send(asset, "OnValidate");

        public static void RegisterResource(string path, Object asset) => Resources.Add((path, asset));

        // Sets a field by name (private and [field: SerializeField] backing fields too), walking base classes.
        public static void Set(object target, string fieldName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            FieldInfo f = null;
            for (var t = target.GetType(); t != null && f == null; t = t.BaseType)
                f = t.GetField(fieldName, flags) ?? t.GetField($"<{fieldName}>k__BackingField", flags);
            if (f == null) throw new ArgumentException($"{target.GetType().Name} has no field '{fieldName}'");
            f.SetValue(target, Convert(value, f.FieldType));
        }

        static object Convert(object value, Type t)
        {
            if (value == null || t.IsInstanceOfType(value)) return value;
            var e = Serialized.ElementOf(t);
            if (e != null && value is IEnumerable items)
            {
                var list = items.Cast<object>().Select(x => Convert(x, e)).ToList();
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, list.Count);
                    for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in list) l.Add(x);
                return l;
            }
            throw new ArgumentException($"Cannot assign {value.GetType().Name} to {t.Name}");
        }

        internal static void Clear() => Resources.Clear();
    }
}
