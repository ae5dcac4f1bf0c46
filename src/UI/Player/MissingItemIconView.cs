/*
 * Shows an icon for the item the local player is missing, taken from the player's PlayerItemUsage
 * stream. A sprite from that stream shows the icon, and a null one hides it; the icon is also
 * hidden at Start and when the player is destroyed. The view subscribes when the local player
 * spawns, and at once if a player already exists.
 */
using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player
{
    public class MissingItemIconView: MonoBehaviour
    {
        [SerializeField] private Image _iconImage;

        private IDisposable _playerSubscription;

        private void Start()
        {
            Disable();

            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;

            if (SteamPlayer.Instance != null)
            {
                Subscribe(SteamPlayer.Instance);
            }
        }

        private void Subscribe(SteamPlayer steamPlayer)
        {
            // Drops any earlier subscription so a repeated spawn does not leave two streams
            // updating the icon.
            _playerSubscription?.Dispose();

            if (steamPlayer.TryGetComponent(out PlayerItemUsage playerItemUsage))
            {
                _playerSubscription = playerItemUsage.MissingItemIcon.Subscribe(ChangeIcon);
            }
        }
        
        private void Unsubscribe(SteamPlayer steamPlayer)
        {
            Disable();

            _playerSubscription?.Dispose();
            // Cleared so that the dispose in OnDestroy has nothing left to act on after this.
            _playerSubscription = null;
        }

        private void Enable()
        {
            // Changes the active state only when it differs.
            if (!_iconImage.gameObject.activeSelf)
            {
                _iconImage.gameObject.SetActive(true);
            }
        }

        private void Disable()
        {
            if (_iconImage.gameObject.activeSelf)
            {
                _iconImage.gameObject.SetActive(false);
            }
        }
        
        private void ChangeIcon(Sprite sprite)
        {
            if (sprite != null)
            {
                _iconImage.sprite = sprite;
            
                Enable();
            }
            else
            {
                Disable();
            }
        }

        private void OnDestroy()
        {
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;
            
            _playerSubscription?.Dispose();
        }
    }
}
