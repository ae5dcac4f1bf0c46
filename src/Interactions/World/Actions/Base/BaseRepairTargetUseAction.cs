/*
 * Shared base for use actions that repair a world object. It finds the repairable behind a target
 * and reads the id of the item the player is holding, so subclasses can start, stop and complete a
 * repair the same way.
 */
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using JetBrains.Annotations;
using Mirror;
using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [Serializable]
    public abstract class BaseRepairTargetUseAction : ItemUseAction
    {
        /// <summary>
        /// Returns null for a null target. A RepairPoint is checked first and forwards to its
        /// MainRepairable. Only then is a repairable component on the target itself used.
        /// </summary>
        protected BaseRepairableItem GetRepairable(NetworkBehaviour target)
        {
            if (target == null) return null;

            if (target.TryGetComponent<RepairPoint>(out var repairPoint)) 
                return repairPoint.MainRepairable;

            if (target.TryGetComponent<BaseRepairableItem>(out var repairable)) 
                return repairable;
            
            return null;
        }
        
        public override bool CanUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            // Use is allowed only while a repairable is found and is not yet repaired.
            return repairable != null && !repairable.IsRepaired;
        }
        
        /// <summary>
        /// Returns the id in the currently selected inventory slot, or -1 when the player has no
        /// PlayerInventory or that slot is empty.
        /// </summary>
        protected int GetCurrentItemId(SteamPlayer steamPlayer)
        {
            if (steamPlayer.TryGetComponent<PlayerInventory>(out var inventory))
            {
                var slot = inventory.Slots[inventory.CurrentSlotIndex];
                if (!slot.IsEmpty) return slot.Id;
            }
            return -1;
        }
    }
}
