// Stand-in for Steamworks.NET's user, friends and matchmaking API (Steamworks): local user from StandIn.Steam, lobbies kept locally.
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public enum ELobbyType { k_ELobbyTypeFriendsOnly }

    public enum EResult { k_EResultOK = 1 }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(StandIn.Steam.SteamId);
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => StandIn.Steam.PersonaName;
    }

    public static class SteamMatchmaking
    {
        // A new lobby, joined by the local user; LobbyCreated_t is dispatched on the next frame.
        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            var id = StandIn.Steam.CreateLobby(eLobbyType);
            Callback<LobbyCreated_t>.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
        }

        public static void LeaveLobby(CSteamID steamIDLobby) => StandIn.Steam.Leave(steamIDLobby.m_SteamID);
    }

    /// <summary>A registered handler of callback T; Steam's RunCallbacks is stood in by dispatching
    /// on Engine.AfterUpdate of the frame after the post.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly DispatchDelegate func;

        static Callback() { StandIn.Engine.Resetting += registered.Clear; }
        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        internal static void Post(T param) => StandIn.Steam.Post(() =>
        {
            foreach (var callback in registered.ToArray()) callback.func(param);
        });
    }
}
