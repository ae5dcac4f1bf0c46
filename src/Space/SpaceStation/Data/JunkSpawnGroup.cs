using System;
using System.Collections.Generic;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Data
{
    /// <summary>
    /// Loot rolled at each anchor; the group is skipped unless its decoration is the chosen one
    /// and its doorway stays walled (either left empty means no such condition).
    /// </summary>
    [Serializable]
    public class JunkSpawnGroup
    {
        public RoomLootTable LootTable;
        public GameObject TiedToDecoration;
        public SpaceStationRoomAnchor TiedToClosedDoor;
        public List<JunkSpawnAnchor> Anchors = new();
    }
}
