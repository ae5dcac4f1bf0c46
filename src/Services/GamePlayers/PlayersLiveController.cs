/*
 * Deaths come in through the static PlayerCharge.ServerDied event, and game stops come in through
 * the network manager's ServerGameStateChanged; both are hooked in Start and unhooked in
 * OnDestroy. A kill here only drains charge, so it reaches AllDead by the same path as any other
 * death.
 */
using System;
using System.Linq;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    /// <summary>
    /// Server side: kills players, reports when the last one died and brings the dead back at the
    /// ship when the game stops.
    /// </summary>
    public class PlayersLiveController : MonoBehaviour, IPlayersLiveController, IService
    {
        public event Action AllDead;

        private GameNetworkManager _networkManager;

        private void Start()
        {
            // The event is static, so OnDestroy must remove this handler or a destroyed controller
            // would still be called on each death.
            PlayerCharge.ServerDied += OnPlayerDied;

            // Cast with as: if the active manager is not a GameNetworkManager, the field stays
            // null and nobody is revived when the game stops.
            _networkManager = NetworkManager.singleton as GameNetworkManager;
            if (_networkManager != null)
                _networkManager.ServerGameStateChanged += OnGameStateChanged;
        }

        public void KillPlayer(SteamPlayer player)
        {
            if (player != null && player.TryGetComponent(out PlayerCharge charge))
                charge.DecreaseCharge(PlayerCharge.MaxCharge);
        }

        public void KillAll()
        {
            foreach (var charge in FindObjectsOfType<PlayerCharge>())
                charge.DecreaseCharge(PlayerCharge.MaxCharge);
        }

        private void OnPlayerDied(PlayerCharge charge)
        {
            if (!NetworkServer.active) return;

            // Example: with three players, AllDead fires only on the death that leaves none of the
            // three alive.
            if (FindObjectsOfType<PlayerCharge>().All(c => c.IsDead))
                AllDead?.Invoke();
        }

        private void OnGameStateChanged(bool started)
        {
            if (started) return;

            foreach (var charge in FindObjectsOfType<PlayerCharge>().Where(c => c.IsDead))
            {
                charge.Restore();

                var start = _networkManager.GetStartPosition();
                // With no start position or no PlayerMovement, the player is restored where it
                // died.
                if (start != null && charge.TryGetComponent(out PlayerMovement movement))
                    movement.TargetTeleport(start.position);
            }
        }

        private void OnDestroy()
        {
            PlayerCharge.ServerDied -= OnPlayerDied;

            if (_networkManager != null)
                _networkManager.ServerGameStateChanged -= OnGameStateChanged;
        }
    }
}
