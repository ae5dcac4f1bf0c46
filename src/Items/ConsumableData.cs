/*
 * Item state recording whether a consumable has been used up.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;

namespace Game.Infrastructure.Core.Items
{
    [Serializable]
    public class ConsumableData : ItemStateData
    {
        public bool IsConsumed;
    }
}
