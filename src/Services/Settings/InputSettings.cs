/*
 * Holds mouse sensitivity and acceleration as serializable reactive properties, with defaults of
 * 10 and 1.
 */
using System;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Settings
{
    [Serializable]
    public class InputSettings
    {
        [field: SerializeField] public SerializableReactiveProperty<float> Sensitivity { get; private set; } = new(10);
        [field: SerializeField] public SerializableReactiveProperty<float> MouseAcceleration { get; private set; } = new(1);
    }
}
