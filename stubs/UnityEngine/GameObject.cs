// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, layer, tag, scene, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;

        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        public Scene scene => sceneData != null ? new Scene(sceneData.handle) : default;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parentT)
                    if (!t.gameObject.activeSelf) return false;
                return true;
            }
        }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            Init(name, Scenes.ForNew, typeof(Transform));
            Engine.Objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        GameObject(bool _) { }

        // A GameObject outside the engine's lists (clones under construction, prefabs).
        internal static GameObject Make(string name, SceneData scene, Type transformType)
        {
            var go = new GameObject(false);
            go.Init(name, scene, transformType);
            return go;
        }

        void Init(string n, SceneData s, Type transformType)
        {
            name = n;
            sceneData = s;
            transform = (Transform)Engine.NewComponent(transformType, this);
        }

        internal void SetSceneTree(SceneData s)
        {
            sceneData = s;
            foreach (var c in transform.children) c.gameObject.SetSceneTree(s);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.Refresh(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != transform.GetType()) transform.ReplaceWith(type);
                return transform;
            }
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            var c = Engine.NewComponent(type, this);
            if (c is MonoBehaviour b && Engine.IsLive(this)) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public bool TryGetComponent(Type type, out Component component) => (component = GetComponent(type)) != null;

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(components.OfType<T>()); }

        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.children.ToArray())
                foreach (var g in c.gameObject.Tree(includeInactive))
                    yield return g;
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // Calls the method by name on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var b in components.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed && Engine.Has(b, methodName)) { received = true; Engine.Send(b, methodName, value); }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
