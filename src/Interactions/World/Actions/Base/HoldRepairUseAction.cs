/*
 * Repair action for a held use. Starting marks the target's repair as in progress with the held
 * item's id, and stopping clears it with -1. Completing repairs the target and, if configured,
 * removes the held item from the player's inventory.
 */
using System;
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using JetBrains.Annotations;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [Serializable]
    public class HoldRepairUseAction : BaseRepairTargetUseAction
    {
        /// <summary>
        /// When true, completing a repair removes the held item from the inventory by its current
        /// id.
        /// </summary>
        [SerializeField]
        private bool _consumeOnUse = true;
        
        public override void StartUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null)
                repairable.SetRepairInProgress(GetCurrentItemId(steamPlayer));
        }

        public override void StopUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null)
                repairable.SetRepairInProgress(-1);
        }
        
        public override void CompleteUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            // A missing or already repaired target returns here, before Repair and before any item
            // is removed.
            if (repairable == null || repairable.IsRepaired) return;

            repairable.Repair();
            
            // The item is removed only after Repair has run, and only when the player has a
            // PlayerInventory.
            if (_consumeOnUse && steamPlayer.TryGetComponent<PlayerInventory>(out var playerInventory))
            {
                playerInventory.RemoveItem(GetCurrentItemId(steamPlayer));
            }
        }
    }
}
