// Stand-in for UnityEngine.VFX.VisualEffect (Visual Effect Graph): play state and exposed floats kept for reading; no particles.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        internal bool Playing;
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public void Play() => Playing = true;
        public void Stop() => Playing = false;

        public void SetFloat(string name, float f) => _floats[Shader.PropertyToID(name)] = f;
        public float GetFloat(string name) => _floats.TryGetValue(Shader.PropertyToID(name), out var f) ? f : 0f;
    }
}
