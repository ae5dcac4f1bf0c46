// Stand-in for UnityEngine.VFX.VisualEffect (Visual Effect Graph): play state, exposed floats and sent events kept for reading; no particles.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        internal bool Playing;
        internal readonly List<string> Events = new List<string>();
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public void Play() => Playing = true;
        public void Stop() => Playing = false;
        public void SendEvent(string eventName) => Events.Add(eventName);

        public void SetFloat(string name, float f) => SetFloat(Shader.PropertyToID(name), f);
        public void SetFloat(int nameID, float f) => _floats[nameID] = f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var f) ? f : 0f;
    }
}
