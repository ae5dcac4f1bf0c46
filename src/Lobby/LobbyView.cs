/*
 * Builds the lobby screen from the lobby players service, with one text entry per player id. An
 * entry is created on connect, rewritten on data change and destroyed on disconnect. Ready flips a
 * flag kept in this view and sends it to the local LobbyPlayer; Start asks that player to start
 * the game. Start subscribes before reading the current list, and OnDestroy undoes every
 * subscription.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.Lobby
{
    /// <summary>
    /// Lists the lobby's players with their ready state; Ready toggles the local player's state and
    /// Start, shown to the host only, starts the game.
    /// </summary>
    public class LobbyView : MonoBehaviour
    {
        [SerializeField] private Transform _playersRoot;
        [SerializeField] private TMP_Text _playerEntryPrefab;
        [SerializeField] private Button _readyButton;
        [SerializeField] private TMP_Text _readyButtonText;
        [SerializeField] private Button _startButton;
        [SerializeField] private string _readyText = "Ready";
        [SerializeField] private string _notReadyText = "Not ready";

        /// <summary>
        /// Keyed by player id, so repeated connect or change events rewrite one entry instead of
        /// adding another.
        /// </summary>
        private readonly Dictionary<ulong, TMP_Text> _entries = new Dictionary<ulong, TMP_Text>();
        private ILobbyPlayersService _playersService;
        private bool _isReady;

        private void Start()
        {
            _playersService = ServiceLocator.G.Get<ILobbyPlayersService>();
            _playersService.PlayerConnected += OnPlayerChanged;
            _playersService.PlayerDataChanged += OnPlayerChanged;
            _playersService.PlayerDisconnected += OnPlayerDisconnected;

            // Players announced before this view started are read from the list.
            foreach (var player in _playersService.GetConnectedPlayers())
                OnPlayerChanged(player);

            _readyButton.onClick.AddListener(ToggleReady);
            _startButton.onClick.AddListener(StartGame);
            // NetworkServer.active holds only where the server runs, so a plain client never sees
            // Start.
            _startButton.gameObject.SetActive(NetworkServer.active);
            UpdateReadyText();
        }

        private void OnPlayerChanged(LobbyPlayerData player)
        {
            if (!_entries.TryGetValue(player.Id, out var entry))
            {
                entry = Instantiate(_playerEntryPrefab, _playersRoot);
                _entries.Add(player.Id, entry);
            }

            // For example, a ready player named Player1 shows as "Player1 - Ready".
            entry.text = $"{player.Name} - {(player.IsReady ? _readyText : _notReadyText)}";
        }

        private void OnPlayerDisconnected(LobbyPlayerData player)
        {
            // A disconnect for an id that was never shown does nothing.
            if (!_entries.TryGetValue(player.Id, out var entry)) return;

            _entries.Remove(player.Id);
            Destroy(entry.gameObject);
        }

        private void ToggleReady()
        {
            var localPlayer = GetLocalPlayer();
            if (localPlayer == null) return;

            // The flag lives only in this view, starts false for each new view and is never read
            // back from the service.
            _isReady = !_isReady;
            localPlayer.SetReady(_isReady);
            UpdateReadyText();
        }

        private void StartGame()
        {
            GetLocalPlayer()?.StartGame();
        }

        private void UpdateReadyText()
        {
            // The button names the state a click switches to, so while ready it reads "Not ready".
            if (_readyButtonText != null)
                _readyButtonText.text = _isReady ? _notReadyText : _readyText;
        }

        /// <summary>
        /// Returns null until the client has a local player object, or when that object lacks
        /// LobbyPlayer; callers then do nothing.
        /// </summary>
        private static LobbyPlayer GetLocalPlayer()
        {
            var identity = NetworkClient.localPlayer;
            return identity != null ? identity.GetComponent<LobbyPlayer>() : null;
        }

        private void OnDestroy()
        {
            _readyButton.onClick.RemoveListener(ToggleReady);
            _startButton.onClick.RemoveListener(StartGame);

            // The service is null if Start never ran, so in that case only the button listeners
            // are removed.
            if (_playersService == null) return;

            _playersService.PlayerConnected -= OnPlayerChanged;
            _playersService.PlayerDataChanged -= OnPlayerChanged;
            _playersService.PlayerDisconnected -= OnPlayerDisconnected;
        }
    }
}
