/*
 * Switches the local microphone input on and off. The talk key's start and finish events and
 * SetEnabled each update a flag and call Apply, which turns the microphone on when push-to-talk is
 * off or the key is held.
 */
using Game.Infrastructure.Core.Input;
using MetaVoiceChat.Input.Mic;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Voice
{
    /// <summary>
    /// With push-to-talk on, the local microphone sends only while the talk key is held; with it
    /// off the microphone always sends.
    /// </summary>
    public class PlayerVoicePushToTalk : NetworkBehaviour
    {
        [SerializeField] private VcMicAudioInput _micInput;

        private IInputSystem _inputSystem;
        private bool _pushToTalk;
        private bool _talking;

        public void SetEnabled(bool pushToTalk)
        {
            _pushToTalk = pushToTalk;
            Apply();
        }

        public override void OnStartLocalPlayer()
        {
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _inputSystem.VoiceTalkPerformed += OnTalkStarted;
            _inputSystem.VoiceTalkFinished += OnTalkFinished;
            // Applied once at start, so the microphone matches a mode set before input was bound.
            Apply();
        }

        private void OnTalkStarted()
        {
            _talking = true;
            Apply();
        }

        private void OnTalkFinished()
        {
            _talking = false;
            Apply();
        }

        private void Apply()
        {
            if (_micInput != null)
                _micInput.enabled = !_pushToTalk || _talking;
        }

        private void OnDestroy()
        {
            // Only the local player subscribed to input, so other copies skip this.
            if (_inputSystem == null) return;

            _inputSystem.VoiceTalkPerformed -= OnTalkStarted;
            _inputSystem.VoiceTalkFinished -= OnTalkFinished;
        }
    }
}
