/*
 * The static LocalPlayerSpawned and LocalPlayerDestroyed events attach and drop one combined
 * subscription to that player's PlayerInteractions. Start attaches at once if a local player
 * already exists.
 */
using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Interactions;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Player
{
    /// <summary>
    /// Shows the local player's interaction hint and the hold progress toward it; hidden while
    /// there is no hint.
    /// </summary>
    public class InteractionHintView : MonoBehaviour
    {
        [SerializeField] private RectTransform _hintContainer;
        [SerializeField] private TMP_Text _hintText;
        [SerializeField] private Image _holdProgressFill;

        /// <summary>
        /// Both streams sit in one disposable, so a single Dispose stops the hint and progress
        /// updates together.
        /// </summary>
        private IDisposable _subscription;

        private void Start()
        {
            _hintContainer.gameObject.SetActive(false);

            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;

            if (SteamPlayer.Instance != null)
                Subscribe(SteamPlayer.Instance);
        }

        private void Subscribe(SteamPlayer steamPlayer)
        {
            // A player without PlayerInteractions leaves any earlier subscription in place.
            if (!steamPlayer.TryGetComponent(out PlayerInteractions interactions))
                return;

            // Dropped first so that a later spawn does not leave the old player's streams driving
            // this view.
            _subscription?.Dispose();
            _subscription = Disposable.Combine(
                interactions.CurrentHint.Subscribe(hint =>
                {
                    // Null and empty hints both hide the container.
                    _hintContainer.gameObject.SetActive(!string.IsNullOrEmpty(hint));
                    _hintText.text = hint;
                }),
                interactions.HoldProgress.Subscribe(progress => _holdProgressFill.fillAmount = progress));
        }

        private void Unsubscribe(SteamPlayer steamPlayer)
        {
            _subscription?.Dispose();
            _subscription = null;
            // Hidden when the player is lost, since the last hint would otherwise stay on screen.
            _hintContainer.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;
            _subscription?.Dispose();
        }
    }
}
