/*
 * Picks a random item with probability proportional to each entry's weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Data
{
    [Serializable]
    public class LootEntry
    {
        public ItemData Item;
        public int Weight = 10;
    }
    
    [CreateAssetMenu(fileName = "RoomLootTable", menuName = "Configs/Generation/RoomLootTable")]
    public class RoomLootTable : ScriptableObject
    {
        [SerializeField] private List<LootEntry> LootEntries = new ();

        public ItemData GetRandomItem()
        {
            if (LootEntries.Count == 0) return null;

            int totalWeight = LootEntries.Sum(e => e.Weight);
            // Draws from 0 to totalWeight-1 and walks cumulative sums: weights 10 and 30 give
            // points 0–9 to the first item and 10–39 to the second. If weights sum to zero the
            // loop never matches and null is returned.
            int randomPoint = UnityEngine.Random.Range(0, totalWeight);
            int currentWeight = 0;

            foreach (var entry in LootEntries)
            {
                currentWeight += entry.Weight;
                if (randomPoint < currentWeight)
                {
                    return entry.Item;
                }
            }

            return null;
        }
    }
}
