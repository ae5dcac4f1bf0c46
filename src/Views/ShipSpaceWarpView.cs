/*
 * Shows the warp object while the local player's collider is inside this trigger and hides it
 * again on exit, ignoring other players. Enable turns it on whatever the player's position.
 */
using Game.Infrastructure.Core.Player;
using UnityEngine;

namespace Game.Infrastructure.Core.Views
{
    public class ShipSpaceWarpView : MonoBehaviour
    {
        [SerializeField] private GameObject _warp;
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out SteamPlayer player) && player == SteamPlayer.Instance)
            {
                _warp.SetActive(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out SteamPlayer player) && player == SteamPlayer.Instance)
            {
                _warp.SetActive(false);
            }
        }

        public void Enable()
        {
            _warp.SetActive(true);
        }
    }
}
