// Stand-in for UnityEngine.UI.Selectable, Button, Toggle and Slider (Unity UI): values and events; the host clicks through StandIn.Media.Click.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// Only active-and-enabled counts here, while Unity UI also needs the interactable flag and
        /// any parent CanvasGroups to allow it.
        /// </summary>
        public bool IsInteractable() => isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool _isOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Reclamping here never raises onValueChanged, while Unity UI raises it when a new limit
        /// moves the value.
        /// </summary>
        public float minValue { get => _minValue; set { _minValue = value; SetValueWithoutNotify(_value); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; SetValueWithoutNotify(_value); } }

        public float value
        {
            get => _value;
            set
            {
                float old = _value;
                SetValueWithoutNotify(value);
                if (_value != old) onValueChanged.Invoke(_value);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp(input, _minValue, _maxValue);
    }
}
