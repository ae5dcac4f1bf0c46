/*
 * Builds a space station level, but only on an active network server. A random seed drives room
 * generation, and the same seed starts the Random used for enemy spawning. The generated rooms are
 * moved into a temporary scene while the navigation mesh is updated, then moved back before
 * enemies are spawned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Enemy;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Utils;
using Mirror;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Game.Infrastructure.Core.Bootstrappers
{
    public class SpaceStationBootstrapper : BaseBootstrap
    {
        [SerializeField] private NavMeshSurface _navMeshSurface;
        [SerializeField] private EnemiesSpawner _enemySpawner;

        protected override void Boot()
        {
            // Clients return here, so generation, navmesh baking and spawning happen only where
            // the server is active.
            if (!NetworkServer.active)
                return;

            // The token is cancelled when this object is destroyed.
            BuildLevelSequenceAsync(this.GetCancellationTokenOnDestroy()).Forget();
        }
        
        private async UniTaskVoid BuildLevelSequenceAsync(CancellationToken token)
        {
            // Next(1 << 15) gives a seed from 0 to 32767, because the upper bound 32768 is
            // exclusive.
            var seed = new Random().Next(1 << 15);
            var levelRandom = new Random(seed);

            var generator = ServiceLocator.G.Get<ISpaceStationGenerator>();
            var spawnedRooms = await generator.GenerateAsync(6, seed, token);

            // Cancellation is checked only here, so a destroy during navmesh building does not
            // stop enemy spawning.
            if (token.IsCancellationRequested)
                return;

            await BuildNavMeshAsync(spawnedRooms);

            _enemySpawner.SpawnEnemies(spawnedRooms, levelRandom);

            this.Log("Level ready");
        }

        private async UniTask BuildNavMeshAsync(List<SpaceStationRoom> spawnedRooms)
        {
            Scene navmeshScene = SceneManager.CreateScene("NavmeshBuild");

            foreach (var room in spawnedRooms)
                SceneManager.MoveGameObjectToScene(room.gameObject, navmeshScene);

            // Navmesh data is created and registered only on the first build. Later builds update
            // the same data.
            if (_navMeshSurface.navMeshData == null)
            {
                _navMeshSurface.navMeshData = new NavMeshData();
                _navMeshSurface.AddData();
            }

            await _navMeshSurface.UpdateNavMesh(_navMeshSurface.navMeshData).ToUniTask();

            this.Log("Navmesh build complete");

            // Back into the station's own scene, where the generator put them.
            var stationScene = gameObject.scene;
            foreach (var room in spawnedRooms)
                SceneManager.MoveGameObjectToScene(room.gameObject, stationScene);

            // The unload is started but not awaited.
            SceneManager.UnloadSceneAsync(navmeshScene);
        }
    }
}
