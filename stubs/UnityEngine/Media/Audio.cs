// Stand-in for UnityEngine.AudioClip, AudioSource and Microphone (Unity engine): clips silent unless made with samples, a play
// clock driven by the frame loop, the output at the play position, a record of plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float _length;
        internal readonly float[] Samples;
        internal readonly int Frequency;
        internal AudioClip(string name, float length)
        {
            this.name = name;
            _length = length;
        }
        internal AudioClip(string name, float[] samples, int frequency) : this(name, (float)samples.Length / frequency)
        {
            Samples = samples;
            Frequency = frequency;
        }
        public float length => _length;
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<StandIn.AudioPlay> Plays = new List<StandIn.AudioPlay>();
        static readonly List<AudioSource> Sounding = new List<AudioSource>();

        static AudioSource()
        {
            StandIn.Engine.AfterUpdate += Tick;
            StandIn.Engine.Resetting += () => { Plays.Clear(); Sounding.Clear(); };
        }

        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private float _spatialBlend;
        bool _playing;
        float _time;
        readonly List<float> _oneShotsLeft = new List<float>();

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool loop { get => _loop; set => _loop = value; }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }
        public bool isPlaying => _playing || _oneShotsLeft.Count > 0;

        public void Play()
        {
            // Unity logs a warning when Play is called on a disabled or inactive source; here the
            // call returns silently and records no play.
            if (_clip == null || !isActiveAndEnabled) return;
            _playing = true;
            _time = 0f;
            Plays.Add(new StandIn.AudioPlay(this, _clip, _volume, false));
            Track();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShotsLeft.Add(clip.length);
            Plays.Add(new StandIn.AudioPlay(this, clip, _volume, true));
            Track();
        }

        public void Stop()
        {
            _playing = false;
            _time = 0f;
            _oneShotsLeft.Clear();
        }

        // The last samples.Length samples of the clip up to the play position, at the source's volume; silence when the clip
        // has no samples, before its start and when not playing. One channel.
        public void GetOutputData(float[] samples, int channel)
        {
            var data = _playing ? _clip.Samples : null;
            int end = data == null ? 0 : Mathf.RoundToInt(_time * _clip.Frequency);
            for (int i = 0; i < samples.Length; i++)
            {
                int j = end - samples.Length + i;
                if (_loop && data != null) j = (j % data.Length + data.Length) % data.Length;
                samples[i] = data != null && j >= 0 && j < data.Length ? data[j] * _volume : 0f;
            }
        }

        void Track()
        {
            if (!Sounding.Contains(this)) Sounding.Add(this);
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (var s in Sounding.ToArray())
            {
                if (s == null || !s.isActiveAndEnabled) s.Stop();
                else s.Advance(dt);
                if (!s.isPlaying) Sounding.Remove(s);
            }
        }

        void Advance(float dt)
        {
            for (int i = _oneShotsLeft.Count - 1; i >= 0; i--)
                if ((_oneShotsLeft[i] -= dt) <= 0f) _oneShotsLeft.RemoveAt(i);
            if (!_playing) return;
            _time += dt;
            float len = _clip != null ? _clip.length : 0f;
            if (_time < len) return;
            if (_loop && len > 0f) _time %= len;
            else if (!_loop)
            {
                _playing = false;
                _time = 0f;
            }
        }
    }

    public static class Microphone
    {
        public static string[] devices => StandIn.Media.MicrophoneDevices.ToArray();
    }
}
