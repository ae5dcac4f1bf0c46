using Game.Infrastructure.Core.Interactions.World;
using UnityEngine;

namespace Game.Infrastructure.Core.Items
{
    /// <summary>
    /// A target that held items are used on, such as a repair point.
    /// </summary>
    public interface IItemReceiver
    {
        bool CanUseItem(ItemData itemData);
        string GetUseHint(ItemData itemData);
        float GetUseHoldTime(ItemData itemData);

        /// <summary>
        /// The icon of the item this target still needs, or null.
        /// </summary>
        Sprite GetRequiredItemIcon();
    }
}
