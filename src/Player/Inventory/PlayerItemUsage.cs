/*
 * Lets the local player use the held item on whatever the camera is aimed at, with a primary and
 * an alternate use that finish at once, after a hold time, or keep running until released. Input
 * events start and cancel a use. Each frame, Update reloads the item from the current inventory
 * slot, raycasts for a target, publishes the hint, missing-item icon and hold progress through
 * reactive properties, and advances the hold timer. Each stage is sent to the server as a Mirror
 * command that runs the item's action list (start, update, complete, stop). A synced flag mirrors
 * whether a use is active, so clients can raise UsageStateChanged. On the client, _isUsing,
 * _currentHoldTarget, the VFX flag and the hold timer are reset together whenever a use ends.
 */
using System;
using System.Linq;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Interactions.World.Actions;
using Game.Infrastructure.Core.Items;
using Game.Infrastructure.Core.Player.Interactions;
using Game.Infrastructure.Injection;
using JetBrains.Annotations;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Inventory
{
    public class PlayerItemUsage : NetworkBehaviour
    {
        [SerializeField]
        private ItemsDatabase _itemsDatabase;
        [SerializeField]
        private Transform _playerCamera;
        [SerializeField]
        private LayerMask _useMask;
        [SerializeField]
        private float _useRange = 3;
        [SerializeField]
        private PlayerInteractions _playerInteractions;

        /// <summary>
        /// Gates starting a use and the per-frame logic in Update; changed only through SetEnabled.
        /// </summary>
        private bool _enabled = true;
        private PlayerInventory _inventory;
        private PlayerInventoryView _inventoryView;
        private IInputSystem _inputSystem;
        /// <summary>
        /// On the owning client this is refreshed every frame from the selected slot. On the server
        /// it is set by CmdStartUseItem and cleared by ServerCancelUseItem, so the two sides can
        /// differ.
        /// </summary>
        private ItemData _currentItemData;
        private SteamPlayer _steamPlayer;

        private bool _isUsing;
        private bool _isAltUsing;
        /// <summary>
        /// Seconds accumulated while a timed use is held; compared against the hold time read each
        /// frame.
        /// </summary>
        private float _currentHoldTime;
        private readonly ReactiveProperty<float> _useHoldProgress = new();
        private readonly ReactiveProperty<string> _currentUseHint = new();
        private readonly ReactiveProperty<Sprite> _missingItemIcon = new();
        /// <summary>
        /// The object aimed at when the use began. Timed and continuous uses keep sending it to the
        /// server even if the aim later drifts.
        /// </summary>
        private NetworkBehaviour _currentHoldTarget;

        /// <summary>
        /// Written only by CmdSetUsingVfx on the server; the hook raises UsageStateChanged where
        /// the value arrives.
        /// </summary>
        [SyncVar(hook = nameof(OnIsUsingVfxChanged))]
        private bool _isUsingVfxActive;

        public bool IsUsingVfxActive => _isUsingVfxActive;

        public event Action<bool> UsageStateChanged;

        public ReadOnlyReactiveProperty<float> UseHoldProgress
            => _useHoldProgress;

        public ReadOnlyReactiveProperty<string> CurrentUseHint
            => _currentUseHint;

        public ReadOnlyReactiveProperty<Sprite> MissingItemIcon
            => _missingItemIcon;

        /// <summary>
        /// Disabling clears only the timer and progress. _isUsing is left set, but Update skips its
        /// logic while disabled, so the use is no longer advanced.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            _enabled = isEnabled;

            if (!isEnabled)
                ResetHold();
        }

        private void Start()
        {
            // Components are fetched on every instance because the server-side commands need
            // _inventory and _steamPlayer; only the local player subscribes to input.
            _inventory = GetComponent<PlayerInventory>();
            _inventoryView = GetComponent<PlayerInventoryView>();
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _steamPlayer = GetComponent<SteamPlayer>();

            if (!isLocalPlayer)
                return;

            _inputSystem.PlayerUseStarted += OnUseStarted;
            _inputSystem.PlayerUseCanceled += OnUseCanceled;
            _inputSystem.PlayerAltUseStarted += OnAltUseStarted;
            _inputSystem.PlayerAltUseCanceled += OnAltUseCanceled;
            _inputSystem.PlayerThrowStarted += OnThrowStarted;
        }

        private void OnUseStarted()
        {
            // A press is ignored while either mode is active, so primary and alternate uses never
            // overlap, and also while a throw is charging.
            if (_isUsing)
                return;
            
            if (_inventoryView != null && _inventoryView.IsChargingThrow)
                return;

            // The mode is recorded before the start attempt so that the matching cancel event is
            // recognised by HandleUseCanceled.
            _isAltUsing = false;
            HandleUseStarted(isAlt: false);
        }

        private void OnAltUseStarted()
        {
            if (_isUsing)
                return;

            if (_inventoryView != null && _inventoryView.IsChargingThrow)
                return;

            _isAltUsing = true;
            HandleUseStarted(isAlt: true);
        }

        private void OnUseCanceled() =>
            HandleUseCanceled(isAlt: false);

        private void OnAltUseCanceled() =>
            HandleUseCanceled(isAlt: true);

        private void OnThrowStarted()
        {
            // Cancels with the active mode so the mode check in HandleUseCanceled passes.
            if (_isUsing)
                HandleUseCanceled(_isAltUsing);
        }

        private void HandleUseStarted(bool isAlt)
        {
            if (!_enabled || _currentItemData == null)
                return;

            var target = FindActionObject();
            var validReceiver = GetValidReceiver(target);

            // A start needs a valid target for the item and at least one action in the chosen mode
            // whose CanUse passes for this player and target.
            if (!IsValidTarget(target, validReceiver) || !IsItemStateValid(target, isAlt))
                return;

            _isUsing = true;
            _currentHoldTarget = target;
            CmdStartUseItem(target, isAlt);
            CmdSetUsingVfx(true);

            // The receiver's hold time overrides the item's own value. A positive value is timed
            // by Update, a negative one means continuous use until release, and zero completes the
            // use right here.
            var currentTargetHoldTime = GetCurrentTargetHoldTime(validReceiver);

            if (currentTargetHoldTime > 0)
                return;

            if (currentTargetHoldTime < 0)
                return;

            // With zero hold time the start and complete commands go out back to back, and the VFX
            // flag is switched on and then off within the same call.
            CmdCompleteUseItem(target, isAlt);
            ResetHold();
            _isUsing = false;
            _currentHoldTarget = null;
            CmdSetUsingVfx(false);
        }

        private void HandleUseCanceled(bool isAlt)
        {
            // Only the mode being used can cancel, so releasing the alternate button while the
            // primary use runs does nothing.
            if (!enabled || !_isUsing || _isAltUsing != isAlt)
                return;

            _isUsing = false;
            ResetHold();
            // The stored target is sent before it is cleared, so the server stops the actions on
            // the object the use began on.
            CmdCancelUseItem(_currentHoldTarget, isAlt);
            _currentHoldTarget = null;
            CmdSetUsingVfx(false);
        }

        [ClientCallback]
        private void Update()
        {
            if (!NetworkClient.active)
                return;

            if (!isLocalPlayer || !_enabled)
                return;

            UpdateCurrentItemData();
            var target = FindActionObject();
            var validReceiver = GetValidReceiver(target);
            // Falls back to any receiver on the target, even one that rejects the item, so its
            // required-item icon can be shown.
            var targetReceiver = validReceiver ?? (target != null ? target.GetComponent<IItemReceiver>() : null);
            var hasValidTarget = IsValidTarget(target, validReceiver);
            // The hint reflects whether either mode is usable, not only the primary one.
            var isItemStateValid = IsItemStateValid(target, isAlt: false) || IsItemStateValid(target, isAlt: true);

            string currentHint = string.Empty;
            Sprite missingIcon = null;

            if (_currentItemData != null && hasValidTarget && isItemStateValid)
            {
                currentHint = _currentItemData.UseHint;
            }

            // A receiver that accepts the item replaces the item's generic hint. If the receiver
            // rejects the item or no action fits, its required-item icon is shown instead.
            if (targetReceiver != null)
            {
                if (validReceiver != null && isItemStateValid)
                {
                    currentHint = targetReceiver.GetUseHint(_currentItemData);
                }
                else
                {
                    missingIcon = targetReceiver.GetRequiredItemIcon();
                }
            }

            _currentUseHint.Value = currentHint;
            _missingItemIcon.Value = missingIcon;

            if (!_isUsing || _currentItemData == null)
                return;

            // Only items that require a target are cancelled for looking at a different object;
            // other items keep working while the aim moves.
            var targetChanged = _currentItemData.RequiresTarget && target != _currentHoldTarget;

            if (!hasValidTarget || !IsItemStateValid(target, _isAltUsing) || targetChanged)
            {
                HandleUseCanceled(_isAltUsing);
                return;
            }

            // The hold time is read again every frame, so it follows the current receiver during
            // the hold.
            var currentTargetHoldTime = GetCurrentTargetHoldTime(validReceiver);

            if (currentTargetHoldTime > 0)
            {
                _currentHoldTime += Time.deltaTime;
                // Example: with a 2 s hold time and 0.5 s frames, progress reads 0.25, 0.5 and
                // 0.75, and on the fourth frame 2.0 >= 2 completes the use.
                _useHoldProgress.Value = _currentHoldTime / currentTargetHoldTime;

                if (_currentHoldTime >= currentTargetHoldTime)
                {
                    CmdCompleteUseItem(_currentHoldTarget, _isAltUsing);
                    ResetHold();
                    _isUsing = false;
                    _currentHoldTarget = null;
                    CmdSetUsingVfx(false);
                }
                else
                {
                    // Every frame short of the threshold sends an update command to the server.
                    CmdUpdateUseItem(_currentHoldTarget, _isAltUsing);
                }
            }
            else if (currentTargetHoldTime < 0)
            {
                // A continuous use keeps updating on the stored target until the button is
                // released or the checks above fail.
                CmdUpdateUseItem(_currentHoldTarget, _isAltUsing);
            }
            else
            {
                // An instant use never leaves _isUsing set, so this branch runs only if the hold
                // time read this frame became zero after a timed or continuous use began. It uses
                // the live target rather than the stored one.
                CmdUpdateUseItem(target, _isAltUsing);
            }
        }

        private void ResetHold()
        {
            _currentHoldTime = 0f;
            _useHoldProgress.Value = 0f;
        }

        [CanBeNull]
        private NetworkBehaviour FindActionObject()
        {
            // The ray runs in this object's own physics scene and stops at the first collider on
            // _useMask within _useRange.
            var scene = gameObject.scene.GetPhysicsScene();

            if (!scene.Raycast(
                    _playerCamera.position,
                    _playerCamera.forward,
                    out RaycastHit hit,
                    _useRange,
                    _useMask))
                return null;

            // A NetworkBehaviour is required so the target can be passed through Mirror commands.
            // The collider's parents are searched when the collider's own object has none.
            var target = hit.collider.GetComponent<NetworkBehaviour>();

            if (target == null)
                target = hit.collider.GetComponentInParent<NetworkBehaviour>();

            return target;
        }

        /// <summary>
        /// Returns a receiver only if it accepts the current item; null when nothing is aimed at,
        /// there is no item, or the item is rejected.
        /// </summary>
        [CanBeNull]
        private IItemReceiver GetValidReceiver(NetworkBehaviour target)
        {
            if (target == null || _currentItemData == null)
                return null;

            var receiver = target.GetComponent<IItemReceiver>();

            return receiver != null && receiver.CanUseItem(_currentItemData)
                ? receiver
                : null;
        }

        private bool IsValidTarget(NetworkBehaviour target, IItemReceiver validReceiver)
        {
            if (_currentItemData == null)
                return false;

            // Items that do not require a target are valid even when the ray hits nothing.
            if (!_currentItemData.RequiresTarget)
                return true;

            return validReceiver != null;
        }

        private float GetCurrentTargetHoldTime(IItemReceiver receiver)
        {
            // With no item the hold time is 0.
            if (_currentItemData == null)
                return 0;

            if (receiver != null)
            {
                return receiver.GetUseHoldTime(_currentItemData);
            }

            return _currentItemData.UseHoldTime;
        }

        private void UpdateCurrentItemData()
        {
            // With no slots the previous item data is kept.
            if (_inventory.Slots.Count == 0)
                return;

            var currentSlot = _inventory.Slots[_inventory.CurrentSlotIndex];

            if (currentSlot.IsEmpty)
            {
                _currentItemData = null;
                return;
            }

            // The database is searched only when the slot's id changes. If the id is not in the
            // database, the result is null.
            if (_currentItemData == null || _currentItemData.Id != currentSlot.Id)
            {
                _currentItemData = _itemsDatabase.Items.FirstOrDefault(p => p.Id == currentSlot.Id);
            }
        }

        private bool IsItemStateValid(NetworkBehaviour target, bool isAlt)
        {
            if (_currentItemData == null)
                return false;

            var actions = isAlt
                ? _currentItemData.AltUseActions
                : _currentItemData.UseActions;

            if (actions == null)
                return false;

            // Returns true as soon as any action in the chosen list accepts this player and
            // target; a missing list counts as unusable.
            foreach (var action in actions)
            {
                if (action.CanUse(_steamPlayer, target))
                    return true;
            }

            return false;
        }

        [Command]
        private void CmdStartUseItem(NetworkBehaviour targetComponent, bool isAlt)
        {
            // The server looks the item up from its own copy of the selected slot and repeats the
            // client's checks before any action starts.
            var slot = _inventory.Slots[_inventory.CurrentSlotIndex];

            _currentItemData = _itemsDatabase.Items.FirstOrDefault(p => p.Id == slot.Id);

            var validReceiver = GetValidReceiver(targetComponent);

            if (!IsValidTarget(targetComponent, validReceiver) ||
                !IsItemStateValid(targetComponent, isAlt))
                return;

            var actions = isAlt
                ? _currentItemData?.AltUseActions
                : _currentItemData?.UseActions;

            // Only actions whose CanUse passes are started.
            actions?.ForEach(a =>
            {
                if (a.CanUse(_steamPlayer, targetComponent))
                    a.StartUse(_steamPlayer, targetComponent);
            });
        }

        [Command]
        private void CmdUpdateUseItem(NetworkBehaviour targetComponent, bool isAlt)
        {
            var slot = _inventory.Slots[_inventory.CurrentSlotIndex];

            // If the slot changed since the start, the old item's actions are stopped.
            // ServerCancelUseItem clears _currentItemData, so the loop below then finds no
            // actions.
            if (_currentItemData != null && _currentItemData.Id != slot.Id)
            {
                ServerCancelUseItem(targetComponent, isAlt);
            }

            var actions = isAlt
                ? _currentItemData?.AltUseActions
                : _currentItemData?.UseActions;

            actions?.ForEach(a =>
            {
                if (a.CanUse(_steamPlayer, targetComponent))
                    a.UpdateUse(_steamPlayer, targetComponent);
            });
        }

        [Command]
        private void CmdCancelUseItem(NetworkBehaviour targetComponent, bool isAlt)
        {
            ServerCancelUseItem(targetComponent, isAlt);
        }

        /// <summary>
        /// StopUse is called on every action in the mode, without a CanUse check. Clearing the item
        /// makes later update and complete commands do nothing until a new start.
        /// </summary>
        [Server]
        private void ServerCancelUseItem(NetworkBehaviour targetComponent, bool isAlt)
        {
            var actions = isAlt 
                ? _currentItemData?.AltUseActions
                : _currentItemData?.UseActions;
            actions?.ForEach(action => action.StopUse(_steamPlayer, targetComponent));
            _currentItemData = null;
        }

        [Command]
        private void CmdCompleteUseItem(NetworkBehaviour targetComponent, bool isAlt)
        {
            var slot = _inventory.Slots[_inventory.CurrentSlotIndex];

            // A slot change detected at completion stops the old actions instead of completing
            // them.
            if (_currentItemData != null && _currentItemData.Id != slot.Id)
            {
                ServerCancelUseItem(targetComponent, isAlt);
                return;
            }

            var actions = isAlt
                ? _currentItemData?.AltUseActions
                : _currentItemData?.UseActions;

            actions?.ForEach(a =>
            {
                if (a.CanUse(_steamPlayer, targetComponent))
                    a.CompleteUse(_steamPlayer, targetComponent);
            });
        }

        [Command]
        private void CmdSetUsingVfx(bool active)
        {
            _isUsingVfxActive = active;
        }

        private void OnIsUsingVfxChanged(bool oldVal, bool newVal)
        {
            UsageStateChanged?.Invoke(newVal);
        }

        public override void OnStopServer()
        {
            base.OnStopServer();

            // _isUsing and _currentHoldTarget are set only on the local player's input path. For
            // other players the else branch stops both action lists with a null target.
            if (_isUsing && _currentHoldTarget != null)
            {
                ServerCancelUseItem(_currentHoldTarget, _isAltUsing);
            }
            else if (_currentItemData != null)
            {
                _currentItemData.UseActions?.ForEach(action => action.StopUse(_steamPlayer, null));
                _currentItemData.AltUseActions?.ForEach(action => action.StopUse(_steamPlayer, null));
            }
        }

        private void OnDestroy()
        {
            // Only the local player subscribed in Start; _inputSystem is null if Start never ran.
            if (!isLocalPlayer || _inputSystem == null)
                return;

            _inputSystem.PlayerUseStarted -= OnUseStarted;
            _inputSystem.PlayerUseCanceled -= OnUseCanceled;
            _inputSystem.PlayerAltUseStarted -= OnAltUseStarted;
            _inputSystem.PlayerAltUseCanceled -= OnAltUseCanceled;
            _inputSystem.PlayerThrowStarted -= OnThrowStarted;
        }
    }
}
