// Stand-in for Mirror.NetworkClient (Mirror): the host's local client in one process: local player, spawned objects, handlers.
using System;
using System.Collections.Generic;

namespace Mirror
{
    public static class NetworkClient
    {
        static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();

        public static bool active { get; internal set; }
        // Host mode: the client sees exactly what the server spawned.
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;

        public static NetworkIdentity localPlayer { get; internal set; }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage => handlers[typeof(T)] = handler;

        internal static void Invoke<T>(T message) where T : struct, NetworkMessage
        {
            if (active && handlers.TryGetValue(typeof(T), out var h)) ((Action<T>)h)(message);
        }

        internal static void Clear()
        {
            active = false;
            localPlayer = null;
            handlers.Clear();
        }
    }
}
