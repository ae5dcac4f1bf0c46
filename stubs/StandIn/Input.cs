// Stand-in host API for the Input System's keyboard-and-mouse device: the host presses and releases controls by path.
using UnityEngine;
using UnityEngine.InputSystem;

namespace StandIn
{
    public static class Input
    {
        /// <summary>Press a control by path, e.g. "&lt;Keyboard&gt;/space", "&lt;Mouse&gt;/leftButton"; applied at the next frame's start.</summary>
        public static void Press(string controlPath) => InputState.Queue(controlPath, true);
        public static void Release(string controlPath) => InputState.Queue(controlPath, false);
        /// <summary>Adds to "&lt;Mouse&gt;/delta" for the next frame; it reads zero again the frame after.</summary>
        public static void MoveMouse(Vector2 delta) => InputState.MoveMouse(delta);
    }
}
