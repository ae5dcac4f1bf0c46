using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Utils;
using Mirror;
using System.Linq;
using UnityEngine;

namespace Game.Infrastructure.Core.Player
{
    /// <summary>
    /// Handles visualizing player's hands items equipped
    /// </summary>
    public class PlayerVisualHandsView : NetworkBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private RuntimeAnimatorController _defaultAnimatorController;

        [SerializeField]
        private Transform _itemAnchor;

        [SerializeField]
        private ItemsDatabase _itemsDatabase;

        [SerializeField]
        private PlayerVisualHands _playerVisualHands;

        [SerializeField]
        private PlayerItemUsage _playerItemUsage;

        private readonly int _pickUpAnimation = Animator.StringToHash("PickUp");

        private readonly int _idleAnimation = Animator.StringToHash("Idle");

        private readonly int _openAnimation = Animator.StringToHash("Open");

        private readonly int _aimAnimation = Animator.StringToHash("StartAim");

        private readonly int _useAnimation = Animator.StringToHash("Use");

        private PlayerInventory _playerInventory;

        private ItemVisuals _itemVisuals;

        [SyncVar(hook = nameof(OnAimingStateChanged))]
        private bool _isAiming;

        private void Awake() =>
            _playerInventory = GetComponent<PlayerInventory>();

        public override void OnStartClient()
        {
            // Play starting animations for the current slot
            var slot = _playerInventory.Slots[_playerInventory.CurrentSlotIndex];
            // Late-joining clients and the host get the current slot here, since RPCs sent before
            // this client started are not replayed.
            AnimateSlot(_playerInventory.CurrentSlotIndex, slot.Id, slot.State);

            // Subscribe use state
            _playerItemUsage.UsageStateChanged += OnUsageStateChanged;

            // Restore aiming state
            if (_isAiming)
            {
                // Aiming is a SyncVar, so its value is already set when the client starts; playing
                // the aim state restores it for observers who joined mid-aim.
                _animator.Play(_aimAnimation, -1, 0f);
                _itemVisuals?.OnAimAction(true);
            }
        }

        public override void OnStartLocalPlayer()
        {
            // Subscribe for player events
            _playerInventory.SlotChanged += CmdOnSlotChanged;
            _playerInventory.CurrentSlotChanged += CmdOnCurrentSlotChanged;
        }

        public override void OnStopLocalPlayer()
        {
            // Unsubscribe for player events
            _playerInventory.SlotChanged -= CmdOnSlotChanged;
            _playerInventory.CurrentSlotChanged -= CmdOnCurrentSlotChanged;
        }

        #region Server

        [Command]
        private void CmdOnSlotChanged(int index, int itemId)
        {
            // Always get current slot instead of just an event argument
            var slot = _playerInventory.Slots[_playerInventory.CurrentSlotIndex];
            // The server reads the slot back from the inventory rather than trusting the event
            // arguments, so clients receive the state as the server sees it.
            RpcAnimateSlot(_playerInventory.CurrentSlotIndex, slot.Id, slot.State);
        }

        [Command]
        private void CmdOnCurrentSlotChanged(int _)
        {
            // Always get current slot instead of just an event argument
            var slot = _playerInventory.Slots[_playerInventory.CurrentSlotIndex];
            RpcAnimateSlot(_playerInventory.CurrentSlotIndex, slot.Id, slot.State);
        }

        #endregion Server

        #region Client

        [ClientRpc]
        private void RpcAnimateSlot(int index, int itemId, byte[] state) =>
            AnimateSlot(index, itemId, state);

        private void AnimateSlot(int index, int itemId, byte[] state)
        {
            // Remove old visuals gameobject
            if (_itemVisuals != null)
            {
                // The old visuals are destroyed first so a rapid slot change never leaves two
                // items parented to the anchor.
                Destroy(_itemVisuals.gameObject); _itemVisuals = null;
            }

            // If there is no item, update animators to default and return
            if (itemId == 0)
            {
                _animator.runtimeAnimatorController = _defaultAnimatorController;
                // Updating an inactive animator has no effect, so the zero-time refresh is applied
                // only when it is active in the hierarchy.
                if (_animator.gameObject.activeInHierarchy)
                    _animator.Update(0f); // Refresh animations

                return;
            }

            // Get item in Database by Id
            var item = _itemsDatabase.Items.FirstOrDefault(i => i.Id == itemId);

            // Verify item database entry
            if (item == null
                || item.TppPrefab == null
                || item.TppAnimatorController == null)
            {
                // A missing database entry, prefab or controller leaves the hands with no visuals
                // and the previous animator controller still assigned.
                this.LogError($"Item list error with item_id: {itemId}");
                return;
            }

            // Instantiate new visuals
            _itemVisuals = Instantiate(item.TppPrefab, _itemAnchor);
            // The synced state bytes are applied right after spawning, so the model reflects the
            // slot's stored data before any animation plays.
            _itemVisuals.UpdateData(state);

            // Update animations with item role
            _animator.runtimeAnimatorController = item.TppAnimatorController;

            // Start pickup animation if animator is active
            if (_animator.gameObject.activeInHierarchy)
            {
                _animator.Play(_pickUpAnimation, -1, 0f);
                // Both states are played at time zero on every layer; the second call takes effect
                // on the layers where it exists.
                _animator.Play(_openAnimation, -1, 0f);
                _animator.Update(0f); // Refresh animations
            }

            // Check use state to update item visuals vfx
            _itemVisuals.OnUseAction(_playerItemUsage.IsUsingVfxActive);

            _itemVisuals.OnAimAction(_isAiming);
        }

        #endregion Client

        #region VisualHandsView

        [Command]
        public void CmdSetAiming(bool aiming) =>
            _isAiming = aiming;

        private void OnAimingStateChanged(bool oldState, bool newState)
        {
            if (newState) // Start aiming
            {
                // The aim crossfade is shorter than the return to idle, so raising the item feels
                // faster than lowering it.
                _animator.CrossFade(_aimAnimation, 0.25f, -1, 0f);
            }
            else // Stop aiming
            {
                _animator.CrossFade(_idleAnimation, 0.4f, -1, 0f);
            }

            if(_itemVisuals != null)
                _itemVisuals.OnAimAction(newState);
        }

        /// <summary>
        /// Toggles use visuals state for current item state
        /// </summary>
        private void OnUsageStateChanged(bool isUsing)
        {
            // Update currrent item visuals usage behaviour
            if (_itemVisuals != null)
                _itemVisuals.OnUseAction(isUsing);

            // Get current item data
            var currentSlot = _playerInventory.Slots[_playerInventory.CurrentSlotIndex];
            // Items without the hand use animation flag still get their effects toggled above but
            // keep their current hand animation.
            var item = _itemsDatabase.Items.FirstOrDefault(i => i.Id == currentSlot.Id);

            // Check for effect
            var hasTppEffectAnimation = item != null && item.PlayHandUseAnimation;

            // Update use visuals
            _playerVisualHands.IsUsing = isUsing && hasTppEffectAnimation;
            if (hasTppEffectAnimation
                && _animator != null
                    && _animator.gameObject.activeInHierarchy)
            {
                // Play or revert used animation
                if (isUsing)
                {
                    _animator.CrossFade(_useAnimation, 0.15f, -1, 0f);
                }
                else _animator.CrossFade(_idleAnimation, 0.25f);
            }
        }

        #endregion VisualHandsView

        public override void OnStopClient()
        {
            // The usage subscription made in OnStartClient is removed here so a despawned view
            // stops reacting to usage events.
            base.OnStopClient();

            // Unsubscribe use state
            _playerItemUsage.UsageStateChanged -= OnUsageStateChanged;
        }
    }
}
