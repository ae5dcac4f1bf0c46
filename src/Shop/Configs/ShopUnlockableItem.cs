/*
 * Sells a one-time unlock. CanBuy refuses once the unlocks service reports this Id unlocked, and
 * ProcessPurchase records the unlock through that same service, so the item can be bought only
 * once.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Core.Services.Unlock;
using UnityEngine;

namespace Game.Infrastructure.Core.Shop.Configs {
    [CreateAssetMenu(menuName = "Configs/Shop/UnlockableItem", fileName = "ShopUnlockableItem")]
    public class ShopUnlockableItem : ShopItemConfig {
        [SerializeField] private int _id;
        [SerializeField] private Sprite _icon;
        [SerializeField] private string _displayName;
        public override int Id => _id;
        public override Sprite Icon => _icon;
        public override string DisplayName => _displayName;
        public override bool CanBuy(ShopTerminal terminal, out string failReason) {
            if (G.Get<IUnlocksService>().IsUnlocked(Id)) {
                failReason = "Already Unlocked";
                return false;
            }
            failReason = string.Empty;
            return true;
        }
        public override void ProcessPurchase(ShopTerminal terminal) {
            G.Get<IUnlocksService>().Unlock(Id);
        }
        private void OnValidate() {
            // Only a zero id is replaced, so a hand-set or already derived id survives. Renaming
            // the asset after the first hash keeps the old id, since it is no longer zero.
            if (!string.IsNullOrEmpty(name) && _id == 0) {
                _id = Animator.StringToHash(name);
            }
        }
    }
}
