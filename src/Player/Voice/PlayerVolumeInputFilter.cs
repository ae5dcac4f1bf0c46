/*
 * A microphone input filter that multiplies every sample in place by a gain that cannot go below
 * zero.
 */
using MetaVoiceChat.Input;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Voice
{
    /// <summary>
    /// The gain applied to the local microphone's samples.
    /// </summary>
    public class PlayerVolumeInputFilter : VcInputFilter
    {
        [SerializeField] private float _volume = 1f;

        public void ChangeVolume(float volume)
        {
            // Negative gains become 0, which silences the microphone rather than flipping the
            // signal.
            _volume = Mathf.Max(0f, volume);
        }

        public override void Filter(float[] samples)
        {
            for (int i = 0; i < samples.Length; i++)
                samples[i] *= _volume;
        }
    }
}
