// Stand-in for Unity's build settings and scene loading (host side): the build list and pending loads/unloads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    internal sealed class SceneData
    {
        public int handle, buildIndex;
        public string name;
        public bool loaded;

        public GameObject[] Roots() =>
            Engine.Objects.Where(g => g.sceneData == this && !g.destroyed && g.transform.parentT == null).ToArray();
    }

    public static class Scenes
    {
        sealed class Op
        {
            public AsyncOperation async;
            public int index;
            public LoadSceneMode mode;
            public SceneData unload;
        }

        static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        static readonly List<Op> pending = new List<Op>();
        static readonly Dictionary<int, SceneData> byHandle = new Dictionary<int, SceneData>();
        static int nextHandle;
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active, Building;
        static SceneData ddol;

        public static void Register(string name, Action build) => buildList.Add((name, build));

        internal static SceneData Ddol => ddol ?? (ddol = Make("DontDestroyOnLoad", -1));
        internal static SceneData ForNew => Building ?? Active ?? (Active = Create("Untitled", -1));
        internal static SceneData Find(int handle) => byHandle.TryGetValue(handle, out var s) ? s : null;
        internal static int IndexOf(string name) => buildList.FindIndex(b => b.name == name);
        internal static IEnumerable<SceneData> All() => ddol != null ? Loaded.Append(ddol) : Loaded;

        static SceneData Make(string name, int index)
        {
            var s = new SceneData { handle = ++nextHandle, name = name, buildIndex = index, loaded = true };
            byHandle[s.handle] = s;
            return s;
        }

        internal static SceneData Create(string name, int index)
        {
            var s = Make(name, index);
            Loaded.Add(s);
            return s;
        }

        internal static void SetActive(SceneData s)
        {
            if (s == Active) return;
            var old = Active;
            Active = s;
            SceneManager.RaiseActiveChanged(old != null ? new Scene(old.handle) : default, new Scene(s.handle));
        }

        internal static AsyncOperation QueueLoad(int index, string name, LoadSceneMode mode)
        {
            if (index < 0 || index >= buildList.Count)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new Op { async = new AsyncOperation(), index = index, mode = mode };
            pending.Add(op);
            return op.async;
        }

        internal static AsyncOperation QueueUnload(SceneData s)
        {
            // Unlike Unity, which refuses to unload the last loaded scene, this stub queues that
            // unload too. Once it runs, no scene is active until another is loaded or ForNew
            // creates an Untitled one.
            if (s == null || !s.loaded || s == ddol) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new Op { async = new AsyncOperation(), unload = s };
            pending.Add(op);
            return op.async;
        }

        // End of frame: runs the loads and unloads queued before this point, in order.
        internal static void RunPending()
        {
            var ops = pending.ToArray();
            foreach (var op in ops)
            {
                if (!op.async.allowSceneActivation) break;
                pending.Remove(op);
                if (op.unload != null) Unload(op.unload);
                else Load(op.index, op.mode);
                op.async.Complete();
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in Loaded.ToArray()) Unload(old);
            var s = Create(buildList[index].name, index);
            s.loaded = false;
            if (mode == LoadSceneMode.Single || Active == null) SetActive(s);
            Building = s;
            try { buildList[index].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Building = null; }
            // As the build's scene post-process does: what the scene was built with is marked a scene object
            // and waits inactive for its spawn.
            foreach (var root in s.Roots())
                foreach (var identity in root.GetComponentsInChildren<Mirror.NetworkIdentity>(true))
                {
                    identity.sceneObject = true;
                    identity.gameObject.SetActive(false);
                }
            s.loaded = true;
            var behaviours = new List<MonoBehaviour>();
            foreach (var root in s.Roots()) Collect(root, behaviours);
            foreach (var b in behaviours.OrderBy(b => Engine.OrderOf(b.GetType())))
                if (Engine.IsLive(b.gameObject)) Engine.Wake(b);
            SceneManager.RaiseLoaded(new Scene(s.handle), mode);
        }

        static void Collect(GameObject go, List<MonoBehaviour> into)
        {
            into.AddRange(go.components.OfType<MonoBehaviour>());
            foreach (var c in go.transform.children) Collect(c.gameObject, into);
        }

        static void Unload(SceneData s)
        {
            foreach (var root in s.Roots()) Engine.DestroyNow(root);
            Loaded.Remove(s);
            s.loaded = false;
            if (Active == s) { Active = null; if (Loaded.Count > 0) SetActive(Loaded[0]); }
            SceneManager.RaiseUnloaded(new Scene(s.handle));
            byHandle.Remove(s.handle);
        }

        internal static void Clear()
        {
            buildList.Clear(); pending.Clear(); byHandle.Clear(); Loaded.Clear();
            Active = Building = ddol = null;
        }
    }
}
