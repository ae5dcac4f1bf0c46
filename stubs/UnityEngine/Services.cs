// Stand-in for UnityEngine.Time, Debug, Application, Cursor, Resources and ISerializationCallbackReceiver (Unity engine).
using System;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// The level tag is written into the text here. Unity logs the message as given.
        /// </summary>
        public static void Log(object message) => Engine.Log(LogType.Log, "[Log] " + message);
        public static void LogWarning(object message) => Engine.Log(LogType.Warning, "[Warning] " + message);
        /// <summary>
        /// The context object is dropped here. Unity keeps it to tie the console entry to that
        /// object.
        /// </summary>
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Log(LogType.Error, "[Error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Engine.Log(LogType.Exception, "[Exception] " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class Application
    {
        public static event Action quitting;

        // A clean engine is a fresh process: nothing stays subscribed to quitting.
        static Application() => Engine.Resetting += () => quitting = null;

        public static string persistentDataPath
        {
            get
            {
                var path = AppSettings.PersistentDataPath ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "SpaceCoop");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Resources
    {
        // A registered GameObject also answers for its components (LoadAll<SomeComponent> finds the prefab's).
        public static T[] LoadAll<T>(string path) where T : Object =>
            Assets.Resources.Where(r => r.path.StartsWith(path ?? ""))
                .Select(r => r.asset is T t ? t : r.asset is GameObject g ? g.GetComponent<T>() : null)
                .Where(t => t != null).ToArray();
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
