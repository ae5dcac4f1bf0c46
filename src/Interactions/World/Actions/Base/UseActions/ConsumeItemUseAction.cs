/*
 * Use action that marks the held item's ConsumableData as consumed. CanUse refuses once IsConsumed
 * is set. Completing sets the flag and writes the reserialized state back to the player's
 * inventory through ChangeItemData.
 */
using System;
using Game.Infrastructure.Core.Items;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base.UseActions
{
    [Serializable]
    public class ConsumeItemUseAction : ItemUseAction
    {
        public override bool CanUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (!steamPlayer.TryGetComponent<PlayerInventory>(out var playerInventory)) return false;
            // Empty state deserializes to a new ConsumableData, so an item without state is judged
            // by that type's default IsConsumed.
            var data = ItemStateData.Deserialize<ConsumableData>(playerInventory.Slots[playerInventory.CurrentSlotIndex].State);
            return !data.IsConsumed;
        }

        public override void CompleteUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            if (!steamPlayer.TryGetComponent<PlayerInventory>(out var playerInventory)) return;
            var data = ItemStateData.Deserialize<ConsumableData>(playerInventory.Slots[playerInventory.CurrentSlotIndex].State);
            // Checked again at completion, so a state already marked consumed is not rewritten.
            if (data.IsConsumed) return;
            data.IsConsumed = true;
            playerInventory.ChangeItemData(data.Serialize());
        }
    }
}
