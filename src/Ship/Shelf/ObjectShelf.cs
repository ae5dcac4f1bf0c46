/*
 * Places world items at a shelf's spawn points and uses each point once, in list order.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World;
using UnityEngine;

namespace Game.Infrastructure.Core.Ship.Shelf
{
    public class ObjectShelf : MonoBehaviour
    {
        [SerializeField] private List<ItemData> _canSpawn;
        [SerializeField] private List<Transform> _points;
        
        public IReadOnlyList<ItemData> CanSpawn => _canSpawn;

        public bool Place(WorldItem worldItem)
        {
            if (_points.Count == 0)
                return false;
            
            // Takes the first free point and removes it from the list. With three points, three
            // placements succeed and the fourth returns false.
            Transform point = _points[0];
            _points.Remove(point);
            worldItem.transform.position = point.position;
            worldItem.transform.rotation = point.rotation;
            return true;
        }
    }
}
