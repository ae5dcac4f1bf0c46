/*
 * Drives the pause menu from the input system's pause action. Start hides the panel, fetches the
 * input and lobby services from the service locator and wires the buttons, so pausing only works
 * after Start has run. Pausing shows the panel and moves input to the UI map, and Resume reverses
 * both; the continue button or the UI back action reach Resume. The settings button opens the
 * settings view over the menu, and Leave leaves the lobby.
 */
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.UI.Settings;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Pause
{
    public class PauseView : MonoBehaviour
    {
        [SerializeField] private GameObject _pausePanel;
        [SerializeField] private SettingsView _settingsView;
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _leaveButton;
        
        private IInputSystem _inputSystem;
        private ILobby _lobby;

        private bool _isPaused;

        private void Start()
        {
            _pausePanel.SetActive(false);

            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _lobby = ServiceLocator.G.Get<ILobby>();

            _inputSystem.PlayerPausePerformed += Pause;
            
            _continueButton.onClick.AddListener(Resume);
            _settingsButton.onClick.AddListener(OnSettingsButtonPressed);
            _leaveButton.onClick.AddListener(Leave);
        }

        private void Pause()
        {
            _pausePanel.SetActive(true);
            _inputSystem.SwitchToUI();
            // Back resumes only while the menu is open, and Resume removes this handler again.
            _inputSystem.UIBackPerformed += Resume;
        }

        private void Resume()
        {
            _pausePanel.SetActive(false);
            _inputSystem.SwitchToGameplay();
            _inputSystem.UIBackPerformed -= Resume;
        }

        private void OnSettingsButtonPressed()
        {
            _settingsView.Show();
        }

        private void Leave()
        {
            _lobby.LeaveLobby();
        }

        private void OnDestroy()
        {
            _inputSystem.PlayerPausePerformed -= Pause;
            // Covers destruction while paused; removing a handler that is not attached does
            // nothing.
            _inputSystem.UIBackPerformed -= Resume;
            
            _leaveButton.onClick.RemoveListener(Leave);
        }
    }
}
