/*
 * Separate interaction point that mirrors a linked repairable. It accepts items from its own
 * config list but reports them usable only while _mainRepairable exists and is not yet repaired.
 * Hint, hold time and icon come from its own configs, matched by the first entry with that item
 * Id, and nothing here performs a repair.
 */
using Game.Infrastructure.Core.Interactions.World;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems
{
    public class RepairPoint : NetworkBehaviour, IItemReceiver
    {
        [SerializeField] private BaseRepairableItem _mainRepairable;
        [SerializeField] private AcceptedItemConfig[] _acceptedItems;
        
        public BaseRepairableItem MainRepairable  => _mainRepairable;
        
        public bool CanUseItem(ItemData itemData)
        {
            // A null target, a repaired target or a null item each give false before any config
            // lookup.
            if (_mainRepairable == null || _mainRepairable.IsRepaired || itemData == null) return false;
            return TryGetItemConfig(itemData.Id, out _);
        }

        public string GetUseHint(ItemData itemData)
        {
            if (itemData != null && TryGetItemConfig(itemData.Id, out var config)) return config.UseHint;
            return string.Empty;
        }
        
        public float GetUseHoldTime(ItemData itemData)
        {
            // Unmatched or null items get a hold time of zero.
            if (itemData != null && TryGetItemConfig(itemData.Id, out var config)) return config.HoldTime; 
            return 0;
        }
        
        public Sprite GetRequiredItemIcon()
        {
            // The icon comes from the first config entry only and is hidden once the target is
            // repaired.
            if (_mainRepairable == null || _mainRepairable.IsRepaired || _acceptedItems == null || _acceptedItems.Length == 0) return null;
            var acceptedItem = _acceptedItems[0].AcceptedItem;
            return acceptedItem != null ? acceptedItem.RepairableIcon : null;
        }

        private bool TryGetItemConfig(int itemId, out AcceptedItemConfig config)
        {
            foreach (var c in _acceptedItems)
            {
                if (c.AcceptedItem != null && c.AcceptedItem.Id == itemId)
                {
                    config = c;
                    return true;
                }
            }
            config = default;
            return false;
        }
    }
}
