/*
 * Shows the local player's current item use hint as text. The local player can spawn before or
 * after this view starts, so Start listens for spawn and destroy events and also subscribes at
 * once if a player already exists. The view turns itself on only when that player has a
 * PlayerItemUsage component, and turns itself off when the player is destroyed.
 */
using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player.Inventory
{
    public class ItemUsageHintView: MonoBehaviour
    {
        [SerializeField] private RectTransform _hintContainer;
        [SerializeField] private TMP_Text _hintText;
        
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
                
                _playerSubscription = playerItemUsage.CurrentUseHint.Subscribe(hint =>
                {
                    // A null or empty hint hides the container, and any other hint sets the text
                    // and shows it.
                    bool hasHint = !string.IsNullOrEmpty(hint);
                    
                    _hintContainer.gameObject.SetActive(hasHint);

                    if (hasHint)
                    {
                        _hintText.text = hint;
                        
                        // Rebuilds the layout right away so the container fits the new text in
                        // this frame rather than after the next layout pass.
                        LayoutRebuilder.ForceRebuildLayoutImmediate(_hintContainer);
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
