/*
 * Use action that moves the held item into a receptacle on the target. CanUse requires a
 * receptacle, a player inventory and a non-empty selected slot that the receptacle accepts by id
 * and state. Completing spawns a world object that carries the slot's state and offers it to the
 * receptacle. The item is then removed from the inventory on success, or the spawned object is
 * destroyed if the receptacle refuses it.
 */
using System;
using Game.Infrastructure.Core.Items;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Mirror;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base.UseActions
{
    [Serializable]
    public class InsertItemUseAction : ItemUseAction
    {
        /// <summary>
        /// Prefab instantiated on completion to represent the item inside the receptacle. It is
        /// given the slot's state when it has a WorldItem.
        /// </summary>
        [SerializeField]
        private GameObject _worldPrefab;

        public override bool CanUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (target == null || !target.TryGetComponent<IItemReceptacle>(out var receptacle))
                return false;
            
            if (!steamPlayer.TryGetComponent<PlayerInventory>(out var inventory))
                return false;
            
            var slot = inventory.Slots[inventory.CurrentSlotIndex];
            if (slot.IsEmpty)
                return false;
            
            return receptacle.CanAcceptItem(slot.Id, slot.State);
        }

        public override void CompleteUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (target == null || !target.TryGetComponent<IItemReceptacle>(out var receptacle))
                return;
            
            // Precondition: CanUse has already confirmed a PlayerInventory and a non-empty
            // selected slot. This line reads the inventory without checking for it.
            var inventory = steamPlayer.GetComponent<PlayerInventory>();
            var slot = inventory.Slots[inventory.CurrentSlotIndex];
            
            // The object is created, moved into the target's scene, initialized and spawned before
            // TryInsertItem, so the receptacle receives an object that is already networked.
            GameObject newItemObj = GameObject.Instantiate(_worldPrefab);
            SceneManager.MoveGameObjectToScene(newItemObj, target.gameObject.scene);
            if (newItemObj.TryGetComponent<WorldItem>(out var newWorldItem))
            {
                newWorldItem.Initialize(slot.State);
            }
            NetworkServer.Spawn(newItemObj);

            // The inventory is emptied only after the receptacle takes the object. Otherwise the
            // spawned object is destroyed across the network and the player keeps the item.
            if (receptacle.TryInsertItem(newItemObj, slot.State))
            {
                inventory.RemoveItem(slot.Id);
            }
            else
            {
                NetworkServer.Destroy(newItemObj);
            }
        }
    }
}
