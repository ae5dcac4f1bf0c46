/*
 * A Mirror room manager subclass that adds no behaviour of its own.
 */
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Injection;
using Mirror;

namespace Game.Infrastructure.Networks
{
    public class GameNetworkRoomManager : NetworkRoomManager
    {
    }
}
