/*
 * Builds four input action maps in code and exposes their actions as readonly fields for the input
 * service to read and subscribe to. Each nested map creates its InputActionMap in the base
 * constructor, then adds its actions in its own constructor through the Button and Value helpers.
 * So every action exists, with its bindings, as soon as the wrapper is constructed. Enable turns
 * all four maps on together.
 */
using UnityEngine.InputSystem;

namespace Game.Infrastructure.Core.Input
{
    /// <summary>
    /// The input-actions asset's generated wrapper in its plainest form: one map per group, with
    /// the default keyboard-and-mouse bindings. Back is the right mouse button because it also
    /// serves as the alt-use hold; Escape is Pause in gameplay and Back in UI.
    /// </summary>
    public class PlayerInputActions
    {
        public readonly PlayerActions Player = new();
        public readonly HotbarActions Hotbar = new();
        public readonly UIActions UI = new();
        public readonly VoiceActions Voice = new();

        /// <summary>
        /// Enables the maps in a fixed order. To leave one group inactive, call Disable on that map
        /// afterwards.
        /// </summary>
        public void Enable()
        {
            Player.Enable();
            Hotbar.Enable();
            UI.Enable();
            Voice.Enable();
        }

        /// <summary>
        /// Owns one InputActionMap named after its group and keeps it private, so subclasses can
        /// only add actions through the protected helpers during construction.
        /// </summary>
        public abstract class ActionMap
        {
            private readonly InputActionMap _map;

            protected ActionMap(string name) => _map = new InputActionMap(name);

            /// <summary>
            /// Adds a button action with a single binding path and returns it for the subclass to
            /// store.
            /// </summary>
            protected InputAction Button(string name, string binding) =>
                _map.AddAction(name, InputActionType.Button, binding);

            /// <summary>
            /// Adds a value action with no binding, so the caller must attach its own bindings, as
            /// Move does with a composite.
            /// </summary>
            protected InputAction Value(string name) =>
                _map.AddAction(name, InputActionType.Value);

            public void Enable() => _map.Enable();
            public void Disable() => _map.Disable();
        }

        public class PlayerActions : ActionMap
        {
            public readonly InputAction Move;
            public readonly InputAction Attack;
            public readonly InputAction Interact;
            public readonly InputAction Back;
            public readonly InputAction Throw;
            public readonly InputAction Jump;
            public readonly InputAction Sprint;
            public readonly InputAction Crouch;
            public readonly InputAction Pause;
            public readonly InputAction SpecNextPlayer;
            public readonly InputAction SpecPrevPlayer;
            public readonly InputAction Emotion_1;
            public readonly InputAction Emotion_2;
            public readonly InputAction Emotion_3;

            public PlayerActions() : base("Player")
            {
                Move = Value("Move");
                // The 2DVector composite joins four keys into one Vector2. Under its default
                // normalized mode, W alone reads (0, 1), A alone reads (-1, 0), and W with D reads
                // about (0.71, 0.71).
                Move.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/w")
                    .With("Down", "<Keyboard>/s")
                    .With("Left", "<Keyboard>/a")
                    .With("Right", "<Keyboard>/d");
                Attack = Button("Attack", "<Mouse>/leftButton");
                Interact = Button("Interact", "<Keyboard>/e");
                Back = Button("Back", "<Mouse>/rightButton");
                Throw = Button("Throw", "<Keyboard>/q");
                Jump = Button("Jump", "<Keyboard>/space");
                Sprint = Button("Sprint", "<Keyboard>/leftShift");
                Crouch = Button("Crouch", "<Keyboard>/leftCtrl");
                Pause = Button("Pause", "<Keyboard>/escape");
                SpecNextPlayer = Button("SpecNextPlayer", "<Keyboard>/rightArrow");
                SpecPrevPlayer = Button("SpecPrevPlayer", "<Keyboard>/leftArrow");
                // Number keys 5 to 7 sit after the hotbar's 1 to 4, so the Player and Hotbar maps
                // never share a key.
                Emotion_1 = Button("Emotion_1", "<Keyboard>/5");
                Emotion_2 = Button("Emotion_2", "<Keyboard>/6");
                Emotion_3 = Button("Emotion_3", "<Keyboard>/7");
            }
        }

        public class HotbarActions : ActionMap
        {
            /// <summary>
            /// Four slot actions, matching the four slots PlayerInventory creates and accepts.
            /// </summary>
            public readonly InputAction Slot1;
            public readonly InputAction Slot2;
            public readonly InputAction Slot3;
            public readonly InputAction Slot4;

            public HotbarActions() : base("Hotbar")
            {
                Slot1 = Button("Slot1", "<Keyboard>/1");
                Slot2 = Button("Slot2", "<Keyboard>/2");
                Slot3 = Button("Slot3", "<Keyboard>/3");
                Slot4 = Button("Slot4", "<Keyboard>/4");
            }
        }

        public class UIActions : ActionMap
        {
            public readonly InputAction Back;

            /// <summary>
            /// Escape is bound here as well as to Player.Pause, so the map that is enabled decides
            /// which action a press reaches.
            /// </summary>
            public UIActions() : base("UI") => Back = Button("Back", "<Keyboard>/escape");
        }

        public class VoiceActions : ActionMap
        {
            public readonly InputAction Talk;

            public VoiceActions() : base("Voice") => Talk = Button("Talk", "<Keyboard>/v");
        }
    }
}
