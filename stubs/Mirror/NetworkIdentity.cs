// Stand-in for Mirror.NetworkIdentity (Mirror): net id, host-mode flags, and the start/stop callbacks of its NetworkBehaviours.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }
        public bool isOwned { get; private set; }
        public bool isLocalPlayer => netId != 0 && NetworkClient.localPlayer == this;
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        internal bool sceneObject;  // built with its scene (not serialized: a clone is no scene object)
        NetworkBehaviour[] behaviours = Array.Empty<NetworkBehaviour>();

        internal NetworkBehaviour[] NetworkBehaviours => behaviours;

        // The behaviours on this object and its children, except children that have an identity of their own.
        static void Collect(Transform t, List<NetworkBehaviour> list, bool root)
        {
            if (!root && t.GetComponent<NetworkIdentity>() != null) return;
            list.AddRange(t.GetComponents<NetworkBehaviour>());
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list, false);
        }

        internal void StartServer()
        {
            // Behaviours are gathered only when the server side starts, so NetworkBehaviours is
            // empty before that, while Mirror gathers them when the identity wakes.
            var list = new List<NetworkBehaviour>();
            Collect(transform, list, true);
            behaviours = list.ToArray();
            isServer = true;
            Each(b => b.OnStartServer());
        }

        internal void StartClient()
        {
            if (isClient) return;
            isClient = true;
            isOwned = connectionToClient != null && connectionToClient == NetworkServer.localConnection;
            foreach (var b in behaviours) b.SnapshotSyncVarsOnce();
            Each(b => b.OnStartClient());
            if (isLocalPlayer) Each(b => b.OnStartLocalPlayer());
        }

        internal void StopClient()
        {
            if (!isClient) return;
            if (isLocalPlayer) Each(b => b.OnStopLocalPlayer());
            Each(b => b.OnStopClient());
            isClient = false;
            isOwned = false;
            if (NetworkClient.localPlayer == this) NetworkClient.localPlayer = null;
        }

        internal void Unspawn()
        {
            if (netId == 0) return;
            StopClient();
            if (isServer) Each(b => b.OnStopServer());
            isServer = false;
            if (NetworkServer.spawned.TryGetValue(netId, out var self) && self == this) NetworkServer.spawned.Remove(netId);
            if (NetworkClient.localPlayer == this) NetworkClient.localPlayer = null;
            var conn = connectionToClient;
            if (conn != null)
            {
                conn.owned.Remove(this);
                if (conn.identity == this) conn.identity = null;
            }
            connectionToClient = null;
            netId = 0;
        }

        void Each(Action<NetworkBehaviour> call)
        {
            foreach (var b in behaviours)
                try { if (b != null) call(b); }
                catch (Exception e) { Debug.LogException(e, b); }
        }

        void OnDestroy() => Unspawn();
    }
}
