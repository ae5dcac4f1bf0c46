// Stand-in for UnityEngine.Animator and animator controllers (Unity engine): keeps parameters, triggers, played states and layer weights; no animation.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] private RuntimeAnimatorController _controller;
        public RuntimeAnimatorController runtimeAnimatorController { get => _controller; set => _controller = value; }
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>();

        [SerializeField] private RuntimeAnimatorController _controller;
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, bool> Bools = new Dictionary<int, bool>();
        internal readonly HashSet<int> Triggers = new HashSet<int>();
        internal readonly List<int> FiredTriggers = new List<int>();
        internal readonly List<int> Played = new List<int>();
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get => _controller; set => _controller = value; }

        // CRC-32 of the UTF-8 name: the same name always gives the same hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            int hash = (int)~crc;
            Names[hash] = name;
            return hash;
        }

        internal static string NameOf(int hash) => Names.TryGetValue(hash, out var n) ? n : hash.ToString();

        public void SetFloat(int id, float value) => Floats[id] = value;
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            Floats[id] = dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime);
        }
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        /// <summary>
        /// Unity warns when the parameter is not in the controller; here any id with no stored
        /// value reads as 0 without a warning.
        /// </summary>
        public float GetFloat(int id) => Floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetInteger(int id, int value) => Ints[id] = value;
        public int GetInteger(string name) => Ints.TryGetValue(StringToHash(name), out var v) ? v : 0;

        public void SetBool(int id, bool value) => Bools[id] = value;
        public bool GetBool(string name) => Bools.TryGetValue(StringToHash(name), out var v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            // The trigger stays set until ResetTrigger; in Unity a transition that consumes it
            // would also clear it.
            Triggers.Add(id);
            FiredTriggers.Add(id);
        }
        public void ResetTrigger(int id) => Triggers.Remove(id);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// Only records the hash: layer and normalizedTime are ignored and no state changes, where
        /// Unity would start that state.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Played.Add(stateNameHash);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer, normalizedTimeOffset);

        public float GetLayerWeight(int layerIndex) =>
            _weights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => _weights[layerIndex] = weight;

        // Evaluates the animator at once in Unity; there is no pose here to evaluate.
        public void Update(float deltaTime) { }
    }
}
