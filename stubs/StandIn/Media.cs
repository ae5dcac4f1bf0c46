// Host side of the media stand-ins: placeholder assets, clicking UI by object name, reading animator, audio, VFX and
// global shader state.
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

        static Media() => Engine.Resetting += () =>
        {
            MicrophoneDevices.Clear();
            MicrophoneDevices.Add(DefaultMicrophone);
        };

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
    }
}
