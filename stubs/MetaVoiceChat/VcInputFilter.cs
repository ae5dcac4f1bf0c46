// Stand-in for MetaVoiceChat's input filter (MetaVoiceChat): a component the microphone input calls with each frame of samples before sending it.
using UnityEngine;

namespace MetaVoiceChat.Input
{
    public abstract class VcInputFilter : MonoBehaviour
    {
        /// <summary>Changes the frame's samples in place.</summary>
        public abstract void Filter(float[] samples);
    }
}
