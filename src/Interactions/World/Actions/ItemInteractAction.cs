/*
 * Base class for item behaviours that run when an item is picked up. Each one returns the
 * serialized state that is handed to the inventory.
 */
using System;
using Game.Infrastructure.Core.Player;

namespace Game.Infrastructure.Core.Interactions.World.Actions
{
    [Serializable]
    public abstract class ItemInteractAction
    {
        public abstract byte[] OnInteractHandler(SteamPlayer player, WorldItem item);

    }
}
