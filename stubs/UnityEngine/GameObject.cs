// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, layer, tag, scene, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;

        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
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
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = Engine.NewComponent(type, this);
            if (c is MonoBehaviour b && Engine.IsLive(this)) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => Tree(false).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>() => Ancestors().SelectMany(g => g.components.OfType<T>()).FirstOrDefault();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.children.ToArray())
                foreach (var g in c.gameObject.Tree(includeInactive))
                    yield return g;
        }

        IEnumerable<GameObject> Ancestors()
        {
            for (var t = transform; t != null; t = t.parentT)
                if (t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        // Calls the method by name on every MonoBehaviour of this object that has it.
        internal void SendMessage(string methodName, object value)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed && Engine.Has(b, methodName)) Engine.Send(b, methodName, value);
        }
    }
}
