/*
 * Base class for item behaviours that run on collision. Each one returns the item's new serialized
 * state.
 */
using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions
{
    [Serializable]
    public abstract class ItemCollideAction
    {
        public abstract byte[] OnCollisionEnterHandler(Collision collision, WorldItem item);
    }
}
