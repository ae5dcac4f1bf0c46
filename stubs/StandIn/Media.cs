// Host side of the media stand-ins: placeholder assets, microphone samples, clicking UI by object name, reading animator,
// audio, voice, VFX and global shader state.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

namespace StandIn
{
    public sealed class AudioPlay
    {
        public readonly AudioSource Source;
        public readonly AudioClip Clip;
        public readonly float Volume;
        public readonly bool OneShot;
        public readonly float Time;

        internal AudioPlay(AudioSource source, AudioClip clip, float volume, bool oneShot)
        {
            Source = source;
            Clip = clip;
            Volume = volume;
            OneShot = oneShot;
            Time = UnityEngine.Time.time;
        }
    }

    public static class Media
    {
        public const string DefaultMicrophone = "Default Microphone";

        // What Microphone.devices reports; back to the one default device on Engine.Reset.
        public static readonly List<string> MicrophoneDevices = new List<string> { DefaultMicrophone };

        static readonly Dictionary<(int, string), Queue<float>> Microphones = new Dictionary<(int, string), Queue<float>>();
        internal static readonly Dictionary<Mirror.NetworkIdentity, float[]> VoiceSent = new Dictionary<Mirror.NetworkIdentity, float[]>();

        static Media() => Engine.Resetting += () =>
        {
            MicrophoneDevices.Clear();
            MicrophoneDevices.Add(DefaultMicrophone);
            Microphones.Clear();
            VoiceSent.Clear();
        };

        // Samples a microphone device records next, in order, on the machine of that connection: 0 is the host's own;
        // a remote player's connection id makes that player speak.
        public static void FeedMicrophone(string device, float[] samples, int connectionId = 0)
        {
            if (!Microphones.TryGetValue((connectionId, device), out var queue)) Microphones[(connectionId, device)] = queue = new Queue<float>();
            foreach (float sample in samples) queue.Enqueue(sample);
        }

        // The device's next count samples (null is the default device); silence once its samples run out.
        internal static float[] Record(int connectionId, string device, int count)
        {
            var frame = new float[count];
            if (Microphones.TryGetValue((connectionId, device ?? DefaultMicrophone), out var queue))
                for (int i = 0; i < count && queue.Count > 0; i++) frame[i] = queue.Dequeue();
            return frame;
        }

        // The voice frame that player last sent (after its input filters), null before any.
        public static float[] LastVoiceFrame(Mirror.NetworkIdentity player) => VoiceSent.TryGetValue(player, out var frame) ? frame : null;

        public static AudioClip Clip(string name, float length) => new AudioClip(name, length);
        public static UnityEngine.Sprite Sprite(string name) => new UnityEngine.Sprite { name = name };
        public static Texture2D Texture(string name) => new Texture2D(1, 1) { name = name };
        public static UnityEngine.Material Material(string name) => new UnityEngine.Material((Shader)null) { name = name };
        public static RuntimeAnimatorController Controller(string name) => new RuntimeAnimatorController { name = name };
        public static AnimatorOverrideController OverrideController(string name, RuntimeAnimatorController baseController) =>
            new AnimatorOverrideController { name = name, runtimeAnimatorController = baseController };

        // Clicks the first active, interactable Button (else Toggle) on an object of that name; false when there is none.
        public static bool Click(string gameObjectName)
        {
            var button = Object.FindObjectsOfType<Button>()
                .FirstOrDefault(b => b.gameObject.name == gameObjectName && b.IsInteractable());
            if (button != null)
            {
                button.onClick.Invoke();
                return true;
            }
            var toggle = Object.FindObjectsOfType<Toggle>()
                .FirstOrDefault(t => t.gameObject.name == gameObjectName && t.IsInteractable());
            if (toggle == null) return false;
            toggle.isOn = !toggle.isOn;
            return true;
        }

        // Every Play and PlayOneShot since the last Engine.Reset, in order.
        public static IReadOnlyList<AudioPlay> AudioPlays => AudioSource.Plays;

        // Triggers set and not yet reset (nothing consumes them here).
        public static IReadOnlyList<string> Triggers(Animator animator) => animator.Triggers.Select(Animator.NameOf).ToList();
        // Every SetTrigger call, in order.
        public static IReadOnlyList<string> FiredTriggers(Animator animator) => animator.FiredTriggers.Select(Animator.NameOf).ToList();
        // Every Play and CrossFade, in order.
        public static IReadOnlyList<string> PlayedStates(Animator animator) => animator.Played.Select(Animator.NameOf).ToList();

        public static bool IsPlaying(VisualEffect effect) => effect.Playing;

        // The global shader vector of that name (Shader.SetGlobalVector), zero when none was set.
        public static Vector4 GlobalVector(string name) => Shader.Globals.Get<Vector4>(Shader.PropertyToID(name));

        // The vector of that name in the renderer's property block, zero when none was set.
        public static Vector4 BlockVector(Renderer renderer, string name)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.Props.Get<Vector4>(Shader.PropertyToID(name));
        }
    }
}
