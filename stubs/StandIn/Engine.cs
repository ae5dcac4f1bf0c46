// Stand-in for the Unity engine's player loop (host side): object lifecycle, messages by name, frame stepping.
// Host API (namespace StandIn):
//   Engine.Step(dt) / Run(seconds, dt)   one frame / frames until that much game time has passed
//   Engine.Reset()                       destroy everything, forget scenes, build list and resources, time 0, raise Resetting
//   Engine.Quit()                        OnApplicationQuit to the running behaviours, then raise Application.quitting
//   Engine.Frame                         frames stepped since Reset
//   Engine events FrameStarted, PhysicsStep, AfterUpdate, NetworkSync, Resetting; Logged(LogType, text)
//   Scenes.Register(name, build)         build list (index = registration order); build creates the scene's objects
//   Assets.Prefab(name)                  a GameObject in no scene that gets no messages
//   Assets.Create<T>(name) / Validate(o) host-made ScriptableObject / call its OnValidate as the editor does
//   Assets.Set(target, field, value)     set a (private, serialized) field by name, base classes included
//   Assets.RegisterResource(path, asset) what Resources.LoadAll finds
//   AppSettings.PersistentDataPath       Application.persistentDataPath (default under ~/.local/share)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        public static event Action Resetting;
        public static event Action FrameStarted;
        public static event Action<float> PhysicsStep;
        public static event Action AfterUpdate;
        public static event Action NetworkSync;
        public static event Action<LogType, string> Logged;
        public static int Frame { get; private set; }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Enabled = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, double due)> PendingDestroy = new List<(Object, double)>();

        public static void Reset()
        {
            foreach (var s in Scenes.All().ToArray())
                foreach (var root in s.Roots()) DestroyNow(root);
            foreach (var go in Objects) MarkDestroyed(go);
            Objects.Clear();
            Enabled.Clear();
            PendingDestroy.Clear();
            Coroutine.Running.Clear();
            Scenes.Clear();
            Assets.Clear();
            Time.now = 0; Time.deltaTime = 0; Time.fixedDeltaTime = 0.02f;
            Frame = 0;
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            Resetting?.Invoke();
        }

        public static void Step(float deltaTime)
        {
            Frame++;
            // This stub runs FixedUpdate exactly once per frame, with fixedDeltaTime equal to the
            // frame's delta, while Unity runs it zero or more times per frame at its own fixed
            // step.
            Time.deltaTime = deltaTime; Time.fixedDeltaTime = deltaTime;
            Time.now += deltaTime;
            Raise(FrameStarted);
            foreach (var b in Enabled.ToArray())
                if (b.on && !b.started)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            Call("FixedUpdate");
            try { PhysicsStep?.Invoke(deltaTime); } catch (Exception e) { Debug.LogException(e); }
            Call("Update");
            Coroutine.Tick();
            Raise(AfterUpdate);
            Call("LateUpdate");
            Raise(NetworkSync);
            EndOfFrame();
        }

        public static void Run(float seconds, float deltaTime)
        {
            int n = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < n; i++) Step(deltaTime);
        }

        public static void Quit()
        {
            Call("OnApplicationQuit");
            Application.RaiseQuitting();
        }

        internal static void Log(LogType type, string text)
        {
            Console.Out.WriteLine(text);
            Logged?.Invoke(type, text);
        }

        static void Raise(Action a)
        {
            try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void Call(string message)
        {
            foreach (var b in Enabled.ToArray())
                if (b.on && b.started && !b.destroyed) Send(b, message);
        }

        static void EndOfFrame()
        {
            DestroyDue();
            Scenes.RunPending();
            DestroyDue();
            Objects.RemoveAll(g => g.destroyed);
        }

        static void DestroyDue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = PendingDestroy.Where(p => p.due <= Time.now + 1e-9).ToArray();
                if (due.Length == 0) return;
                PendingDestroy.RemoveAll(p => p.due <= Time.now + 1e-9);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        // ---- live objects ----

        internal static bool InLoadedScene(GameObject go) =>
            !go.destroyed && go.sceneData != null && go.sceneData != Scenes.Building && go.sceneData.loaded;

        internal static bool IsLive(GameObject go) => InLoadedScene(go) && go.activeInHierarchy;

        // ---- messages ----

        static readonly Dictionary<(Type, string), (MethodInfo m, int args)> methods = new Dictionary<(Type, string), (MethodInfo, int)>();

        internal static (MethodInfo m, int args) Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var r)) return r;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && r.m == null; t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { r = (m, m.GetParameters().Length); break; }
            methods[(type, name)] = r;
            return r;
        }

        internal static bool Has(object target, string name) => Method(target.GetType(), name).m != null;

        // Calls a message by name; exceptions are logged, as Unity does.
        internal static object Send(object target, string name, object arg = null)
        {
            var (m, args) = Method(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, args == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
        }

        // ---- lifecycle ----

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        internal static int OrderOf(Type t)
        {
            if (!orders.TryGetValue(t, out var o))
                orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        internal static Component NewComponent(Type t, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour) Serialized.FillNulls(c, 0);
            return c;
        }

        // Awake once, then OnEnable if enabled (the object must be live).
        internal static void Wake(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (!b.awake)
            {
                b.awake = true;
                // SyncVars are snapshot as the component wakes, so a value set before Spawn calls its hook as on a host.
                if (b is Mirror.NetworkBehaviour nb) nb.SnapshotSyncVarsOnce();
                Send(b, "Awake");
                if (b.destroyed || !IsLive(b.gameObject)) return;
            }
            if (b.enabled && !b.on)
            {
                b.on = true;
                int order = OrderOf(b.GetType()), i = Enabled.Count;
                while (i > 0 && OrderOf(Enabled[i - 1].GetType()) > order) i--;
                Enabled.Insert(i, b);
                Send(b, "OnEnable");
            }
        }

        internal static void Sleep(MonoBehaviour b)
        {
            if (!b.on) return;
            b.on = false;
            Enabled.Remove(b);
            Send(b, "OnDisable");
        }

        // Brings a subtree's behaviours in line with its active state.
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b) { if (IsLive(go)) Wake(b); else Sleep(b); }
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed || o.dying) return;
            switch (o)
            {
                case GameObject go:
                    DestroyTree(go);
                    var p = go.transform.parentT;
                    if (p != null) { p.children.Remove(go.transform); go.transform.parentT = null; }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c.dying = true;
                    if (c is MonoBehaviour b) { Sleep(b); if (b.awake) Send(b, "OnDestroy"); }
                    MarkDestroyed(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            go.dying = true;
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            var behaviours = go.components.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) { b.dying = true; Sleep(b); }
            foreach (var b in behaviours) if (b.awake && !b.destroyed) Send(b, "OnDestroy");
            foreach (var c in go.components) MarkDestroyed(c);
            go.destroyed = true;
        }

        static void MarkDestroyed(Object o)
        {
            o.destroyed = true;
            if (o is MonoBehaviour b)
            {
                b.on = false;
                Enabled.Remove(b);
                Coroutine.Running.RemoveAll(c => c.owner == b);
                b.cts?.Cancel();
            }
            if (o is GameObject go) foreach (var c in go.components) MarkDestroyed(c);
        }
    }
}
