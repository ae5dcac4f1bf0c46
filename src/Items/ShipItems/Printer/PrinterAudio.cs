/*
 * Plays a single print clip on an assigned audio source and stops it on request; each method does
 * nothing when the source, or for playback the clip, is unassigned.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Items.ShipItems.Printer
{
    public class PrinterAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private AudioClip _printSound;

        public void PlayPrintSound()
        {
            if (_audioSource == null || _printSound == null)
                return;
            
            _audioSource.clip = _printSound;
            _audioSource.Play();
        }
        
        public void StopSound()
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }
        }
    }
}
