using UnityEngine;

namespace Game.Infrastructure.Core.Items
{
    /// <summary>
    /// A holder that takes a world item out of the player's hands.
    /// </summary>
    public interface IItemReceptacle
    {
        bool CanAcceptItem(int itemId, byte[] state);

        /// <summary>
        /// False when refused; the caller then destroys the spawned item.
        /// </summary>
        bool TryInsertItem(GameObject item, byte[] state);
    }
}
