/*
 * Holds the field-of-view and monitor options as serializable reactive properties, with a default
 * field of view of 70.
 */
using System;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Settings
{
    [Serializable]
    public class GraphicsSettings
    {
        [field: SerializeField] public SerializableReactiveProperty<float> FOV { get; private set; } = new(70);
        [field: SerializeField] public SerializableReactiveProperty<int> Monitor { get; private set; } = new();
    }
}
