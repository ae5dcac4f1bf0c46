// Stand-in for UnityEngine.InputSystem.InputActionMap (Input System): a named set of actions enabled together.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>
        /// The name is dropped here, while the Input System's map keeps it.
        /// </summary>
        public InputActionMap(string name = null) { }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            actions.Add(action);
            return action;
        }

        public void Enable() { foreach (var a in actions) a.Enable(); }
        public void Disable() { foreach (var a in actions) a.Disable(); }
    }
}
