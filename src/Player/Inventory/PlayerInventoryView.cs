/*
 * Shows and throws the local player's held item. Once this object becomes the local player, it
 * listens to the throw input and to the inventory's slot events. Holding throw raises a 0 to 1
 * charge each frame. Releasing it sends the charge to the server, which spawns the world item with
 * the slot's state and removes it from the inventory. Slot changes raise ItemPickedUp when a slot
 * goes from empty to filled, and rebuild or update the first-person model of the current slot.
 * Charging state, the charge value and the model in hand are shared across these handlers and
 * reset whenever the current slot changes.
 */
using System;
using System.Linq;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Interactions.World;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Inventory
{
    /// <summary>
    /// The owner's side of the inventory: charging and throwing the current item, and the
    /// first-person model of the item in hand.
    /// </summary>
    public class PlayerInventoryView : NetworkBehaviour
    {
        /// <summary>
        /// Looked up by item Id both by the server's throw command and by the first-person model.
        /// </summary>
        [SerializeField] private ItemsDatabase _itemsDatabase;
        [Tooltip("Thrown items start here and fly along its forward axis")]
        [SerializeField] private Transform _throwPoint;
        /// <summary>
        /// With a charge of 0 the throw uses _minThrowForce, and with a charge of 1 it uses
        /// _maxThrowForce.
        /// </summary>
        [SerializeField] private float _minThrowForce = 1f;
        [SerializeField] private float _maxThrowForce = 10f;
        /// <summary>
        /// Seconds a held throw takes to go from no charge to full; zero or less makes every throw
        /// full at once.
        /// </summary>
        [SerializeField] private float _fullChargeTime = 1f;
        [SerializeField] private Transform _fppAnchor;
        [SerializeField] private Animator _fppAnimator;
        [SerializeField] private RuntimeAnimatorController _defaultFppAnimatorController;

        /// <summary>
        /// The charge, kept between 0 and 1; it is reset to 0 when a throw starts, when it is
        /// released and when the current slot changes.
        /// </summary>
        private readonly ReactiveProperty<float> _throwMultiplier = new(0f);
        /// <summary>
        /// Last item id seen in each of the first four slots; an id of 0 is read as empty, and
        /// slots past the fourth are not tracked.
        /// </summary>
        private readonly int[] _knownItemIds = new int[4];

        private PlayerInventory _inventory;
        private PlayerVisualHandsView _handsView;
        private IInputSystem _inputSystem;
        private ItemVisuals _fppVisuals;
        private int _fppItemId;

        public event Action ItemThrown;
        public event Action ItemPickedUp;

        public bool IsChargingThrow { get; private set; }

        public ReadOnlyReactiveProperty<float> ThrowMultiplier => _throwMultiplier;

        private void Awake()
        {
            // _handsView may be absent and is checked before use; _inventory is used without a
            // check.
            _inventory = GetComponent<PlayerInventory>();
            _handsView = GetComponent<PlayerVisualHandsView>();
        }

        public override void OnStartLocalPlayer()
        {
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _inputSystem.PlayerThrowStarted += OnThrowStarted;
            _inputSystem.PlayerThrowFinished += OnThrowFinished;
            _inventory.SlotChanged += OnSlotChanged;
            _inventory.CurrentSlotChanged += OnCurrentSlotChanged;

            // Seeded with the slots as they are now, so items already held at start do not raise
            // ItemPickedUp.
            for (var i = 0; i < _inventory.Slots.Count && i < _knownItemIds.Length; i++)
                _knownItemIds[i] = _inventory.Slots[i].Id;

            ShowFppItem();
        }

        public override void OnStopLocalPlayer()
        {
            // _inputSystem is set only in OnStartLocalPlayer, so it is checked here; the inventory
            // events are unsubscribed without a check.
            if (_inputSystem != null)
            {
                _inputSystem.PlayerThrowStarted -= OnThrowStarted;
                _inputSystem.PlayerThrowFinished -= OnThrowFinished;
            }

            _inventory.SlotChanged -= OnSlotChanged;
            _inventory.CurrentSlotChanged -= OnCurrentSlotChanged;
        }

        private void Update()
        {
            if (!IsChargingThrow)
                return;

            // Example: with _fullChargeTime 1 at 60 frames a second, each frame adds about 0.0167,
            // so the charge clamps at 1 after about a second.
            _throwMultiplier.Value = _fullChargeTime > 0
                ? Mathf.Clamp01(_throwMultiplier.Value + Time.deltaTime / _fullChargeTime)
                : 1f;
        }

        private void OnThrowStarted()
        {
            // A throw cannot start on an empty slot, so a release after it is ignored too.
            if (_inventory.Slots[_inventory.CurrentSlotIndex].IsEmpty)
                return;

            IsChargingThrow = true;
            _throwMultiplier.Value = 0f;
            SetAiming(true);
        }

        private void OnThrowFinished()
        {
            if (!IsChargingThrow)
                return;

            IsChargingThrow = false;
            SetAiming(false);
            // The charge is read before it is reset, so the command receives the value at release.
            CmdThrow(_throwMultiplier.Value);
            _throwMultiplier.Value = 0f;
            ItemThrown?.Invoke();
        }

        /// <summary>
        /// Drops the current item into the world with the slot's state and throws it with a force
        /// between the minimum and maximum by the charge.
        /// </summary>
        [Command]
        private void CmdThrow(float multiplier)
        {
            // Runs on the server and reads the server's copy of the current slot, so an empty or
            // unknown slot there cancels the throw.
            var slot = _inventory.Slots[_inventory.CurrentSlotIndex];

            if (slot.IsEmpty)
                return;

            // The first entry with a matching Id is used; if there is no entry or no world prefab,
            // the item stays in the slot.
            var itemData = _itemsDatabase.Items.FirstOrDefault(i => i.Id == slot.Id);

            if (itemData == null || itemData.WorldItemPrefab == null)
                return;

            // The world item takes the slot's state and is spawned before the slot is emptied and
            // the item is thrown.
            var item = Instantiate(itemData.WorldItemPrefab, _throwPoint.position, _throwPoint.rotation);
            item.Initialize(slot.State);
            NetworkServer.Spawn(item.gameObject);

            _inventory.RemoveItem(slot.Id);
            // Example: with forces 1 and 10 and a charge of 0.5, Lerp gives a force of 5.5.
            item.Throw(Mathf.Lerp(_minThrowForce, _maxThrowForce, Mathf.Clamp01(multiplier)));
        }

        private void OnSlotChanged(int index, int itemId)
        {
            if (index < _knownItemIds.Length)
            {
                // Only a change from empty to filled counts as a pickup; swapping one item id for
                // another does not.
                if (_knownItemIds[index] == 0 && itemId != 0)
                    ItemPickedUp?.Invoke();

                _knownItemIds[index] = itemId;
            }

            // Changes to other slots leave the model in hand alone.
            if (index == _inventory.CurrentSlotIndex)
                ShowFppItem();
        }

        private void OnCurrentSlotChanged(int index)
        {
            // The item that was being charged is no longer in hand.
            if (IsChargingThrow)
                SetAiming(false);
            // A throw still charging is dropped without being sent.
            IsChargingThrow = false;
            _throwMultiplier.Value = 0f;
            ShowFppItem();
        }

        /// <summary>
        /// Charging a throw is aiming the item: the hands raise it and its visuals are told.
        /// </summary>
        private void SetAiming(bool aiming)
        {
            // The aiming flag is sent through the hands view's command; the first-person model is
            // told directly.
            if (_handsView != null)
                _handsView.CmdSetAiming(aiming);

            if (_fppVisuals != null)
                _fppVisuals.OnAimAction(aiming);
        }

        private void ShowFppItem()
        {
            // The model is rebuilt only when the item id changes; a new state of the same item
            // only updates it.
            var slot = _inventory.Slots[_inventory.CurrentSlotIndex];

            // A state change of the same item is shown on the model already in hand.
            if (_fppVisuals != null && _fppItemId == slot.Id)
            {
                _fppVisuals.UpdateData(slot.State);
                return;
            }

            // A different item is in hand, so the old model is destroyed first.
            if (_fppVisuals != null)
            {
                Destroy(_fppVisuals.gameObject);
                _fppVisuals = null;
            }

            _fppItemId = slot.Id;
            // An empty slot gives no item, which falls back to the default controller and shows no
            // model.
            var item = slot.IsEmpty ? null : _itemsDatabase.Items.FirstOrDefault(i => i.Id == slot.Id);

            if (_fppAnimator != null)
            {
                _fppAnimator.runtimeAnimatorController = item != null && item.FppAnimatorController != null
                    ? item.FppAnimatorController
                    : _defaultFppAnimatorController;
            }

            // Without a prefab or an anchor, _fppVisuals stays null, so every later call rebuilds
            // from scratch.
            if (item == null || item.FppPrefab == null || _fppAnchor == null)
                return;

            // The model is parented under the anchor so it follows the first-person view.
            _fppVisuals = Instantiate(item.FppPrefab, _fppAnchor);
            _fppVisuals.UpdateData(slot.State);
        }
    }
}
