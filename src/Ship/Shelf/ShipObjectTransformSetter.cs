/*
 * Finds a place for a world item by checking the item's data Id against each shelf's list of
 * spawnable items, then tries the matching shelves in list order.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World;
using UnityEngine;

namespace Game.Infrastructure.Core.Ship.Shelf
{
    public class ShipObjectTransformSetter : MonoBehaviour
    {
        [SerializeField] private List<ObjectShelf> _shelves;
        
        public bool Place(WorldItem worldItem)
        {
            List<ObjectShelf> filteredShelves =  _shelves
                .Where(s => s.CanSpawn.Count(i => i.Id == worldItem.ItemData.Id) > 0)
                .ToList();
            
            if (filteredShelves.Count == 0)
                return false;
            
            // The first matching shelf that still has a free point takes the item. If every
            // matching shelf is full, the method returns false.
            foreach (ObjectShelf shelf in filteredShelves)
            {
                if (shelf.Place(worldItem))
                    return true;
            }
            
            return false;
        }
    }
}
