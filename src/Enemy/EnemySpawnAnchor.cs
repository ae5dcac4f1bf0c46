/*
 * Marks an enemy spawn point with its location type and an occupied flag that the spawner sets.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy
{
    public class EnemySpawnAnchor : MonoBehaviour
    {
        public SpawnLocationType LocationType;

        [HideInInspector] public bool IsOccupied = false;
    }
}
