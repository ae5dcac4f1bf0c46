// Stand-in for UnityEngine.Object (Unity engine): fake null, names, Instantiate (hierarchy clone), Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objName = "";
        internal bool destroyed, dying;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;
        public int GetInstanceID() => id;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, (position, rotation));

        static Object Clone(Object original, Transform parent, (Vector3 p, Quaternion r)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            var clones = new List<GameObject>();
            var root = CloneTree(srcGo, map, clones);
            foreach (var pair in map)
                if (pair.Key is Component c) Serialized.CopyComponent(c, (Component)pair.Value, map);
            root.name = srcGo.name + "(Clone)";

            Transform st = srcGo.transform, rt = root.transform;
            rt.localScale = st.localScale;
            if (parent != null) { rt.parentT = parent; parent.children.Add(rt); }
            root.SetSceneTree(parent != null ? parent.gameObject.sceneData : Scenes.ForNew);
            Engine.Objects.AddRange(clones);
            if (pose != null) rt.SetPositionAndRotation(pose.Value.p, pose.Value.r);
            else if (parent == null) rt.SetPositionAndRotation(st.position, st.rotation);
            else { rt.localPosition = st.localPosition; rt.localRotation = st.localRotation; }
            Engine.Refresh(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> clones)
        {
            var go = GameObject.Make(src.name, null, src.transform.GetType());
            go.layer = src.layer; go.tag = src.tag;
            go.activeSelf = src.activeSelf;
            clones.Add(go);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = Engine.NewComponent(c.GetType(), go);
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map, clones);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                Serialized.CopyObject(original, copy, null);
            }
            else
            {
                // A shallow copy: reference fields such as a Material's property bag stay shared
                // with the original, so changing the clone's colors also changes the original's;
                // Unity's Instantiate gives the copy its own data.
                copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            Engine.PendingDestroy.Add((obj, Time.now));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            if (go.sceneData == null) return;
            go.SetSceneTree(Scenes.Ddol);
        }

        public static T FindObjectOfType<T>() where T : Object => Found<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Found<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Found<T>(includeInactive).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Found<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        static IEnumerable<T> Found<T>(bool inactive) where T : Object
        {
            foreach (var go in Engine.Objects.ToArray())
            {
                if (!(inactive ? Engine.InLoadedScene(go) : Engine.IsLive(go))) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }
    }
}
