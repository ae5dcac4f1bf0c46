using System;

namespace Game.Infrastructure.Core.Player.Inventory
{
    /// <summary>
    /// One inventory slot: the item's id (0 for none) and its serialized ItemStateData.
    /// </summary>
    [Serializable]
    public struct ItemSlot
    {
        public int Id;
        public byte[] State;

        public bool IsEmpty => Id == 0;
    }
}
