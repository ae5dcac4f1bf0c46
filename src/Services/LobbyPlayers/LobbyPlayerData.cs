namespace Game.Infrastructure.Core.Services.LobbyPlayers
{
    /// <summary>
    /// One lobby entry, synced whole: players are matched by Id.
    /// </summary>
    public struct LobbyPlayerData
    {
        public ulong Id;
        public string Name;
        public bool IsReady;
    }
}
