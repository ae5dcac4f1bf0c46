// Stand-in for UnityEngine.InputSystem.InputAction (Input System): bindings by control path, phases and callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    internal enum InputActionPhase { Disabled, Waiting, Started, Performed }

    public class InputAction
    {
        // A binding is one control path, or a 2DVector composite with its parts' paths.
        internal sealed class Binding
        {
            public string Path;
            public string Up, Down, Left, Right;
            public bool IsComposite => Path == null;
        }

        /// <summary>
        /// Callbacks always get this empty default context here, while the Input System's context
        /// gives the action, phase, control and ReadValue.
        /// </summary>
        public struct CallbackContext { }

        public readonly struct CompositeSyntax
        {
            readonly Binding binding;
            internal CompositeSyntax(Binding binding) { this.binding = binding; }

            public CompositeSyntax With(string name, string binding)
            {
                switch (name.ToLowerInvariant())
                {
                    case "up": this.binding.Up = binding; break;
                    case "down": this.binding.Down = binding; break;
                    case "left": this.binding.Left = binding; break;
                    case "right": this.binding.Right = binding; break;
                    default: throw new ArgumentException($"2DVector has no part '{name}'");
                }
                return this;
            }
        }

        internal readonly List<Binding> bindings = new List<Binding>();
        internal InputActionPhase phase = InputActionPhase.Disabled;
        Vector2 lastValue;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled => phase != InputActionPhase.Disabled;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path) => bindings.Add(new Binding { Path = path });

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"Composite '{composite}' is not stood in; only 2DVector is.");
            var binding = new Binding();
            bindings.Add(binding);
            return new CompositeSyntax(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            phase = InputActionPhase.Waiting;
            lastValue = default;
            InputState.Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            bool wasInProgress = inProgress;
            phase = InputActionPhase.Disabled;
            InputState.Enabled.Remove(this);
            if (wasInProgress) Raise(canceled);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            var v = Read();
            // Here a float read gives the vector's length and a Vector2 read of a button gives (1,
            // 0), while the Input System throws when the type differs from the control's value
            // type.
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)v.magnitude;
            throw new InvalidOperationException($"Cannot read value of type {typeof(TValue).Name} from action '{name}'");
        }

        // The strongest of the bindings; buttons read as (1, 0).
        internal Vector2 Read()
        {
            var best = Vector2.zero;
            foreach (var b in bindings)
            {
                var v = b.IsComposite
                    ? new Vector2(InputState.Button(b.Right) - InputState.Button(b.Left), InputState.Button(b.Up) - InputState.Button(b.Down))
                    : InputState.Control(b.Path);
                if (b.IsComposite && v.sqrMagnitude > 1f) v = v.normalized;
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        /// <summary>
        /// Paths match here only as the same text ignoring case, while the Input System resolves
        /// them against device layouts, so wildcards do not match.
        /// </summary>
        internal bool Binds(string path)
        {
            foreach (var b in bindings)
                if (InputState.Same(b.Path, path) || InputState.Same(b.Up, path) || InputState.Same(b.Down, path)
                    || InputState.Same(b.Left, path) || InputState.Same(b.Right, path))
                    return true;
            return false;
        }

        // Called by the device after its state changed: buttons on their own controls' events, values every frame.
        internal void Update()
        {
            var v = Read();
            bool actuated = v.sqrMagnitude > 0f;
            if (actuated && phase == InputActionPhase.Waiting)
            {
                lastValue = v;
                phase = InputActionPhase.Started;
                Raise(started);
                if (phase != InputActionPhase.Started) return;
                phase = InputActionPhase.Performed;
                Raise(performed);
            }
            else if (actuated && type == InputActionType.Value && v != lastValue)
            {
                lastValue = v;
                Raise(performed);
            }
            else if (!actuated && inProgress)
            {
                lastValue = v;
                phase = InputActionPhase.Waiting;
                Raise(canceled);
            }
        }

        internal void ResetState()
        {
            phase = InputActionPhase.Disabled;
            lastValue = default;
        }

        void Raise(Action<CallbackContext> callback) => callback?.Invoke(default);
    }
}
