/*
 * Holds one generated station room: connection anchors, spawn points for junk, guaranteed items
 * and a repairable object, plus one randomly chosen decoration. Server-only methods spawn
 * networked items into it, and the decoration index picked in OnStartServer is synced so clients
 * enable the same object. An attached repairable's repaired state drives room power through a
 * SyncVar whose hook publishes IsPowered. Overlaps reports whether the room's box colliders
 * intrude on other geometry.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Enemy;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Space.SpaceStation.Data;
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Networks;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Space.SpaceStation.Generation
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class SpaceStationRoom : NetworkBehaviour
    {
        [Header("References")]
        [SerializeField] private List<SpaceStationRoomAnchor> _anchors = new List<SpaceStationRoomAnchor>();
        [SerializeField] private List<BoxCollider> _overlapColliders = new List<BoxCollider>();

        [SerializeField] private List<Transform> _repairableAnchors = new List<Transform>();
        [SerializeField] private List<Transform> _itemsAnchors = new List<Transform>();
        [SerializeField] private List<RepairableItemType> _repairableItemTypes = new List<RepairableItemType>();

        [SerializeField] private List<JunkSpawnGroup> _junkGroups = new List<JunkSpawnGroup>();
        [SerializeField] private List<GuaranteedSpawnGroup> _guaranteedGroups = new List<GuaranteedSpawnGroup>();

        [SerializeField] private List<GameObject> _randomEnable;

        // Спавн мобов
        [SerializeField] public EnemySpawnAnchor[] _spawnAnchors;

        /// <summary>
        /// Shrinks each overlap box by twice this value on every axis, so rooms whose faces merely
        /// touch are not reported as overlapping.
        /// </summary>
        private const float Padding = 0.01f;

        /// <summary>
        /// Written only by SetPowered on the server; the hook mirrors it into _isPowered.
        /// </summary>
        [SyncVar(hook = nameof(OnPoweredSyncChanged))]
        private bool _syncIsPowered = false;

        [SyncVar]
        private int _randomEnableIndex = 0;

        public override void OnStartServer()
        {
            // The integer overload excludes its upper bound, so the index is 0..Count-1; with an
            // empty list it is 0 and never read.
            _randomEnableIndex = UnityEngine.Random.Range(0, _randomEnable.Count);
        }

        [Server]
        public void GenerateJunk()
        {
            if (_junkGroups.Count == 0) return;

            GameObject activeDecoration = null;
            if (_randomEnable.Count > 0 && _randomEnableIndex >= 0 && _randomEnableIndex < _randomEnable.Count)
            {
                activeDecoration = _randomEnable[_randomEnableIndex];
            }

            foreach (var group in _junkGroups)
            {
                if (group.LootTable == null) continue;
                
                // Groups bound to a decoration spawn only when that decoration is the enabled one,
                // and groups bound to a door spawn only while that anchor is still unconnected.
                if (group.TiedToDecoration != null && group.TiedToDecoration != activeDecoration) continue;

                if (group.TiedToClosedDoor != null && group.TiedToClosedDoor.IsConnected) continue;

                foreach (var anchorData in group.Anchors)
                {
                    if (anchorData.Anchor == null) continue;

                    // Random.value lies in 0..1, so SpawnChance 0.25 lets about a quarter of
                    // anchors spawn, 1 always spawns and 0 almost never does.
                    if (UnityEngine.Random.value > anchorData.SpawnChance) continue;

                    var itemData = group.LootTable.GetRandomItem();

                    if (itemData != null && itemData.WorldItemPrefab != null)
                    {
                        GameObject itemPrefab = itemData.WorldItemPrefab.gameObject;

                        GameObject spawnedItem = Instantiate(itemPrefab, anchorData.Anchor.position, anchorData.Anchor.rotation);

                        var manager = NetworkManager.singleton as GameNetworkManager;
                        var spawnedIdentity = spawnedItem.GetComponent<NetworkIdentity>();
                        if (manager != null && spawnedIdentity != null)
                        {
                            // Done before NetworkServer.Spawn, and skipped when the manager is not
                            // a GameNetworkManager or the prefab has no NetworkIdentity.
                            manager.MoveObjectToScene(spawnedIdentity, gameObject.scene.name);
                        }

                        NetworkServer.Spawn(spawnedItem);
                    }
                }
            }
        }

        [Server]
        public void GenerateGuaranteedItems()
        {
            if (_guaranteedGroups.Count == 0) return;

            var manager = NetworkManager.singleton as GameNetworkManager;

            foreach (var group in _guaranteedGroups)
            {
                if (group.Prefab == null || group.Anchors.Count == 0 || group.SpawnCount <= 0) continue;

                List<Transform> shuffledAnchors = new List<Transform>(group.Anchors);
                // Fisher–Yates shuffle of a copy, so the group's own anchor list keeps its order.
                for (int i = shuffledAnchors.Count - 1; i > 0; i--)
                {
                    int randomIndex = UnityEngine.Random.Range(0, i + 1);
                    (shuffledAnchors[i], shuffledAnchors[randomIndex]) = (shuffledAnchors[randomIndex], shuffledAnchors[i]);
                }

                // Taking the first spawnCount shuffled anchors gives distinct random spots: 5
                // anchors with SpawnCount 2 fill 2 of them, SpawnCount 8 fills all 5.
                int spawnCount = Mathf.Min(group.SpawnCount, shuffledAnchors.Count);

                for (int i = 0; i < spawnCount; i++)
                {
                    Transform anchor = shuffledAnchors[i];
                    if (anchor == null) continue;

                    var itemInstance = Instantiate(group.Prefab, anchor.position, anchor.rotation);
                    var spawnedIdentity = itemInstance.GetComponent<NetworkIdentity>();

                    if (manager != null && spawnedIdentity != null)
                    {
                        manager.MoveObjectToScene(spawnedIdentity, gameObject.scene.name);
                    }

                    NetworkServer.Spawn(itemInstance.gameObject);

                    // Each spawned instance pushes its repaired state into SetPowered; with
                    // several, the latest emission from any of them sets the room's power. The
                    // subscription is disposed when this room is destroyed.
                    itemInstance.IsRepairedReactive
                        .Subscribe(repaired =>
                        {
                            SetPowered(repaired);
                        })
                        .RegisterTo(destroyCancellationToken);
                    RepairableAttached = true;
                }
            }
        }

        [Server]
        public bool GenerateRepairable(BaseRepairableItem item)
        {
            // Returns false without touching the item when the room does not accept this type or
            // has no repairable anchor.
            if (!_repairableItemTypes.Contains(item.Type) || _repairableAnchors.Count == 0) return false;

            var rnd = new System.Random();
            var anchor = _repairableAnchors[rnd.Next(_repairableAnchors.Count)];

            item.transform.position = anchor.position;
            item.transform.rotation = anchor.rotation;

            item.GenerateItems(_itemsAnchors);
            // From here room power follows this item's repaired state, as with guaranteed groups.
            RepairableAttached = true;
            item.IsRepairedReactive
                .Subscribe(repaired =>
                {
                    SetPowered(repaired);
                })
                .RegisterTo(destroyCancellationToken);

            return true;
        }

        private readonly ReactiveProperty<bool> _isPowered = new(false);

        public ReadOnlyReactiveProperty<bool> IsPowered => _isPowered;
        public IReadOnlyList<SpaceStationRoomAnchor> Anchors => _anchors;
        public IReadOnlyList<Transform> ItemAnchors => _itemsAnchors;
        public bool RepairableAttached { get; private set; }
        public EnemySpawnAnchor[] SpawnAnchors => _spawnAnchors;

        [field: SerializeField] public bool IsHallway { get; private set; }

        public override void OnStartClient()
        {
            // Disables every decoration and enables only the one at the synced index, matching the
            // server's choice.
            if (_randomEnable.Count == 0) return;

            foreach (var obj in _randomEnable) obj.SetActive(false);

            _randomEnable[_randomEnableIndex].SetActive(true);
        }

        public bool Overlaps(LayerMask dungeonLayer)
        {
            // Flushes pending transform changes to physics so a room just moved into place is
            // queried at its new pose.
            Physics.SyncTransforms();

            var localColliders = GetComponentsInChildren<BoxCollider>();
            if (localColliders.Length == 0) return false;

            var physicsScene = gameObject.scene.GetPhysicsScene();

            foreach (var col in localColliders)
            {
                if (col == null || !col.enabled) continue;

                Vector3 worldCenter = col.transform.TransformPoint(col.center);
                Quaternion worldRot = col.transform.rotation;

                Vector3 scale = col.transform.lossyScale;
                Vector3 worldSize = new Vector3(
                    col.size.x * Mathf.Abs(scale.x),
                    col.size.y * Mathf.Abs(scale.y),
                    col.size.z * Mathf.Abs(scale.z)
                );

                // Example: size (4,3,4) at scale 1 gives half extents (2,1.5,2), minus 0.02 each
                // to (1.98,1.48,1.98); the 0.001 floor keeps tiny boxes valid.
                Vector3 halfExtents = worldSize * 0.5f - Vector3.one * (Padding * 2f);
                halfExtents = Vector3.Max(halfExtents, Vector3.one * 0.001f);

                const int maxColliders = 200;
                Collider[] found = new Collider[maxColliders];
                // Triggers count as hits; at most 200 results are read per box.
                int count = physicsScene.OverlapBox(worldCenter, halfExtents, found, worldRot, dungeonLayer, QueryTriggerInteraction.Collide);

                for (int i = 0; i < count; i++)
                {
                    var other = found[i];
                    if (other == null) continue;

                    // Hits on the room's own colliders are ignored; the first other collider on
                    // dungeonLayer answers true.
                    if (other.transform.IsChildOf(transform)) continue;

                    return true;
                }
            }
            return false;
        }

        [Server]
        private void SetPowered(bool isPowered)
        {
            _syncIsPowered = isPowered;
        }

        private void OnPoweredSyncChanged(bool oldVal, bool newVal)
        {
            _isPowered.Value = newVal;
        }


    }
}
