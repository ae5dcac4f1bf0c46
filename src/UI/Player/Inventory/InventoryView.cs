/*
 * Keeps the hotbar UI in step with the local player's PlayerInventory. It hooks into that player
 * once it spawns and moves the highlight when the selected slot changes. It swaps slot icons by
 * looking up item Ids in the ItemsDatabase. The base hint shows only while the selected slot holds
 * an item, and the view hides while the player is spectating.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using UnityEngine;

namespace Game.Infrastructure.Core.UI.Player.Inventory
{
    public class InventoryView : MonoBehaviour
    {
        [SerializeField] private RectTransform _baseHintView;
        [SerializeField] private ItemsDatabase _itemsDatabase;
        /// <summary>
        /// Indexed in step with the inventory's Slots, so it must cover every index the inventory
        /// raises.
        /// </summary>
        [SerializeField] private List<InventorySlotView> _slots;

        /// <summary>
        /// Null until a local player with a PlayerInventory is subscribed, and set back to null on
        /// unsubscribe.
        /// </summary>
        private PlayerInventory _playerInventory;
        
        private void Start()
        {
            gameObject.SetActive(false);
            
            SteamPlayer.LocalPlayerSpawned += Subscribe;
            SteamPlayer.LocalPlayerDestroyed += Unsubscribe;

            // Handles a local player that spawned before this Start ran, when the spawn event has
            // already fired.
            if (SteamPlayer.Instance != null)
                Subscribe(SteamPlayer.Instance);
            
            // Runs after Subscribe so slot 0 is highlighted; with no inventory yet, the hint is
            // left untouched.
            SelectSlot(0);
        }

        public void Enable()
        {
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
        
        private void OnSpectatingChanged(bool spectating)
        {
            if (spectating)
                Disable();
            else
                Enable();
        }

        private void Subscribe(SteamPlayer steamPlayer)
        {
            if (steamPlayer.gameObject.TryGetComponent(out PlayerInventory playerInventory))
            {
                Enable();
                steamPlayer.SpectatingChanged += OnSpectatingChanged;
                
                _playerInventory = playerInventory;
                playerInventory.CurrentSlotChanged += SelectSlot;
                playerInventory.SlotChanged += SetSlotIcon;
            }
        }

        private void Unsubscribe(SteamPlayer steamPlayer)
        {
            if (steamPlayer.gameObject.TryGetComponent(out PlayerInventory playerInventory))
            {
                Disable();
                steamPlayer.SpectatingChanged -= OnSpectatingChanged;
                
                playerInventory.CurrentSlotChanged -= SelectSlot;
                playerInventory.SlotChanged -= SetSlotIcon;
                _playerInventory = null;
            }
        }

        /// <summary>
        /// The second argument is ignored and the slot's content is read back from the inventory,
        /// where an Id of 0 means empty.
        /// </summary>
        private void SetSlotIcon(int index, int _)
        {
            var slot = _slots[index];
            var itemId = _playerInventory.Slots[index].Id;

            if (itemId is 0)
            {
                slot.SetIcon(null);

                if (index == _playerInventory.CurrentSlotIndex)
                    _baseHintView.gameObject.SetActive(false);
            }
            else
            {
                if (index == _playerInventory.CurrentSlotIndex)
                    _baseHintView.gameObject.SetActive(true);

                // An Id not found in the database returns early, so the slot keeps its previous
                // icon.
                var item = _itemsDatabase.Items.FirstOrDefault(i => i.Id == itemId);
                
                if (item == null) 
                    return;
                
                slot.SetIcon(item.Icon);
            }
        }

        private void SelectSlot(int index)
        {
            // Clearing every highlight first leaves only the new index selected.
            foreach (InventorySlotView slot in _slots)
            {
                slot.Deselect();
            }
            
            if (_playerInventory != null)
                _baseHintView.gameObject.SetActive(!_playerInventory.Slots[index].IsEmpty);
            
            _slots[index].Select();
        }

        private void OnDestroy()
        {
            // These events are static and outlive this view, so they are removed here to stop
            // later spawns from calling into a destroyed object.
            SteamPlayer.LocalPlayerSpawned -= Subscribe;
            SteamPlayer.LocalPlayerDestroyed -= Unsubscribe;

            if (SteamPlayer.Instance != null)
                Unsubscribe(SteamPlayer.Instance);
        }
    }
}
