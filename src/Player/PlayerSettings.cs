/*
 * Binds the local player's camera, microphone, push-to-talk and input volume to the settings
 * service. Each setting is subscribed to once in Start, so later changes reach its component at
 * once, and OnDestroy disposes every subscription. The service is taken from the service locator
 * in Start, so it has to be registered before this component starts.
 */
using System;
using Game.Infrastructure.Core.Player.Camera;
using Game.Infrastructure.Core.Player.Voice;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Injection.ServiceLocator;
using MetaVoiceChat.Input.Mic;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player
{
    public class PlayerSettings : MonoBehaviour
    {
        [SerializeField] private PlayerCamera _playerCamera;
        [SerializeField] private VcMicAudioInput _audioInput;
        [SerializeField] private PlayerVoicePushToTalk _playerVoicePushToTalk;
        [SerializeField] private PlayerVolumeInputFilter _playerVolumeInputFilter;

        private ISettingsService _settingsService;
        
        /// <summary>
        /// Each handle is kept only so OnDestroy can end its subscription; otherwise settings
        /// changes would keep calling into destroyed components.
        /// </summary>
        IDisposable _sensitivitySubscription;
        IDisposable _mouseAccelerationSubscription;
        IDisposable _fovSubscription;
        IDisposable _inputDeviceSubscription;
        IDisposable _pushToTalkSubscription;
        IDisposable _playerVolumeInputFilterSubscription;

        private void Start()
        {
            _settingsService = ServiceLocator.G.Get<ISettingsService>();
            
            _sensitivitySubscription = _settingsService.Input.Sensitivity.Subscribe(_playerCamera.SetSensitivity);
            _mouseAccelerationSubscription = _settingsService.Input.MouseAcceleration.Subscribe(_playerCamera.SetMouseAcceleration);
            _fovSubscription = _settingsService.Graphics.FOV.Subscribe(_playerCamera.SetFOV);
            _inputDeviceSubscription = _settingsService.Audio.InputDevice.Subscribe(OnInputDeviceChanged);
            _pushToTalkSubscription = _settingsService.Audio.PushToTalk.Subscribe(_playerVoicePushToTalk.SetEnabled);
            _playerVolumeInputFilterSubscription = _settingsService.Audio.InputVolume.Subscribe(_playerVolumeInputFilter.ChangeVolume);

            // Sensitivity, mouse acceleration, input device and input volume are also pushed once
            // by hand with their current values, so these four hold the stored setting right after
            // Start.
            _playerCamera.SetSensitivity(_settingsService.Input.Sensitivity.Value);
            _playerCamera.SetMouseAcceleration(_settingsService.Input.MouseAcceleration.Value);
            OnInputDeviceChanged(_settingsService.Audio.InputDevice.Value);
            _playerVolumeInputFilter.ChangeVolume(_settingsService.Audio.InputVolume.Value);
        }

        public void ResetMic()
        {
            _audioInput.RestartRecording();
        }
        
        private void OnInputDeviceChanged(int index)
        {
            // An index past the current device list (an unplugged device) records from the default
            // device, named null.
            var devices = Microphone.devices;
            // A negative index also selects the default device.
            _audioInput.SetSelectedDevice(index >= 0 && index < devices.Length ? devices[index] : null);
        }
        
        private void OnDestroy()
        {
            // The null checks cover an object destroyed before Start ran, when no subscription has
            // been made yet.
            _sensitivitySubscription?.Dispose();
            _mouseAccelerationSubscription?.Dispose();
            _fovSubscription?.Dispose();
            _inputDeviceSubscription?.Dispose();
            _pushToTalkSubscription?.Dispose();
            _playerVolumeInputFilterSubscription?.Dispose();
        }
    }
}
