// Stand-in for MetaVoiceChat.Input.Mic.VcMicAudioInput (MetaVoiceChat): a microphone input that, while recording, takes a
// frame each game frame from its selected device on its player's machine (fed by the host side, silence when none), runs it
// through the input filters on the player and sends it as that player's voice.
using Mirror;
using MetaVoiceChat.Output;
using UnityEngine;

namespace MetaVoiceChat.Input.Mic
{
    /// <summary>Records while enabled (push-to-talk toggles enabled).</summary>
    public class VcMicAudioInput : MonoBehaviour
    {
        internal const int Frequency = 48000;

        /// <summary>The device recorded from; null is the system default.</summary>
        public string SelectedDevice { get; private set; }
        public bool IsRecording { get; private set; }

        private void OnEnable() => IsRecording = true;
        private void OnDisable() => IsRecording = false;

        public void SetSelectedDevice(string device) => SelectedDevice = device;

        public void RestartRecording()
        {
            if (isActiveAndEnabled) IsRecording = true;
        }

        private void Update()
        {
            var connection = TryGetComponent(out NetworkIdentity identity) ? identity.connectionToClient : null;
            if (!IsRecording || connection == null) return;
            var frame = StandIn.Media.Record(connection.connectionId, SelectedDevice, Mathf.RoundToInt(Time.deltaTime * Frequency));
            foreach (var filter in GetComponents<VcInputFilter>()) filter.Filter(frame);
            GetComponent<VcAudioOutput>().Send(frame);
        }
    }
}
