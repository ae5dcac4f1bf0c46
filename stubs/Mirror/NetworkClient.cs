// Stand-in for Mirror.NetworkClient (Mirror): the host's local client in one process: local player, spawned objects, handlers.
using System;
using System.Collections.Generic;

namespace Mirror
{
    public static class NetworkClient
    {
        static NetworkIdentity player;
        static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();

        public static bool active { get; internal set; }
        public static bool ready { get; internal set; }
        public static NetworkConnection connection { get; private set; }
        // Host mode: the client sees exactly what the server spawned.
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;

        public static NetworkIdentity localPlayer
        {
            get => player;
            internal set { player = value; if (connection != null) connection.identity = value; }
        }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            handlers[typeof(T)] = handler;

        public static void Send<T>(T message) where T : struct, NetworkMessage => connection?.Send(message);

        internal static void Invoke<T>(T message) where T : struct, NetworkMessage
        {
            if (active && handlers.TryGetValue(typeof(T), out var h)) ((Action<T>)h)(message);
        }

        internal static void Connect()
        {
            active = true;
            connection = new NetworkConnectionToServer();
        }

        internal static void Clear()
        {
            active = false;
            ready = false;
            player = null;
            connection = null;
            handlers.Clear();
        }
    }
}
