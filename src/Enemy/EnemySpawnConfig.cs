/*
 * Serializable entry holding a prefab, a spawn count and the SpawnLocationType values allowed for
 * it; the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy
{
    [Serializable]
    public class EnemySpawnConfig
    {
        public GameObject Prefab;
        public List<SpawnLocationType> AllowedLocations = new();
        public int Count;
    }
}
