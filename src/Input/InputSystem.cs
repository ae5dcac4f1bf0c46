/*
 * Turns Unity Input System callbacks from one generated PlayerInputActions instance into plain C#
 * events and properties for gameplay, hotbar, UI and voice input. The constructor enables every
 * action map and wires each action phase to an event, so subscribers never touch the input assets
 * directly. SwitchToUI and SwitchToGameplay then swap which of the Player and UI maps is active
 * and set the cursor to match. The Hotbar and Voice maps are never disabled by those switches, so
 * slot keys and push-to-talk keep raising events in both modes.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Infrastructure.Core.Input
{
    public class InputSystem : IInputSystem, IService
    {
        public event Action PlayerPausePerformed;
        public event Action PlayerInteractStarted;
        public event Action PlayerInteractCanceled;
        public event Action PlayerUseStarted;
        public event Action PlayerUseCanceled;
        public event Action PlayerJumpPerformed;
        public event Action PlayerRunStarted;
        public event Action PlayerRunFinished;
        public event Action PlayerCrouchStarted;
        public event Action PlayerCrouchFinished;
        public event Action PlayerThrowStarted;
        public event Action PlayerThrowFinished;
        public event Action PlayerBackPerformed;
        public event Action PlayerAltUseStarted;
        public event Action PlayerAltUseCanceled;

        public event Action PlayerEmotion1;
        public event Action PlayerEmotion2;
        public event Action PlayerEmotion3;

        public event Action PlayerSpecNextPlayerPerformed;
        public event Action PlayerSpecPrevPlayerPerformed;

        public event Action<int> PlayerChangeCurrentSlotPerformed;

        public event Action UIBackPerformed;

        public event Action VoiceTalkPerformed;
        public event Action VoiceTalkFinished;

        public event Action SwitchedToUI;
        public event Action SwitchedToGameplay;

        private readonly PlayerInputActions _actions;

        /// <summary>
        /// Polled each frame rather than raised as an event; it returns a zero vector while the
        /// Player map is disabled.
        /// </summary>
        public Vector2 MoveDirection => _actions.Player.Move.ReadValue<Vector2>();
        /// <summary>
        /// True while the attack action is in progress, which lets callers tell a held use apart
        /// from the single PlayerUseStarted event.
        /// </summary>
        public bool UsePerforming => _actions.Player.Attack.inProgress;

        public InputSystem()
        {
            // The actions are created once and kept for the object's lifetime, so every
            // subscription below stays attached to this same instance.
            _actions = new PlayerInputActions();

            // Enabling the whole asset turns on Player and UI together until the first Switch call
            // narrows it to one of them.
            _actions.Enable();
            _actions.Voice.Enable();

            _actions.Player.Pause.performed += _ => PlayerPausePerformed?.Invoke();

            _actions.Player.Jump.performed += _ => PlayerJumpPerformed?.Invoke();

            // Sprint and Crouch pair performed with canceled, giving a start event and a matching
            // finish event when the button is released.
            _actions.Player.Sprint.performed += _ => PlayerRunStarted?.Invoke();
            _actions.Player.Sprint.canceled += _ => PlayerRunFinished?.Invoke();

            _actions.Player.Crouch.performed += _ => PlayerCrouchStarted?.Invoke();
            _actions.Player.Crouch.canceled += _ => PlayerCrouchFinished?.Invoke();

            // Interact uses started instead of performed, so PlayerInteractStarted fires on the
            // first press even if the action's interaction never completes.
            _actions.Player.Interact.started += _ => PlayerInteractStarted?.Invoke();
            _actions.Player.Interact.canceled += _ => PlayerInteractCanceled?.Invoke();

            _actions.Player.Attack.performed += _ => PlayerUseStarted?.Invoke();
            _actions.Player.Attack.canceled += _ => PlayerUseCanceled?.Invoke();

            _actions.Player.Back.performed += _ => PlayerBackPerformed?.Invoke();
            // One Back action drives three events: started and canceled for the alternate use, and
            // performed for PlayerBackPerformed.
            _actions.Player.Back.started += _ => PlayerAltUseStarted?.Invoke();
            _actions.Player.Back.canceled += _ => PlayerAltUseCanceled?.Invoke();

            _actions.Player.Throw.performed += _ => PlayerThrowStarted?.Invoke();
            _actions.Player.Throw.canceled += _ => PlayerThrowFinished?.Invoke();

            _actions.Player.SpecNextPlayer.performed += _ => PlayerSpecNextPlayerPerformed?.Invoke();
            _actions.Player.SpecPrevPlayer.performed += _ => PlayerSpecPrevPlayerPerformed?.Invoke();

            _actions.Player.Emotion_1.performed += _ => PlayerEmotion1?.Invoke();
            _actions.Player.Emotion_2.performed += _ => PlayerEmotion2?.Invoke();
            _actions.Player.Emotion_3.performed += _ => PlayerEmotion3?.Invoke();

            // Slots are reported zero-based, so the Slot1 binding yields index 0 and Slot4 yields
            // index 3.
            _actions.Hotbar.Slot1.performed += _ => PlayerChangeCurrentSlotPerformed?.Invoke(0);
            _actions.Hotbar.Slot2.performed += _ => PlayerChangeCurrentSlotPerformed?.Invoke(1);
            _actions.Hotbar.Slot3.performed += _ => PlayerChangeCurrentSlotPerformed?.Invoke(2);
            _actions.Hotbar.Slot4.performed += _ => PlayerChangeCurrentSlotPerformed?.Invoke(3);

            _actions.UI.Back.performed += _ => UIBackPerformed?.Invoke();

            _actions.Voice.Talk.performed += _ => VoiceTalkPerformed?.Invoke();
            _actions.Voice.Talk.canceled += _ => VoiceTalkFinished?.Invoke();
        }

        public void SwitchToUI()
        {
            // Both maps are cleared first so only the map enabled next remains active; Voice and
            // Hotbar are left as they are.
            DisableAll();

            _actions.UI.Enable();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            // Raised after the map and cursor have changed, so handlers already see the UI state.
            SwitchedToUI?.Invoke();
        }

        public void SwitchToGameplay()
        {
            DisableAll();

            _actions.Player.Enable();
            // Gameplay hides the cursor and locks it to the window centre, reversing what
            // SwitchToUI sets.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            SwitchedToGameplay?.Invoke();
        }

        private void DisableAll()
        {
            _actions.UI.Disable();
            _actions.Player.Disable();
        }
    }
}
