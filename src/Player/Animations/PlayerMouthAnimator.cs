/*
 * Moves fish jaw bones in step with the loudness of this player's audio source on remote copies;
 * the local player's jaws are left alone. Each late update takes the root mean square of 256
 * output samples, zeroes it below the threshold or scales and clamps it to 0 to 1, smooths it, and
 * blends each jaw between its closed and open rotation.
 */
#region

using System.Collections.Generic;
using Mirror;
using UnityEngine;

#endregion

namespace Game.Infrastructure.Core.Player.Animations
{
    public class PlayerMouthAnimator : NetworkBehaviour
    {
        [SerializeField] private List<FishJawConfig> _fishJaws = new();

        [SerializeField] private float _sensitivity = 15f;
        [SerializeField] private float _smoothness = 20f;

        [SerializeField] private float _threshold = 0.005f;

        [SerializeField] private AudioSource _audioSource;

        private float[] _samples = new float[256];

        private float _currentWeight;

        private void LateUpdate()
        {
            if (isLocalPlayer || _fishJaws.Count == 0) return;

            float volume = 0f;

            if (_audioSource != null && _audioSource.isPlaying)
                volume = GetAudioSourceVolume();

            if (volume < _threshold)
                volume = 0f;
            else
                volume = Mathf.Clamp01(volume * _sensitivity);

            // Lerp by deltaTime * 20 closes about a third of the gap per frame at 60 fps, so the
            // jaw eases rather than snapping.
            _currentWeight = Mathf.Lerp(_currentWeight, volume, Time.deltaTime * _smoothness);

            foreach (var fishJawConfig in _fishJaws)
            {
                if (fishJawConfig.JawBone != null)
                    fishJawConfig.JawBone.localEulerAngles = Vector3.Lerp(fishJawConfig.ClosedRotation,
                        fishJawConfig.OpenRotation,
                        _currentWeight);
            }
        }

        private float GetAudioSourceVolume()
        {
            _audioSource.GetOutputData(_samples, 0);
            float sum = 0f;

            for (int i = 0; i < _samples.Length; i++)
                sum += _samples[i] * _samples[i];

            // Root mean square of the samples: silence gives 0, a full-scale sine about 0.71.
            return Mathf.Sqrt(sum / _samples.Length);
        }
    }
}
