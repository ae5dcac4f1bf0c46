/*
 * The work is synchronous, and the returned UniTask is already complete. Cancellation is checked
 * only before each room attempt, and it returns the rooms built so far without spawning them. The
 * attempt budget can end placement short of roomCount. A repairable is spawned only once a room
 * accepts it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Items.RepairableItems;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Game.Infrastructure.Core.Space.SpaceStation.Generation
{
    /// <summary>
    /// Builds the station from a seed: the start room at this object, then rooms joined to free
    /// anchors of the placed ones, dropping any that overlap; then repairables, junk and
    /// guaranteed items. Everything runs in one go, so nothing else draws from
    /// UnityEngine.Random in between and the same seed gives the same station.
    /// </summary>
    public class SpaceStationGenerator : MonoBehaviour, ISpaceStationGenerator
    {
        /// <summary>
        /// If unassigned, generation returns an empty list without placing anything.
        /// </summary>
        [SerializeField] private SpaceStationRoom _startRoom;
        [SerializeField] private List<SpaceStationRoom> _roomPrefabs = new List<SpaceStationRoom>();
        [Tooltip("Each entry is placed once, in a room that accepts its type and has no repairable yet")]
        [SerializeField] private List<BaseRepairableItem> _repairables = new List<BaseRepairableItem>();
        [SerializeField] private LayerMask _dungeonLayer;
        /// <summary>
        /// Attempt budget per requested room: 10 rooms at 20 each allow 200 tries, failed ones
        /// included.
        /// </summary>
        [SerializeField] private int _attemptsPerRoom = 20;

        public UniTask<List<SpaceStationRoom>> GenerateAsync(int roomCount, int seed, CancellationToken token)
        {
            // Seeded before any early return, so every draw in this run follows the seed's
            // sequence.
            Random.InitState(seed);
            var rooms = new List<SpaceStationRoom>();

            if (_startRoom == null || token.IsCancellationRequested)
                return UniTask.FromResult(rooms);

            rooms.Add(CreateRoom(_startRoom, transform.position, transform.rotation));

            var attempts = roomCount * _attemptsPerRoom;
            // The post-decrement checks before counting down, so a budget of 200 allows exactly
            // 200 TryAddRoom calls.
            while (rooms.Count < roomCount && attempts-- > 0 && _roomPrefabs.Count > 0)
            {
                if (token.IsCancellationRequested)
                    return UniTask.FromResult(rooms);

                TryAddRoom(rooms);
            }

            // Spawned only after the layout is final, so rooms dropped for overlap never reach
            // clients.
            foreach (var room in rooms)
                NetworkServer.Spawn(room.gameObject);

            PlaceRepairables(rooms);

            // Junk and guaranteed items draw after the repairables, so reordering these calls
            // changes what a seed produces.
            foreach (var room in rooms)
            {
                room.GenerateJunk();
                room.GenerateGuaranteedItems();
            }

            return UniTask.FromResult(rooms);
        }

        /// <summary>
        /// Instantiate places objects in the active scene; the move keeps them in the generator's
        /// scene.
        /// </summary>
        private SpaceStationRoom CreateRoom(SpaceStationRoom prefab, Vector3 position, Quaternion rotation)
        {
            var room = Instantiate(prefab, position, rotation);
            SceneManager.MoveGameObjectToScene(room.gameObject, gameObject.scene);
            return room;
        }

        private void TryAddRoom(List<SpaceStationRoom> rooms)
        {
            var freeAnchors = rooms.SelectMany(r => r.Anchors).Where(a => !a.IsConnected).ToList();
            // Drawn before the checks below, so even a skipped attempt uses one random value and
            // one unit of budget.
            var prefab = _roomPrefabs[Random.Range(0, _roomPrefabs.Count)];

            if (freeAnchors.Count == 0 || prefab == null || prefab.Anchors.Count == 0)
                return;

            var fromAnchor = freeAnchors[Random.Range(0, freeAnchors.Count)];
            var from = fromAnchor.transform;
            var room = CreateRoom(prefab, Vector3.zero, Quaternion.identity);
            var toAnchor = room.Anchors[Random.Range(0, room.Anchors.Count)];
            var to = toAnchor.transform;

            // Turn the room so its anchor faces back along the free one, then bring the two
            // anchors together.
            var anchorInRoom = Quaternion.Inverse(room.transform.rotation) * to.rotation;
            // Example: if the free anchor faces +Z, the room turns so its chosen anchor faces -Z;
            // anchorInRoom first cancels that anchor's own turn within the room.
            room.transform.rotation = Quaternion.LookRotation(-from.forward, from.up) * Quaternion.Inverse(anchorInRoom);
            // Moved after turning, since the turn changes where the room's anchor sits in the
            // world.
            room.transform.position += from.position - to.position;

            // A rejected room spends the attempt but leaves the free anchor open for later tries.
            if (room.Overlaps(_dungeonLayer))
            {
                // Deactivated first so its colliders leave the physics world at once.
                room.gameObject.SetActive(false);
                Destroy(room.gameObject);
                return;
            }

            fromAnchor.SetConnected(true);
            toAnchor.SetConnected(true);
            rooms.Add(room);
        }

        private void PlaceRepairables(List<SpaceStationRoom> rooms)
        {
            foreach (var prefab in _repairables)
            {
                if (prefab == null)
                    continue;

                var item = Instantiate(prefab);
                SceneManager.MoveGameObjectToScene(item.gameObject, gameObject.scene);

                // A random first room, then a wrap-around scan: with 5 rooms and start 3, the
                // order is 3, 4, 0, 1, 2.
                var start = Random.Range(0, rooms.Count);
                var placed = false;

                for (var i = 0; i < rooms.Count && !placed; i++)
                {
                    var room = rooms[(start + i) % rooms.Count];
                    placed = !room.RepairableAttached && room.GenerateRepairable(item);
                }

                if (placed)
                {
                    NetworkServer.Spawn(item.gameObject);
                }
                else
                {
                    item.gameObject.SetActive(false);
                    Destroy(item.gameObject);
                }
            }
        }
    }
}
