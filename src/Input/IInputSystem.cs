/*
 * Contract for the input service that the service locator hands out. It turns raw input into named
 * events for gameplay, spectating, the hotbar, UI and voice, and exposes the current move vector.
 * SwitchToUI and SwitchToGameplay change which mode it serves. Consumers subscribe to the events
 * they need and remove their handlers when they stop. Each hold-style action comes as a started
 * and canceled or finished pair.
 */
using System;
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Input
{
    public interface IInputSystem : IService
    {
        event Action PlayerPausePerformed;
        event Action PlayerInteractStarted;
        event Action PlayerInteractCanceled;
        event Action PlayerUseStarted;
        event Action PlayerUseCanceled;
        event Action PlayerJumpPerformed;
        event Action PlayerRunStarted;
        event Action PlayerRunFinished;
        event Action PlayerCrouchStarted;
        event Action PlayerCrouchFinished;
        event Action PlayerThrowStarted;
        event Action PlayerThrowFinished;
        event Action PlayerAltUseStarted;
        event Action PlayerAltUseCanceled;

        event Action PlayerEmotion1;
        event Action PlayerEmotion2;
        event Action PlayerEmotion3;

        event Action PlayerSpecNextPlayerPerformed;
        event Action PlayerSpecPrevPlayerPerformed;

        /// <summary>
        /// Carries the chosen slot index. PlayerInventory's command accepts 0 to 3 and ignores any
        /// other value.
        /// </summary>
        event Action<int> PlayerChangeCurrentSlotPerformed;

        event Action UIBackPerformed;

        event Action VoiceTalkPerformed;
        event Action VoiceTalkFinished;

        Vector2 MoveDirection { get; }

        void SwitchToUI();
        void SwitchToGameplay();
    }
}
