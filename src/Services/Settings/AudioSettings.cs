/*
 * Groups the audio options as serializable reactive properties, so that JsonUtility can save them
 * and subscribers can react when a value changes.
 */
using System;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Settings
{
    [Serializable]
    public class AudioSettings
    {
        /// <summary>
        /// The private setters keep each property object fixed, so callers change the Value inside
        /// it; this way subscriptions stay attached to the same instance.
        /// </summary>
        [field: SerializeField] public SerializableReactiveProperty<int> InputDevice { get; private set; } = new();
        [field: SerializeField] public SerializableReactiveProperty<bool> PushToTalk { get; private set; } = new();
        [field: SerializeField] public SerializableReactiveProperty<float> InputVolume { get; private set; } = new(1);
        [field: SerializeField] public SerializableReactiveProperty<float> MasterVolume { get; private set; } = new(0.5f);
        [field: SerializeField] public SerializableReactiveProperty<float> MusicVolume { get; private set; } = new(0.25f);
        [field: SerializeField] public SerializableReactiveProperty<float> SfxVolume { get; private set; } = new(0.5f);
        [field: SerializeField] public SerializableReactiveProperty<float> VoiceChatVolume { get; private set; } = new(0.5f);
    }
}
