using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Data
{
    /// <summary>
    /// SpawnChance is from 0 to 1: 0.25 spawns about one time in four.
    /// </summary>
    [Serializable]
    public class JunkSpawnAnchor
    {
        public Transform Anchor;
        public float SpawnChance;
    }
}
