/*
 * Shows a fill bar for how far the local player has got in holding an item use. It follows the
 * local player's spawn and destroy events and subscribes at once if a player already exists. It
 * turns itself on only when that player has a PlayerItemUsage component. Each subscribe starts
 * with the bar container hidden, and the container is shown only while progress is above zero.
 */
using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player.Inventory
{
    public class ItemUsageView: MonoBehaviour
    {
        [SerializeField] private GameObject _progressContainer;
        [SerializeField] private Image _progressFillImage;
        
        private IDisposable _playerSubscription;

        private void Start()
        {
            gameObject.SetActive(false);
            
            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;
            if (SteamPlayer.Instance != null)
            {
                Subscribe(SteamPlayer.Instance);
            }
        }
        
        private void Subscribe(SteamPlayer steamPlayer)
        {
            if (SteamPlayer.Instance.gameObject.TryGetComponent(out PlayerItemUsage playerItemUsage))
            {
                gameObject.SetActive(true);
                _progressContainer.SetActive(false);
                
                _playerSubscription = playerItemUsage.UseHoldProgress.Subscribe(progress =>
                {
                    bool hasProgress = progress > 0;
                    
                    // SetActive is called only when visibility changes, not on every progress
                    // update.
                    if (_progressContainer.activeSelf != hasProgress)
                    {
                        _progressContainer.SetActive(hasProgress);
                    }

                    if (hasProgress)
                    {
                        // Progress is used as the fill fraction directly, so 0.4 fills 40 percent;
                        // at 0 the container hides and keeps its last fill.
                        _progressFillImage.fillAmount = progress;
                    }
                });
            }
        }
        
        private void Unsubscribe(SteamPlayer steamPlayer)
        {
            gameObject.SetActive(false);

            _playerSubscription?.Dispose();
        }

        private void OnDestroy()
        {
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;
            _playerSubscription?.Dispose();
        }
    }
}
