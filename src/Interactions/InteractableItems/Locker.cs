/*
 * Extends the shared open/close behaviour with an open or close sound on every synced state
 * change.
 */
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.InteractableItems
{
    public class Locker : OpenCloseItem
    {
        [SerializeField] private AudioClip _closeAudioClip;
        [SerializeField] private AudioClip _openAudioClip;

        protected override string ItemName => "Locker";

        protected override void OnChangeState(bool oldState, bool newState)
        {
            base.OnChangeState(oldState, newState);
            // Runs after the base trigger, so the sound matches the new state.
            _audioSource.PlayOneShot(newState == true ? _openAudioClip : _closeAudioClip);
        }
    }
}
