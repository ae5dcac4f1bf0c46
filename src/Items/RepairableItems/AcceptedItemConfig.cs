using System;
using Game.Infrastructure.Core.Interactions.World;

namespace Game.Infrastructure.Core.Items.RepairableItems
{
    /// <summary>
    /// An item a repair target takes, with the hint shown and the seconds the use is held.
    /// </summary>
    [Serializable]
    public class AcceptedItemConfig
    {
        public ItemData AcceptedItem;
        public string UseHint;
        public float HoldTime;
    }
}
