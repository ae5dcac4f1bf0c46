// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene handles and SceneManager over the host's build list.
using System;
using System.Linq;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int h;
        internal Scene(int handle) => h = handle;
        internal SceneData Data => Scenes.Find(h);

        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.Roots() ?? new GameObject[0];
        /// <summary>
        /// Gives a default PhysicsScene, while Unity returns the scene's own physics scene.
        /// </summary>
        public PhysicsScene GetPhysicsScene() => default;

        public override bool Equals(object obj) => obj is Scene s && h == s.h;
        public override int GetHashCode() => h;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        internal static void RaiseActiveChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);

        public static int sceneCount => Scenes.Loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(Scenes.Loaded[index].handle);
        public static Scene GetActiveScene() => Scenes.Active != null ? new Scene(Scenes.Active.handle) : default;

        public static Scene GetSceneByName(string name)
        {
            var d = Scenes.Loaded.FirstOrDefault(s => s.name == name);
            return d != null ? new Scene(d.handle) : default;
        }

        public static void LoadScene(string sceneName) => Scenes.QueueLoad(Scenes.IndexOf(sceneName), sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => Scenes.QueueLoad(sceneBuildIndex, "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Scenes.QueueLoad(Scenes.IndexOf(sceneName), sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(Scene scene) => Scenes.QueueUnload(scene.Data);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Scenes.QueueUnload(GetSceneByName(sceneName).Data);

        public static Scene CreateScene(string sceneName)
        {
            if (Scenes.Loaded.Any(s => s.name == sceneName))
                throw new ArgumentException($"A scene named '{sceneName}' already exists.");
            return new Scene(Scenes.Create(sceneName, -1).handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = scene.Data;
            if (go == null) throw new ArgumentException("The GameObject is null.");
            if (d == null || !d.loaded) throw new ArgumentException("Scene to move to is invalid or not loaded.");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene.");
            go.SetSceneTree(d);
            Engine.Refresh(go);
        }
    }
}
