// Stand-in for MetaVoiceChat.Input.Mic.VcMicAudioInput (MetaVoiceChat): a microphone input that records its device and state, no audio.
using UnityEngine;

namespace MetaVoiceChat.Input.Mic
{
    /// <summary>Records while enabled (push-to-talk toggles enabled).</summary>
    public class VcMicAudioInput : MonoBehaviour
    {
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
    }
}
