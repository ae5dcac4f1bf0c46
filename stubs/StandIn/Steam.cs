// Stand-in host API for Steamworks: the local user's id and persona name, and the lobbies made locally.
using System;
using System.Collections.Generic;
using Steamworks;

namespace StandIn
{
    public static class Steam
    {
        public sealed class Lobby
        {
            public ELobbyType Type;
        }

        public static ulong SteamId = 76561190000000001UL;
        public static string PersonaName = "Player";

        static readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
        static readonly List<(int frame, Action dispatch)> pending = new List<(int, Action)>();
        const ulong FirstLobbyId = 109775240000000000UL;
        static ulong lastLobbyId = FirstLobbyId;

        /// <summary>Lobbies the local user is in, by lobby id.</summary>
        public static IReadOnlyDictionary<ulong, Lobby> Lobbies => lobbies;

        static Steam()
        {
            Engine.AfterUpdate += () =>
            {
                // Steam delivers callbacks whenever the game calls SteamAPI.RunCallbacks. Here
                // only what was posted on an earlier frame runs, so anything posted during this
                // frame's updates, or by a dispatch itself, waits for the next frame.
                var due = pending.FindAll(p => p.frame < Engine.Frame);
                pending.RemoveAll(p => p.frame < Engine.Frame);
                foreach (var (_, dispatch) in due)
                {
                    try { dispatch(); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
            };
            Engine.Resetting += () =>
            {
                lobbies.Clear();
                lastLobbyId = FirstLobbyId;
                pending.Clear();
            };
        }

        internal static ulong CreateLobby(ELobbyType type)
        {
            var id = ++lastLobbyId;
            lobbies[id] = new Lobby { Type = type };
            return id;
        }

        internal static void Leave(ulong lobbyId) => lobbies.Remove(lobbyId);
        internal static void Post(Action dispatch) => pending.Add((Engine.Frame, dispatch));
    }
}
