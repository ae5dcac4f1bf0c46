/*
 * Handles a held item being used to repair a target. It resolves the target to a repairable and
 * marks repair as in progress with the held item's id. On completion it repairs the target and
 * removes that item from the player's inventory. Start, Stop and Complete each resolve the target
 * again instead of caching it, so a null or non-repairable target makes them do nothing to any
 * repairable.
 */
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Injection.ServiceLocator;
using JetBrains.Annotations;
using Mirror;
using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base.UseActions
{
    [Serializable]
    public class RepairTargetUseAction : ItemUseAction
    {
        protected BaseRepairableItem GetRepairable(NetworkBehaviour target)
        {
            if (target == null)
                return null;

            // A RepairPoint takes priority and forwards to its MainRepairable, so a point on a
            // larger object repairs that object rather than itself.
            if (target.TryGetComponent(out RepairPoint repairPoint))
                return repairPoint.MainRepairable;
            else if (target.TryGetComponent(out BaseRepairableItem repairable))
                return repairable;
            else
                return null;
        }

        public override bool CanUse(SteamPlayer steamPlayer, NetworkBehaviour target)
        {
            BaseRepairableItem repairable = GetRepairable(target);
            // Already-repaired targets are refused, so a finished repair cannot start again.
            return repairable != null && !repairable.IsRepaired;
        }

        public override void StartUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
            BaseRepairableItem repairable = GetRepairable(target);
            if (repairable != null)
            {
                int itemId = GetCurrentItemId(steamPlayer);
                repairable.SetRepairInProgress(itemId);
            }
        }

        public override void StopUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
            BaseRepairableItem repairable = GetRepairable(target);
            if (repairable != null)
                repairable.SetRepairInProgress(-1);
        }

        public override void CompleteUse(SteamPlayer steamPlayer, [CanBeNull] NetworkBehaviour target)
        {
            BaseRepairableItem repairable = GetRepairable(target);
            if (repairable == null || repairable.IsRepaired)
                return;

            // The item id is read before Repair, and that same id is then removed from the
            // inventory, consuming the item used.
            int itemId = GetCurrentItemId(steamPlayer);

            repairable.Repair();
            if (steamPlayer.TryGetComponent(out PlayerInventory inventory))
                inventory.RemoveItem(itemId);
        }

        protected int GetCurrentItemId(SteamPlayer steamPlayer)
        {
            if (steamPlayer.TryGetComponent(out PlayerInventory inventory))
            {
                // Looks up the slot at the current index; an empty slot or a missing inventory
                // both return -1.
                ItemSlot currentSlot = inventory.Slots[inventory.CurrentSlotIndex];
                if (!currentSlot.IsEmpty)
                    return currentSlot.Id;
            }

            return -1;
        }
    }
}
