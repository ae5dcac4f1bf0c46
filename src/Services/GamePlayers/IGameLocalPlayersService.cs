using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    /// <summary>
    /// What this client's spectator camera falls back to: the ship and its view point.
    /// </summary>
    public interface IGameLocalPlayersService : IService
    {
        Transform ShipView { get; set; }
        Ship.Ship Ship { get; set; }
    }
}
