/*
 * Plays the ship's sound effects: door open and close, lever pulls, a repeated alarm, and engine
 * acceleration or deceleration linked to a looping ambient track. The timed parts run as
 * fire-and-forget UniTask sequences whose delays use the component's destroy cancellation token.
 * Each sequence catches the cancellation, so destroying the object simply stops it. Acceleration
 * starts the ambient after its delay, deceleration stops it after its delay, and a lever pull
 * schedules a second clip.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Infrastructure.Core.Ship
{
    public class ShipAudio : MonoBehaviour
    {
        [Header("Doors")]
        [SerializeField] private AudioSource _doorAudioSource;
        [SerializeField] private AudioClip _doorOpenClip;
        [SerializeField] private AudioClip _doorCloseClip;

        [Header("Audio Sources")]
        [SerializeField] private AudioSource _effectsAudioSource;
        [SerializeField] private AudioSource _ambientAudioSource;
        [SerializeField] private AudioSource _engineAudioSource;

        [Header("Interaction Clips")]
        [SerializeField] private AudioClip _leverClip;
        [SerializeField] private AudioClip _ambientClip;

        [Header("Engine Clips & Delays")]
        [SerializeField] private AudioClip _accelClip;
        [SerializeField] private AudioClip _decelClip;
        [SerializeField] private float _accelAmbientDelay;
        [SerializeField] private float _decelAmbientDelay;
        
        [Header("Flasher / Alarm Sequence")]
        [SerializeField] private AudioClip _flasherClip;
        [SerializeField] private float _flasherStartDelay;
        [SerializeField] private int _flasherRepeatCount;
        [SerializeField] private float _flasherInterval;

        [Header("Additional Delayed Lever Sound")]
        [SerializeField] private AudioClip _extraLeverClip;
        [SerializeField] private float _extraLeverClipDelay;

        public void DoorStateChanged(bool open)
        {
            _doorAudioSource.PlayOneShot(open ? _doorOpenClip : _doorCloseClip);
        }

        public void PlayLeverSound()
        {
            _effectsAudioSource.PlayOneShot(_leverClip);
            // Forget starts the delayed extra clip without awaiting it, so this call returns at
            // once.
            PlayExtraLeverSound().Forget();
        }
        
        public void PlayFlasherSound()
        {
            PlayFlasherSequence().Forget();
        }

        public void PlayAmbient()
        {
            // An ambient track that is already playing is left alone, so repeated calls do not
            // restart it from the beginning.
            if (_ambientAudioSource.isPlaying) return;
            
            _ambientAudioSource.clip = _ambientClip;
            _ambientAudioSource.Play();
        }

        private void StopAmbient()
        {
            if (_ambientAudioSource.isPlaying)
                _ambientAudioSource.Stop();
        }

        public async UniTaskVoid StartDecelerationSequence()
        {
            try
            {
                // A missing deceleration clip skips only the sound; the ambient still stops after
                // the delay.
                if (_decelClip != null)
                    _engineAudioSource.PlayOneShot(_decelClip);

                await UniTask.Delay(TimeSpan.FromSeconds(_decelAmbientDelay), 
                    cancellationToken: destroyCancellationToken);

                StopAmbient();
            }
            catch (OperationCanceledException) { }
        }

        public async UniTaskVoid StartAccelerationSequence()
        {
            try
            {
                // A missing acceleration clip skips only the sound; the ambient still starts after
                // the delay.
                if (_accelClip != null)
                    _engineAudioSource.PlayOneShot(_accelClip);

                await UniTask.Delay(TimeSpan.FromSeconds(_accelAmbientDelay), 
                    cancellationToken: destroyCancellationToken);

                PlayAmbient();
            }
            catch (OperationCanceledException) { }
        }
        
        private async UniTaskVoid PlayFlasherSequence()
        {
            try
            {
                // A start delay of zero or less plays the first flash at once.
                if (_flasherStartDelay > 0)
                    await UniTask.Delay(TimeSpan.FromSeconds(_flasherStartDelay), cancellationToken: destroyCancellationToken);

                // A repeat count of zero or less plays nothing.
                for (int i = 0; i < _flasherRepeatCount; i++)
                {
                    _effectsAudioSource.PlayOneShot(_flasherClip);

                    // There is no wait after the last play. With a count of 3 and an interval of
                    // 0.5, the flashes play at 0, 0.5 and 1 second after the start delay.
                    if (i < _flasherRepeatCount - 1)
                        await UniTask.Delay(TimeSpan.FromSeconds(_flasherInterval), cancellationToken: destroyCancellationToken);
                }
            }
            catch (OperationCanceledException) { }
        }

        private async UniTaskVoid PlayExtraLeverSound()
        {
            try
            {
                // A delay of zero or less plays the extra clip at once, on the same source as the
                // lever clip.
                if (_extraLeverClipDelay > 0)
                    await UniTask.Delay(TimeSpan.FromSeconds(_extraLeverClipDelay), cancellationToken: destroyCancellationToken);

                _effectsAudioSource.PlayOneShot(_extraLeverClip);
            }
            catch (OperationCanceledException) { }
        }
    }
}
