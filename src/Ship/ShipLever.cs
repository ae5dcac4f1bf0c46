using Game.Infrastructure.Core.Interactions;
using Game.Infrastructure.Core.Player;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Ship
{
    /// <summary>
    /// Flies the ship to the station or brings it back. Locked from a pull until that trip ends,
    /// so a second pull cannot start another one meanwhile.
    /// </summary>
    public class ShipLever : NetworkBehaviour, IInteractable
    {
        [SerializeField] private Ship _ship;
        [SerializeField] private float _holdTime = 0.5f;

        [SyncVar] private bool _locked;

        public GameObject GameObject => gameObject;
        public float HoldTime => _holdTime;

        public override void OnStartServer()
        {
            _ship.OpenRequired += Unlock;
            Ship.CloseRequired += OnCloseRequired;
            Ship.ClientReturned += OnReturned;
        }

        public override void OnStopServer()
        {
            _ship.OpenRequired -= Unlock;
            Ship.CloseRequired -= OnCloseRequired;
            Ship.ClientReturned -= OnReturned;
        }

        [Server]
        public void Interact(SteamPlayer player)
        {
            if (_locked)
                return;

            _locked = true;
            _ship.Toggle();
        }

        public string GetHint() => _locked ? string.Empty : "Pull the lever";

        // A return started by everyone dying locks the lever too.
        private void OnCloseRequired(float _) => _locked = true;

        private void OnReturned(int _) => Unlock();

        private void Unlock() => _locked = false;
    }
}
