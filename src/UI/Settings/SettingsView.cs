/*
 * Start resolves the settings service and binds each control one way, from control to property.
 * Property changes reach the controls only when Refresh runs from Start or Show. Most controls are
 * null-checked and may be left unassigned. Show and Hide add and remove the back-action
 * subscription as a pair.
 */
using System.Linq;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Services.Settings;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Infrastructure.Core.UI.Settings
{
    /// <summary>
    /// One control per setting, written straight into the settings' reactive values; closing saves
    /// them.
    /// </summary>
    public class SettingsView : MonoBehaviour
    {
        /// <summary>
        /// Its active state stands for "shown"; Start and Show read it to decide whether to refresh
        /// and subscribe.
        /// </summary>
        [SerializeField] private GameObject _panel;
        [SerializeField] private Button _closeButton;

        [Header("Input")]
        [SerializeField] private Slider _sensitivitySlider;
        [SerializeField] private Slider _mouseAccelerationSlider;

        [Header("Graphics")]
        [SerializeField] private Slider _fovSlider;
        [SerializeField] private TMP_Dropdown _monitorDropdown;

        [Header("Audio")]
        [SerializeField] private TMP_Dropdown _inputDeviceDropdown;
        [SerializeField] private Toggle _pushToTalkToggle;
        [SerializeField] private Slider _inputVolumeSlider;
        [SerializeField] private Slider _masterVolumeSlider;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _sfxVolumeSlider;
        [SerializeField] private Slider _voiceChatVolumeSlider;

        /// <summary>
        /// Null until Start runs, which Show uses to tell whether Refresh can run yet.
        /// </summary>
        private ISettingsService _settings;

        private void Start()
        {
            _settings = ServiceLocator.G.Get<ISettingsService>();

            // Each listener writes on every change of the control, slider drags included, not only
            // on release.
            Bind(_sensitivitySlider, _settings.Input.Sensitivity);
            Bind(_mouseAccelerationSlider, _settings.Input.MouseAcceleration);
            Bind(_fovSlider, _settings.Graphics.FOV);
            Bind(_monitorDropdown, _settings.Graphics.Monitor);
            Bind(_inputDeviceDropdown, _settings.Audio.InputDevice);
            Bind(_inputVolumeSlider, _settings.Audio.InputVolume);
            Bind(_masterVolumeSlider, _settings.Audio.MasterVolume);
            Bind(_musicVolumeSlider, _settings.Audio.MusicVolume);
            Bind(_sfxVolumeSlider, _settings.Audio.SfxVolume);
            Bind(_voiceChatVolumeSlider, _settings.Audio.VoiceChatVolume);

            if (_pushToTalkToggle != null)
                _pushToTalkToggle.onValueChanged.AddListener(v => _settings.Audio.PushToTalk.Value = v);

            _closeButton.onClick.AddListener(Hide);

            // Start runs once the object is first active, so a Show before it must refresh here.
            if (!_panel.activeSelf)
                return;

            Refresh();
        }

        /// <summary>
        /// Checking activeSelf before activating means repeated Show calls add Hide to the back
        /// action only once.
        /// </summary>
        public void Show()
        {
            // While shown, the UI back action closes the panel as the close button does.
            if (!_panel.activeSelf)
                ServiceLocator.G.Get<IInputSystem>().UIBackPerformed += Hide;
            _panel.SetActive(true);

            // Before Start the service is not fetched yet; Start refreshes instead, finding the
            // panel active.
            if (_settings != null)
                Refresh();
        }

        private void Hide()
        {
            ServiceLocator.G.Get<IInputSystem>().UIBackPerformed -= Hide;
            _panel.SetActive(false);
            // Saves on every close, whether or not anything changed.
            _settings.Save();
        }

        /// <summary>
        /// Puts the current values into the controls without raising their change events.
        /// </summary>
        private void Refresh()
        {
            // Options are rebuilt on each Refresh and the stored value is an index, so it selects
            // whichever device is now at that position.
            if (_inputDeviceDropdown != null)
            {
                _inputDeviceDropdown.ClearOptions();
                _inputDeviceDropdown.AddOptions(Microphone.devices.ToList());
            }

            // Writing without notify keeps the Bind listeners from firing and pushing the same
            // values back into the properties.
            Set(_sensitivitySlider, _settings.Input.Sensitivity.Value);
            Set(_mouseAccelerationSlider, _settings.Input.MouseAcceleration.Value);
            Set(_fovSlider, _settings.Graphics.FOV.Value);
            Set(_inputVolumeSlider, _settings.Audio.InputVolume.Value);
            Set(_masterVolumeSlider, _settings.Audio.MasterVolume.Value);
            Set(_musicVolumeSlider, _settings.Audio.MusicVolume.Value);
            Set(_sfxVolumeSlider, _settings.Audio.SfxVolume.Value);
            Set(_voiceChatVolumeSlider, _settings.Audio.VoiceChatVolume.Value);

            // The monitor options are not rebuilt here; the stored index is applied to whatever
            // options the dropdown already has.
            if (_monitorDropdown != null)
                _monitorDropdown.SetValueWithoutNotify(_settings.Graphics.Monitor.Value);
            if (_inputDeviceDropdown != null)
            {
                _inputDeviceDropdown.SetValueWithoutNotify(_settings.Audio.InputDevice.Value);
                // Updates the caption to match the value set without notify after the options were
                // replaced.
                _inputDeviceDropdown.RefreshShownValue();
            }
            if (_pushToTalkToggle != null)
                _pushToTalkToggle.SetIsOnWithoutNotify(_settings.Audio.PushToTalk.Value);
        }

        /// <summary>
        /// Example: dragging the FOV slider to 90 sets Graphics.FOV.Value to 90 at once; saving
        /// waits for Hide.
        /// </summary>
        private static void Bind(Slider slider, ReactiveProperty<float> property)
        {
            if (slider != null)
                slider.onValueChanged.AddListener(v => property.Value = v);
        }

        /// <summary>
        /// Stores the selected index, not the option text.
        /// </summary>
        private static void Bind(TMP_Dropdown dropdown, ReactiveProperty<int> property)
        {
            if (dropdown != null)
                dropdown.onValueChanged.AddListener(v => property.Value = v);
        }

        private static void Set(Slider slider, float value)
        {
            if (slider != null)
                slider.SetValueWithoutNotify(value);
        }

        private void OnDestroy()
        {
            if (_closeButton != null)
                _closeButton.onClick.RemoveListener(Hide);
            // Removed here as well because the view can be destroyed while still shown and
            // subscribed.
            var inputSystem = ServiceLocator.G.Get<IInputSystem>();
            if (inputSystem != null)
                inputSystem.UIBackPerformed -= Hide;
        }
    }
}
