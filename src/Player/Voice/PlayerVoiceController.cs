/*
 * Sets the voice source's volume from the voice chat volume setting and whether the mouth is
 * covered. The setting subscription and SetMouthCovered both update stored fields and call Apply.
 */
using System;
using Game.Infrastructure.Core.Services.Settings;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Voice
{
    /// <summary>
    /// Plays the player's voice at the voice chat volume; a covered mouth muffles it.
    /// </summary>
    public class PlayerVoiceController : MonoBehaviour
    {
        [SerializeField] private AudioSource _voiceSource;
        [SerializeField, Range(0f, 1f)] private float _coveredVolume = 0.3f;

        private float _volume = 1f;
        private bool _mouthCovered;
        private IDisposable _volumeSubscription;

        private void Start()
        {
            // The subscription is disposed in OnDestroy.
            _volumeSubscription = ServiceLocator.G.Get<ISettingsService>().Audio.VoiceChatVolume.Subscribe(OnVolumeChanged);
        }

        public void SetMouthCovered(bool covered)
        {
            _mouthCovered = covered;
            Apply();
        }

        private void OnVolumeChanged(float volume)
        {
            _volume = volume;
            Apply();
        }

        private void Apply()
        {
            if (_voiceSource != null)
                _voiceSource.volume = _mouthCovered ? _volume * _coveredVolume : _volume;
        }

        private void OnDestroy()
        {
            _volumeSubscription?.Dispose();
        }
    }
}
