/*
 * Plays a drop sound followed by a looping shred sound for a set time, restarting the sequence
 * whenever it is triggered again. Each call cancels and disposes the previous sequence's token
 * source and starts a new one linked to this object's destruction.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems.Shredder
{
    public class ShredderAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private AudioClip _dropSound;
        [SerializeField] private AudioClip _shredSound;
        [SerializeField] private float _shredDuration = 3f;
        [Range(0f, 1f)]
        [SerializeField] private float _shredVolume = 1f;
        
        private CancellationTokenSource _sequenceCts;

        public void PlayShredSequence()
        {
            _sequenceCts?.Cancel();
            _sequenceCts?.Dispose();
            // Linking to the destroy token ends the wait if the component is destroyed, and
            // OnDestroy also cancels the stored source.
            _sequenceCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            
            PlayShredSequenceAsync(_sequenceCts.Token).Forget();
        }

        private async UniTaskVoid PlayShredSequenceAsync(CancellationToken token)
        {
            if (_audioSource == null)
                return;
            
            if (_dropSound != null)
            {
                _audioSource.PlayOneShot(_dropSound);
            }

            if (_shredSound != null)
            {
                _audioSource.clip = _shredSound;
                _audioSource.volume = _shredVolume;
                _audioSource.loop = true;
                _audioSource.Play();

                // If a newer call cancels this wait, the Stop below is skipped and the new
                // sequence takes over the looping source.
                await UniTask.WaitForSeconds(_shredDuration, cancellationToken: token);

                _audioSource.Stop();
            }
        }

        private void OnDestroy()
        {
            _sequenceCts?.Cancel();
            _sequenceCts?.Dispose();
        }
    }
}
