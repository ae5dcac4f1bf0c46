/*
 * Asset listing the item definitions, exposed read-only. When edited, it drops any entry whose Id
 * repeats an earlier one, and keeps at most one empty slot.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World
{
    [CreateAssetMenu(fileName = "ItemsDatabase", menuName = "Configs/Items/ItemsDatabase")]
    public class ItemsDatabase : ScriptableObject
    {
        [SerializeField] private List<ItemData> _items = new();
        public IReadOnlyList<ItemData> Items => _items;
        private void OnValidate()
        {
            _items = _items?.DistinctBy(x => x?.Id).ToList();
        }

    }
}
