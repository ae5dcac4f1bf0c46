using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Items.RepairableItems;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Data
{
    /// <summary>
    /// SpawnCount copies of Prefab on distinct anchors picked at random.
    /// </summary>
    [Serializable]
    public class GuaranteedSpawnGroup
    {
        public BaseRepairableItem Prefab;
        public List<Transform> Anchors = new();
        public int SpawnCount;
    }
}
