/*
 * Shows a fill bar that tracks the local player's throw charge, taken from the ThrowMultiplier
 * stream on its PlayerInventoryView. It attaches when that player spawns, hides the bar while
 * spectating, and disposes the stream subscription when the player is destroyed.
 */
using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player.Inventory
{
    public class ThrowItemView : MonoBehaviour
    {
        [SerializeField] private Image _throwBar;
        
        /// <summary>
        /// R3 subscription to ThrowMultiplier, kept so it can be disposed on unsubscribe.
        /// </summary>
        private IDisposable _subscription;

        private void Start()
        {
            Disable();
            
            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;

            if (SteamPlayer.Instance != null)
                Subscribe(SteamPlayer.Instance);
        }
        
        private void Subscribe(SteamPlayer steamPlayer)
        {
            // Only players carrying a PlayerInventoryView get a bar, and others leave it hidden.
            if (steamPlayer.TryGetComponent(out PlayerInventoryView inventoryView))
            {
                Enable();
                steamPlayer.SpectatingChanged += OnSpectatingChanged;
                
                _subscription = inventoryView.ThrowMultiplier.Subscribe(value => _throwBar.fillAmount = value);
            }
        }
        
        public void Enable()
        {
            // Resetting to 0 means a re-shown bar starts empty instead of at its last charge.
            _throwBar.fillAmount = 0;
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
        
        private void OnSpectatingChanged(bool spectating)
        {
            if (spectating)
                Disable();
            else
                Enable();
        }

        private void Unsubscribe(SteamPlayer steamPlayer)
        {
            Disable();
            steamPlayer.SpectatingChanged -= OnSpectatingChanged;
            
            // Null-conditional because Unsubscribe can run for a player that never had a
            // PlayerInventoryView.
            _subscription?.Dispose();
        }

        private void OnDestroy()
        {
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;

            if (SteamPlayer.Instance != null)
                Unsubscribe(SteamPlayer.Instance);
        }
    }
}
