/*
 * Places enemy prefabs into generated station rooms on the server, using the caller's
 * System.Random for every shuffle and anchor pick. SpawnEnemies expands the configs into a queue
 * with one entry per enemy and shuffles both the queue and the rooms. It then hands each enemy to
 * the rooms in round-robin order until one accepts it. TrySpawnAtRoom accepts an enemy only if the
 * room has a free anchor of an allowed location type. It then marks that anchor occupied,
 * instantiates the prefab there, moves it into the room's scene and network-spawns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Utils;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Game.Infrastructure.Core.Enemy
{
    public class EnemiesSpawner : MonoBehaviour
    {
        [SerializeField] private List<EnemySpawnConfig> _enemiesToSpawn = new List<EnemySpawnConfig>();

        [Server]
        public void SpawnEnemies(IReadOnlyList<SpaceStationRoom> rooms, Random random)
        {
            // At least two rooms are required because the first room is skipped below.
            if (rooms == null || rooms.Count <= 1)
            {
                this.LogError("Not enough rooms to spawn enemies!");
                return;
            }
            
            // The first room is never used for enemies; for example, 5 rooms leave 4 candidates.
            List<SpaceStationRoom> availableRooms = rooms.Skip(1).ToList();
            
            List<EnemySpawnConfig> spawnQueue = new List<EnemySpawnConfig>();
            
            foreach (var config in _enemiesToSpawn)
            {
                // Configs without a prefab or allowed locations are dropped silently.
                if (config.Prefab == null || config.AllowedLocations == null || config.AllowedLocations.Count == 0)
                    continue;

                // A Count of zero or less adds nothing to the queue.
                for (int i = 0; i < config.Count; i++)
                {
                    spawnQueue.Add(config);
                }
            }

            // The list is shuffled by sorting on random keys.
            spawnQueue = spawnQueue.OrderBy(_ => random.Next()).ToList();

            List<SpaceStationRoom> shuffledRooms = availableRooms.OrderBy(_ => random.Next()).ToList();
            // roomIndex carries over between enemies and advances even after a success, so
            // consecutive enemies start in different rooms.
            int roomIndex = 0;

            foreach (var enemyConfig in spawnQueue)
            {
                int attempts = 0;
                bool spawned = false;

                // Each enemy tries every room at most once. For example, with 3 rooms and
                // roomIndex 2, it tries rooms 2, 0 and 1. If none has a usable anchor, the enemy
                // is skipped without a log.
                while (attempts < shuffledRooms.Count && !spawned)
                {
                    SpaceStationRoom room = shuffledRooms[roomIndex];
                    
                    if (TrySpawnAtRoom(enemyConfig, room, random))
                    {
                        spawned = true;
                    }

                    attempts++;
                    roomIndex = (roomIndex + 1) % shuffledRooms.Count;
                }
            }
        }

        [Server]
        private bool TrySpawnAtRoom(EnemySpawnConfig config, SpaceStationRoom room, Random random)
        {
            if (room.SpawnAnchors == null || room.SpawnAnchors.Length == 0)
                return false;

            List<EnemySpawnAnchor> validAnchors = room.SpawnAnchors
                .Where(a => a != null && !a.IsOccupied && config.AllowedLocations.Contains(a.LocationType))
                .ToList();

            if (validAnchors.Count == 0)
                return false;

            EnemySpawnAnchor randomAnchor = validAnchors[random.Next(validAnchors.Count)];

            // The anchor is marked before instantiating so that later enemies in this call can't
            // pick it again.
            randomAnchor.IsOccupied = true;

            GameObject enemy = Instantiate(config.Prefab, 
                randomAnchor.transform.position, 
                randomAnchor.transform.rotation);

            // The enemy must live in the room's scene, since JellyEnemy queries gameObject.scene's
            // physics scene to find players.
            SceneManager.MoveGameObjectToScene(enemy, room.gameObject.scene);

            // The enemy is spawned after the scene move, so the network object is created in its
            // final scene.
            NetworkServer.Spawn(enemy);

            return true;
        }
    }
}
