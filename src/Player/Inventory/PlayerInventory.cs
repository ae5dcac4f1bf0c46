using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Input;
using Mirror;

namespace Game.Infrastructure.Core.Player.Inventory
{
    /// <summary>
    /// Four item slots. The server changes them and sends each change to the clients; the owner
    /// picks the current slot with the hotbar keys.
    /// </summary>
    public class PlayerInventory : NetworkBehaviour
    {
        private const int SlotCount = 4;

        private readonly List<ItemSlot> _slots = new List<ItemSlot>();

        [SyncVar(hook = nameof(OnCurrentSlotIndexChanged))]
        private int _currentSlotIndex;

        private IInputSystem _inputSystem;

        public event Action<int, int> SlotChanged;
        public event Action<int> CurrentSlotChanged;

        public List<ItemSlot> Slots => _slots;
        public int CurrentSlotIndex => _currentSlotIndex;

        private void Awake()
        {
            for (var i = 0; i < SlotCount; i++)
                _slots.Add(new ItemSlot());
        }

        public override void OnStartLocalPlayer()
        {
            _inputSystem = ServiceLocator.G.Get<IInputSystem>();
            _inputSystem.PlayerChangeCurrentSlotPerformed += CmdSetCurrentSlot;
        }

        public override void OnStopLocalPlayer()
        {
            if (_inputSystem != null)
                _inputSystem.PlayerChangeCurrentSlotPerformed -= CmdSetCurrentSlot;
        }

        /// <summary>
        /// Puts the item into the current slot if it is empty, otherwise into the first empty
        /// one; false when every slot is taken.
        /// </summary>
        [Server]
        public bool AddItem(int id, byte[] state)
        {
            var index = _slots[_currentSlotIndex].IsEmpty ? _currentSlotIndex : _slots.FindIndex(s => s.IsEmpty);

            if (index < 0)
                return false;

            SetSlot(index, id, state);
            return true;
        }

        /// <summary>
        /// Empties the current slot if it holds the item, otherwise the first slot that does.
        /// </summary>
        [Server]
        public void RemoveItem(int id)
        {
            var index = _slots[_currentSlotIndex].Id == id ? _currentSlotIndex : _slots.FindIndex(s => s.Id == id);

            if (index >= 0 && id != 0)
                SetSlot(index, 0, null);
        }

        [Server]
        public void ChangeItemData(byte[] state)
        {
            var slot = _slots[_currentSlotIndex];

            if (!slot.IsEmpty)
                SetSlot(_currentSlotIndex, slot.Id, state);
        }

        [Server]
        public void Initialize(List<ItemSlot> slots)
        {
            if (slots == null)
                return;

            for (var i = 0; i < SlotCount; i++)
            {
                var slot = i < slots.Count ? slots[i] : new ItemSlot();
                SetSlot(i, slot.Id, slot.State);
            }
        }

        [Server]
        private void SetSlot(int index, int id, byte[] state)
        {
            _slots[index] = new ItemSlot { Id = id, State = state };
            RpcSlotChanged(index, id, state);
        }

        [ClientRpc]
        private void RpcSlotChanged(int index, int id, byte[] state)
        {
            // The host already holds the server's list.
            if (!isServer)
                _slots[index] = new ItemSlot { Id = id, State = state };

            SlotChanged?.Invoke(index, id);
        }

        [Command]
        private void CmdSetCurrentSlot(int index)
        {
            if (index >= 0 && index < SlotCount)
                _currentSlotIndex = index;
        }

        private void OnCurrentSlotIndexChanged(int oldIndex, int newIndex)
        {
            CurrentSlotChanged?.Invoke(newIndex);
        }
    }
}
