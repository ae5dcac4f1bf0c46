using System;
using UnityEngine;

namespace Game.Infrastructure.Utils
{
    /// <summary>
    /// Debug logging prefixed with the caller's type name: "[MoneyService] Added 50 money".
    /// </summary>
    public static class LoggerExtension
    {
        public static void Log(this object self, object message) =>
            Debug.Log(Format(self, message));

        public static void LogWarning(this object self, object message) =>
            Debug.LogWarning(Format(self, message));

        public static void LogError(this object self, object message) =>
            Debug.LogError(Format(self, message));

        public static void LogError(this object self, object message, Exception exception) =>
            Debug.LogError(Format(self, $"{message}{exception}"));

        /// <summary>
        /// Passes the caller as the log's context, so the editor highlights that object.
        /// </summary>
        public static void TargetLogWarning(this object self, object message) =>
            Debug.LogWarning(Format(self, message), self as UnityEngine.Object);

        private static string Format(object self, object message) => $"[{self.GetType().Name}] {message}";
    }
}
