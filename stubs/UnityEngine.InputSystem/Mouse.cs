// Stand-in for UnityEngine.InputSystem.Mouse and Controls.Vector2Control (Input System): the one mouse and its delta.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        Mouse() { }

        public static Mouse current { get; } = new Mouse();
        public Vector2Control delta { get; } = new Vector2Control("<Mouse>/delta");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        readonly string path;
        internal Vector2Control(string path) { this.path = path; }
        public Vector2 ReadValue() => InputState.Control(path);
    }
}
