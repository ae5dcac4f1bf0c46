using Mirror;

namespace Game.Infrastructure.Networks.Messages
{
    /// <summary>
    /// Server to a client turned away, e.g. when it joins while a game is running.
    /// </summary>
    public struct GameConnectionRejectMessage : NetworkMessage
    {
        public string Reason;
    }
}
