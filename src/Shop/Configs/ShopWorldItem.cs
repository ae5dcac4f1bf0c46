/*
 * Sells a physical item whose id and icon come from the referenced ItemData; buying queues that
 * data on the terminal's printer instead of granting it directly. Purchase requires the unlock
 * whose id is the hash of "Printer", which matches a ShopUnlockableItem asset named "Printer"
 * whose id was derived from its name.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Services.Unlock;
using UnityEngine;


namespace Game.Infrastructure.Core.Shop.Configs {
    [CreateAssetMenu(menuName = "Configs/Shop/WorldItem", fileName = "ShopWorldItem")]
    public class ShopWorldItem : ShopItemConfig {
        [SerializeField] private ItemData _itemData;
        [SerializeField] private string _customName;

        public override int Id => _itemData.Id;
        public override Sprite Icon => _itemData.Icon;
        /// <summary>
        /// An empty or null custom name falls back to the ItemData asset's own name.
        /// </summary>
        public override string DisplayName => string.IsNullOrEmpty(_customName) ? _itemData.name : _customName;

        public override bool CanBuy(ShopTerminal terminal, out string failReason) {
            if (!G.Get<IUnlocksService>().IsUnlocked(Animator.StringToHash("Printer"))) {
                failReason = "Need a Printer";
                return false;
            }
            failReason = string.Empty;
            return true;
        }
        public override void ProcessPurchase(ShopTerminal terminal) {
            terminal.Printer.QueueForPrinting(_itemData);
        }
    }
}
