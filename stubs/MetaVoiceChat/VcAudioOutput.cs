// Stand-in for MetaVoiceChat's audio source output (MetaVoiceChat): a player's voice frames go to the server (a Command) and
// on to every client (a ClientRpc); the clients that do not own the player play them on its AudioSource as one looping stream,
// which stops when the frames stop.
using MetaVoiceChat.Input.Mic;
using Mirror;
using UnityEngine;

namespace MetaVoiceChat.Output
{
    public class VcAudioOutput : NetworkBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        private float[] _stream;
        private int _written;
        private bool _received;

        internal void Send(float[] frame) => CmdSend(frame);

        [Command]
        private void CmdSend(float[] frame)
        {
            StandIn.Media.VoiceSent[netIdentity] = frame;
            RpcPlay(frame);
        }

        [ClientRpc]
        private void RpcPlay(float[] frame)
        {
            if (isOwned) return;
            _received = true;
            if (!_audioSource.isPlaying)
            {
                _stream = new float[VcMicAudioInput.Frequency];
                _written = 0;
                _audioSource.clip = new AudioClip("Voice", _stream, VcMicAudioInput.Frequency);
                _audioSource.loop = true;
                _audioSource.Play();
            }
            foreach (float sample in frame) _stream[_written++ % _stream.Length] = sample;
        }

        private void Update()
        {
            if (!_received && _audioSource.isPlaying) _audioSource.Stop();
            _received = false;
        }
    }
}
