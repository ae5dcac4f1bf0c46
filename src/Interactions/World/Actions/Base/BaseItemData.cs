/*
 * Adds no fields to ItemStateData, so it serializes as an empty JSON object.
 */
using System;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [Serializable]
    public class BaseItemData : ItemStateData
    {
        
    }
}
