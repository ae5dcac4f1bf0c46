using System;
using Game.Infrastructure.Core.Player.Charge;
using Mirror;
using Steamworks;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Core.Player
{
    /// <summary>
    /// The player's Steam identity. The owner sends its SteamId on start and the server then loads
    /// the player's save. The local player also reports spectating (dead) and its environment.
    /// </summary>
    public class SteamPlayer : NetworkBehaviour
    {
        public static SteamPlayer Instance { get; private set; }

        public static event Action<SteamPlayer> LocalPlayerSpawned;
        public static event Action<SteamPlayer> LocalPlayerDestroyed;

        /// <summary>
        /// Local player only: true when it died, false when it came back.
        /// </summary>
        public event Action<bool> SpectatingChanged;

        /// <summary>
        /// Local player only: the scene it is now in; "GenerationTest" is the station.
        /// </summary>
        public event Action<string> LocalEnvironmentChanged;

        [SyncVar] private string _steamId;

        private PlayerCharge _charge;
        private bool _isSpectating;
        private string _environment;

        public string SteamId => _steamId;

        public override void OnStartLocalPlayer()
        {
            Instance = this;
            _environment = gameObject.scene.name;

            if (TryGetComponent(out _charge))
                _charge.ClientChargeChanged += OnChargeChanged;

            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;

            // Raised first: the views bound here then see the slots the server restores from the save.
            LocalPlayerSpawned?.Invoke(this);
            CmdSetSteamId(SteamUser.GetSteamID().m_SteamID.ToString());
        }

        [Command]
        private void CmdSetSteamId(string steamId)
        {
            _steamId = steamId;

            if (TryGetComponent(out PlayerSaves saves))
                saves.Load();
        }

        private void OnChargeChanged(float charge)
        {
            if (_charge.IsDead == _isSpectating) return;

            _isSpectating = _charge.IsDead;
            SpectatingChanged?.Invoke(_isSpectating);
        }

        /// <summary>
        /// An additively loaded scene (the station) is where the trip happens; when it unloads the
        /// player is back in its own scene.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Additive)
                SetEnvironment(scene.name);
        }

        private void OnSceneUnloaded(Scene scene)
        {
            if (scene.name == _environment)
                SetEnvironment(gameObject.scene.name);
        }

        private void SetEnvironment(string sceneName)
        {
            if (sceneName == _environment) return;

            _environment = sceneName;
            LocalEnvironmentChanged?.Invoke(sceneName);
        }

        private void OnDestroy()
        {
            if (Instance != this) return;

            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;

            if (_charge != null)
                _charge.ClientChargeChanged -= OnChargeChanged;

            Instance = null;
            LocalPlayerDestroyed?.Invoke(this);
        }
    }
}
