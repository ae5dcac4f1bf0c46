/*
 * Interact action that unsticks a snail by clearing IsStuck and the parent net id in its SnailData
 * and returning the new state. An empty state is returned as it is.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    [Serializable]
    public class SnailInteractAction : ItemInteractAction
    {
        public override byte[] OnInteractHandler(Player.SteamPlayer player, WorldItem item)
        {
            // Empty state returns here, so interacting never creates a default SnailData.
            if (item.State == null || item.State.Length == 0) return item.State;

            var data = ItemStateData.Deserialize<SnailData>(item.State);

            data.IsStuck = false;
            data.ParentNetId = 0;
            
            return data.Serialize();
        }
    }
}
