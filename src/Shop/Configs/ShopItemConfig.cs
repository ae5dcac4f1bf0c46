/*
 * Base asset for one shop catalog entry: subclasses supply id, icon, name and the purchase effect,
 * while the base holds the ticket cost and allows every purchase by default.
 */
using Game.Infrastructure.Core.Player;
using UnityEngine;

namespace Game.Infrastructure.Core.Shop.Configs
{
    public abstract class ShopItemConfig : ScriptableObject
    {
        public abstract int Id { get; }
        public abstract Sprite Icon { get; }
        public abstract string DisplayName { get; }

        [field: SerializeField] public int Cost { get; private set; }

        public virtual bool CanBuy(ShopTerminal terminal, out string failReason)
        {
            failReason = string.Empty;
            return true;
        }

        public abstract void ProcessPurchase(ShopTerminal terminal); 
    }
}
