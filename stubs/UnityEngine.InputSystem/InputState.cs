// Stand-in for the Input System's device state and update (Input System): one keyboard-and-mouse, driven by StandIn.Input.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    internal static class InputState
    {
        internal static readonly List<InputAction> Enabled = new List<InputAction>();
        static readonly HashSet<string> pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Queue<(string path, bool down)> events = new Queue<(string, bool)>();
        static Vector2 pendingDelta, delta;

        static InputState()
        {
            StandIn.Engine.FrameStarted += Update;
            StandIn.Engine.Resetting += Clear;
        }

        internal static void Queue(string path, bool down) => events.Enqueue((path, down));
        internal static void MoveMouse(Vector2 d) => pendingDelta += d;

        internal static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static bool IsDelta(string path) => Same(path, "<Mouse>/delta") || Same(path, "<Pointer>/delta");

        internal static float Button(string path) => path != null && pressed.Contains(path) ? 1f : 0f;
        internal static Vector2 Control(string path) => IsDelta(path) ? delta : new Vector2(Button(path), 0f);

        // Events queued since the last frame are applied in order; button actions react to their controls' events,
        // value actions are re-read every frame (the mouse delta lasts one frame).
        static void Update()
        {
            delta = pendingDelta;
            pendingDelta = Vector2.zero;
            while (events.Count > 0)
            {
                var (path, down) = events.Dequeue();
                if (!(down ? pressed.Add(path) : pressed.Remove(path))) continue;
                foreach (var action in Enabled.ToArray())
                    if (action.enabled && action.type == InputActionType.Button && action.Binds(path)) action.Update();
            }
            foreach (var action in Enabled.ToArray())
                if (action.enabled && action.type != InputActionType.Button) action.Update();
        }

        static void Clear()
        {
            foreach (var action in Enabled) action.ResetState();
            Enabled.Clear();
            pressed.Clear();
            events.Clear();
            pendingDelta = delta = Vector2.zero;
        }
    }
}
