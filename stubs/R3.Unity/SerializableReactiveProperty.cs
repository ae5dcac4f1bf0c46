// Stand-in for R3.SerializableReactiveProperty<T> (R3's Unity part): a ReactiveProperty whose value JsonUtility saves and loads.
using System;
using UnityEngine;

namespace R3
{
    [Serializable]
    public class SerializableReactiveProperty<T> : ReactiveProperty<T>, ISerializationCallbackReceiver
    {
        [SerializeField] T value;

        public SerializableReactiveProperty() : this(default) { }
        public SerializableReactiveProperty(T value) : base(value) { this.value = value; }

        void ISerializationCallbackReceiver.OnBeforeSerialize() => value = Value;
        void ISerializationCallbackReceiver.OnAfterDeserialize() => Value = value;
    }
}
