// Stand-in for Mirror.NetworkBehaviour (Mirror): host-mode flags from its NetworkIdentity, start/stop callbacks, SyncVar hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity;
        object[] syncValues;

        public NetworkIdentity netIdentity
        {
            get
            {
                if (identity == null)
                    for (var t = transform; t != null && identity == null; t = t.parent) identity = t.GetComponent<NetworkIdentity>();
                return identity;
            }
        }

        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isOwned => netIdentity != null && netIdentity.isOwned;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }

        // ---- SyncVars: snapshot when the component wakes (else when the client side starts); at each sync point a changed field calls its hook (old, new) once ----

        sealed class SyncField { public FieldInfo field; public MethodInfo hook; }
        static readonly Dictionary<Type, SyncField[]> syncFields = new Dictionary<Type, SyncField[]>();
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static SyncField[] FieldsOf(Type type)
        {
            if (syncFields.TryGetValue(type, out var r)) return r;
            var list = new List<SyncField>();
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                list.InsertRange(0, t.GetFields(flags).Select(f => (f, a: f.GetCustomAttribute<SyncVarAttribute>())).Where(x => x.a != null)
                    .Select(x => new SyncField { field = x.f, hook = string.IsNullOrEmpty(x.a.hook) ? null : FindHook(t, x.a.hook, x.f.FieldType) }));
            return syncFields[type] = list.ToArray();
        }

        static MethodInfo FindHook(Type type, string name, Type fieldType)
        {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == 2 && m.GetParameters().All(p => p.ParameterType == fieldType)) return m;
            throw new MissingMethodException(type.FullName, $"{name}({fieldType.Name} oldValue, {fieldType.Name} newValue)");
        }

        internal void SnapshotSyncVarsOnce() { if (syncValues == null) syncValues = FieldsOf(GetType()).Select(f => f.field.GetValue(this)).ToArray(); }

        /// <summary>
        /// Hooks fire only when this runs. The value recorded at the last sync is passed as old and
        /// the current value as new, so several assignments in between give a single call, and a
        /// value set back to its recorded one gives none. On a Mirror host, the hook runs inside
        /// each SyncVar assignment.
        /// </summary>
        internal void SyncHooks()
        {
            if (syncValues == null) return;
            var fields = FieldsOf(GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                object now = fields[i].field.GetValue(this), old = syncValues[i];
                if (object.Equals(old, now)) continue;
                syncValues[i] = now;
                try { fields[i].hook?.Invoke(this, new[] { old, now }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
            }
        }
    }
}
