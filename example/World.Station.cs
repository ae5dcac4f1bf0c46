/*
 * Builds the space station's content and the GenerationTest scene. BuildStationAssets makes the
 * loot tables, gives each repairable its tools and builds the enemy prefabs, then the start room
 * and three room prefabs. BuildGenerationTest hands these to a generator at StationOrigin and sets
 * up the enemy spawner and the navmesh. StationRoom builds each room's shell and doorway anchors,
 * and Repairs, Junk and EnemyAnchors add spots as child points. The layer constants tie the parts
 * together: room bounds on DungeonLayer feed the generator's mask, and surfaces on SurfaceLayer
 * feed the navmesh and the enemies.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Bootstrappers;
using Game.Infrastructure.Core.Enemy;
using Game.Infrastructure.Core.Enemy.CrawlerEnemy;
using Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Space;
using Game.Infrastructure.Core.Space.SpaceStation.Data;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Installers;
using Mirror;
using StandIn;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

namespace Example
{
    // The station: the generator's room prefabs, loot tables, the repairables' tools, the crawler and jelly
    // prefabs, and the GenerationTest scene that each trip loads additively.
    public static partial class World
    {
        // Layers: room bounds (the generator's overlap test), walls / floors / ceilings (crawler surfaces and
        // line of sight), players (what the enemies look for).
        public const int DungeonLayer = 8, SurfaceLayer = 9, PlayerLayer = 3;
        /// <summary>
        /// Rooms are 5 m tall, like the ship's hull; ceiling spots sit 0.2 m below the top, at 4.8.
        /// </summary>
        public const float RoomHeight = 5f;
        // The first room's open -z side meets the ship's nose (z 9), its floor's top level with the ship's.
        public static readonly Vector3 StationOrigin = new Vector3(0f, -0.2f, 14f);

        /// <summary>
        /// Kept out of RoomPrefabs and given to the generator separately.
        /// </summary>
        public static SpaceStationRoom StartRoomPrefab;
        public static readonly List<SpaceStationRoom> RoomPrefabs = new List<SpaceStationRoom>();
        public static RoomLootTable JunkLoot, CrateLoot;
        public static GameObject CrawlerPrefab, AttachedCrawlerPrefab, JellyPrefab;

        /// <summary>
        /// Clears RoomPrefabs so a rebuild does not double it. Builds the enemy prefabs before the
        /// rooms, and the start room before the other three.
        /// </summary>
        static partial void BuildStationAssets()
        {
            RoomPrefabs.Clear();

            JunkLoot = Loot("JunkLoot", (Battery, 30), (Snack, 10));
            CrateLoot = Loot("CrateLoot", (Fuse, 10), (Tablet, 10));
            // The tools each repairable brings with it, laid on the room's item anchors.
            Tools(HolePrefab, Patch);
            Tools(VentilationPrefab, Screwdriver);
            BuildEnemyPrefabs();

            // The first room: the ship docks at its open -z side; the way on is the doorway ahead (+z).
            StartRoomPrefab = StationRoom("StartRoom", 10f, 10f, false, 0);
            // Side 2 keeps no anchor and loses its wall, leaving an opening with no door. The path
            // must match the "Side" + index and "Wall" names that StationRoom gives.
            StartRoomPrefab.transform.Find("Side2/Wall").gameObject.SetActive(false);
            EnemyAnchors(StartRoomPrefab, (SpawnLocationType.Floor, new Vector3(2f, 0.2f, 2f)), (SpawnLocationType.Ceiling, new Vector3(0f, RoomHeight - 0.2f, 0f)));

            // A 4 × 8 hallway with doorways ahead and behind (sides 0 and 2). The inner wall faces
            // are at x ±1.8 (half width 2 less the 0.2 m wall), which is where the hole spot sits.
            var hallway = StationRoom("Hallway", 4f, 8f, true, 0, 2);
            Repairs(hallway, RepairableItemType.Hole, new Vector3(1.8f, 1.5f, 2f));
            EnemyAnchors(hallway, (SpawnLocationType.Floor, new Vector3(0f, 0.2f, -2f)), (SpawnLocationType.Wall, new Vector3(1.8f, 2f, 0f)),
                (SpawnLocationType.Ceiling, new Vector3(0f, RoomHeight - 0.2f, 1f)));

            // Doorways on sides 0, 1 and 2, so the anchors are added as +z, +x, -z in that order.
            // The holes sit on the -x wall's inner face at 5 - 0.2 = 4.8.
            var storage = StationRoom("Storage", 10f, 10f, false, 0, 1, 2);
            Repairs(storage, RepairableItemType.Hole, new Vector3(-4.8f, 1.5f, 2f), new Vector3(-4.8f, 1.5f, -2f));
            // Both decorations go into _randomEnable; the crate junk group refers to the crates
            // object.
            var crates = Point(storage, "Crates", Vector3.zero).gameObject;
            var shelves = Point(storage, "Shelves", Vector3.zero).gameObject;
            crates.AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Crates");
            shelves.AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Shelves");
            Assets.Set(storage, "_randomEnable", new List<GameObject> { crates, shelves });
            // Crate loot at two spots tied to the crates, chance 1. Junk loot beside the door at x
            // 4, tied to Anchors[1], which is the +x side in the order above. Two untied junk
            // spots at chance 0.5.
            Assets.Set(storage, "_junkGroups", new List<JunkSpawnGroup>
            {
                Junk(CrateLoot, crates, null, 1f, Point(storage, "CrateSpot0", new Vector3(-3f, 0.5f, -3f)), Point(storage, "CrateSpot1", new Vector3(-3f, 0.5f, 3f))),
                Junk(JunkLoot, null, storage.Anchors[1], 1f, Point(storage, "ByDoorSpot", new Vector3(4f, 0.5f, 0f))),
                Junk(JunkLoot, null, null, 0.5f, Point(storage, "JunkSpot0", new Vector3(3f, 0.5f, 3f)), Point(storage, "JunkSpot1", new Vector3(0f, 0.5f, -3f))),
            });
            EnemyAnchors(storage, (SpawnLocationType.Floor, new Vector3(-2f, 0.2f, 0f)), (SpawnLocationType.Floor, new Vector3(2f, 0.2f, 2f)),
                (SpawnLocationType.Wall, new Vector3(-4.8f, 2f, 0f)), (SpawnLocationType.Ceiling, new Vector3(1f, RoomHeight - 0.2f, -1f)));

            // An 8 × 8 room with doorways on sides 0 and 2. The vent spot is on the +x wall's
            // inner face (4 - 0.2 = 3.8), and one guaranteed hole goes on one of two spots on the
            // -x wall at -3.8.
            var vents = StationRoom("VentRoom", 8f, 8f, false, 0, 2);
            Repairs(vents, RepairableItemType.Ventilation, new Vector3(3.8f, 2f, 0f));
            Assets.Set(vents, "_guaranteedGroups", new List<GuaranteedSpawnGroup>
            {
                new GuaranteedSpawnGroup
                {
                    Prefab = HolePrefab.GetComponent<BaseRepairableItem>(), SpawnCount = 1,
                    Anchors = new List<Transform> { WallPoint(vents, "HoleSpot0", new Vector3(-3.8f, 1.5f, 2f)), WallPoint(vents, "HoleSpot1", new Vector3(-3.8f, 1.5f, -2f)) },
                },
            });
            EnemyAnchors(vents, (SpawnLocationType.Floor, new Vector3(0f, 0.2f, -2f)), (SpawnLocationType.Ceiling, new Vector3(0f, RoomHeight - 0.2f, 2f)));

            RoomPrefabs.AddRange(new[] { hallway, storage, vents });
        }

        /// <summary>
        /// Because the generator sits at StationOrigin, the start room's -z side (local z -5) lands
        /// at world z 9. The mask 1 &lt;&lt; 8 = 256 selects DungeonLayer, which the ship's root is
        /// also on.
        /// </summary>
        static partial void BuildGenerationTest()
        {
            var generator = Obj("SpaceStationGenerator").AddComponent<SpaceStationGenerator>();
            generator.transform.position = StationOrigin;
            Assets.Set(generator, "_startRoom", StartRoomPrefab);
            // A copy of the list, so later changes to RoomPrefabs do not reach the generator.
            Assets.Set(generator, "_roomPrefabs", RoomPrefabs.ToList());
            Assets.Set(generator, "_repairables", new List<BaseRepairableItem>
                { HolePrefab.GetComponent<BaseRepairableItem>(), VentilationPrefab.GetComponent<BaseRepairableItem>() });
            Assets.Set(generator, "_dungeonLayer", (LayerMask)(1 << DungeonLayer));

            var installer = Obj("SceneContext").AddComponent<GenerationInstaller>();
            Installers(installer);
            Assets.Set(installer, "_generator", generator);

            // The enemy spawner and the navmesh surface sit on the bootstrapper's own object.
            var bootstrapper = Obj("SpaceStationBootstrapper").AddComponent<SpaceStationBootstrapper>();
            var spawner = bootstrapper.gameObject.AddComponent<EnemiesSpawner>();
            // Two crawlers on any spot type; one jelly on floor spots only.
            Assets.Set(spawner, "_enemiesToSpawn", new List<EnemySpawnConfig>
            {
                new EnemySpawnConfig { Prefab = CrawlerPrefab, Count = 2,
                    AllowedLocations = { SpawnLocationType.Floor, SpawnLocationType.Wall, SpawnLocationType.Ceiling } },
                new EnemySpawnConfig { Prefab = JellyPrefab, Count = 1, AllowedLocations = { SpawnLocationType.Floor } },
            });
            var surface = bootstrapper.gameObject.AddComponent<NavMeshSurface>();
            surface.layerMask = 1 << SurfaceLayer; // the navmesh on the rooms' floors, walls and ceilings
            Assets.Set(bootstrapper, "_navMeshSurface", surface);
            Assets.Set(bootstrapper, "_enemySpawner", spawner);
        }

        /// <summary>
        /// Builds the crawler, the crawler attached to a victim, then the jelly. The two crawler
        /// prefabs refer to each other, so the crawler's link to the attached prefab is set only
        /// after both exist.
        /// </summary>
        static void BuildEnemyPrefabs()
        {
            // Masks built from the layer constants: surfaces 1 << 9 = 512, players 1 << 3 = 8.
            LayerMask surfaces = 1 << SurfaceLayer, players = 1 << PlayerLayer;

            // Crawler: a trigger sphere that notices players, on Ignore Raycast so it blocks no aim.
            CrawlerPrefab = NetworkPrefab("Crawler");
            CrawlerPrefab.layer = 2;
            PrefabChild("Model", CrawlerPrefab).AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Crawler");
            var sense = CrawlerPrefab.AddComponent<SphereCollider>();
            sense.isTrigger = true;
            // Senses within 6 m of the crawler's centre.
            sense.radius = 6f;
            var crawler = EnemyBase<CrawlerEnemy>(CrawlerPrefab, "Crawler");
            Assets.Set(crawler, "_crawlSpeed", 1.5f);
            Assets.Set(crawler, "_surfaceLayer", surfaces);
            Assets.Set(crawler, "_playerLayer", players);

            // The crawler on a victim: its model and a collider a teammate aims at, the victim's own jumpscare.
            AttachedCrawlerPrefab = NetworkPrefab("AttachedCrawler");
            var model = PrefabChild("Model", AttachedCrawlerPrefab);
            // A 1.2 m trigger cube on the model child, handed to the attached crawler as its
            // third-person collider.
            var grip = model.AddComponent<BoxCollider>();
            grip.isTrigger = true;
            grip.size = new Vector3(1.2f, 1.2f, 1.2f);
            model.AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Crawler");
            // The eating sound loops its 2 s clip, on the attached crawler's root.
            var eating = AttachedCrawlerPrefab.AddComponent<AudioSource>();
            eating.clip = Media.Clip("CrawlerEating", 2f);
            eating.loop = true;
            // The first-person jumpscare is a separate prefab with its own material and animator
            // controller.
            var jumpscare = Assets.Prefab("CrawlerJumpscare");
            jumpscare.AddComponent<MeshRenderer>().sharedMaterial = Media.Material("CrawlerJumpscare");
            jumpscare.AddComponent<Animator>().runtimeAnimatorController = Media.Controller("CrawlerJumpscare");
            var attached = AttachedCrawlerPrefab.AddComponent<AttachedCrawlerEnemy>();
            Assets.Set(attached, "_firstPersonAttackPrefab", jumpscare);
            Assets.Set(attached, "_thirdPrefab", model);
            Assets.Set(attached, "_thirdCollider", grip);
            Assets.Set(attached, "_crawlerEnemyPrefab", CrawlerPrefab);
            Assets.Set(attached, "_surfaceLayer", surfaces);
            Assets.Set(attached, "_eatingAudioSource", eating);
            Assets.Set(attached, "_damage", 5f);
            Assets.Set(crawler, "_thirdPersonAttachedPrefab", AttachedCrawlerPrefab);

            // Jelly: walks the navmesh.
            JellyPrefab = NetworkPrefab("Jelly");
            PrefabChild("Model", JellyPrefab).AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Jelly");
            // The agent moves at 2 m/s and stops 0.2 m short of its destination.
            var agent = JellyPrefab.AddComponent<NavMeshAgent>();
            agent.speed = 2f;
            agent.stoppingDistance = 0.2f;
            var jelly = EnemyBase<JellyEnemy>(JellyPrefab, "Jelly");
            Assets.Set(jelly, "_agent", agent);
            Assets.Set(jelly, "_playerLayer", players);
            Assets.Set(jelly, "_obstacleLayer", surfaces);
        }

        /// <summary>
        /// Adds an Animator using the controller named name, a Mirror NetworkAnimator bound to it,
        /// then the enemy T, which receives both.
        /// </summary>
        static T EnemyBase<T>(GameObject go, string name) where T : BaseNetworkEnemy
        {
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = Media.Controller(name);
            var networkAnimator = go.AddComponent<NetworkAnimator>();
            networkAnimator.animator = animator;
            var enemy = go.AddComponent<T>();
            Assets.Set(enemy, "_animator", animator);
            Assets.Set(enemy, "_networkAnimator", networkAnimator);
            return enemy;
        }

        /// <summary>
        /// One entry per (item, weight) pair, in the order given.
        /// </summary>
        static RoomLootTable Loot(string name, params (ItemData item, int weight)[] entries)
        {
            var table = Assets.Create<RoomLootTable>(name);
            Assets.Set(table, "LootEntries", entries.Select(e => new LootEntry { Item = e.item, Weight = e.weight }).ToList());
            return table;
        }

        /// <summary>
        /// Replaces the repairable's generation items with each tool's world prefab
        /// NetworkIdentity; a null tool or prefab throws.
        /// </summary>
        static void Tools(GameObject repairable, params ItemData[] tools) =>
            Assets.Set(repairable.GetComponent<BaseRepairableItem>(), "_generationItems",
                tools.Select(t => t.WorldItemPrefab.GetComponent<NetworkIdentity>()).ToList());

        // A room w wide (x) and d deep (z), floor at y 0: its bounds box on the dungeon layer, floor, ceiling, a
        // gravity zone, and on each side (0 +z, 1 +x, 2 -z, 3 -x) a doorway anchor (wall or door) or a solid wall.
        static SpaceStationRoom StationRoom(string name, float w, float d, bool hallway, params int[] doorSides)
        {
            // Each room is a prefab, and it is added to NetworkPrefabs at the end.
            var go = Assets.Prefab(name);
            float h = RoomHeight;
            // The bounds trigger fills the whole room, centred at half height, so it spans y 0 to
            // 5.
            var bounds = Solid(go, "Bounds", new Vector3(0f, h / 2f, 0f), new Vector3(w, h, d), DungeonLayer, true);
            // Floor and ceiling slabs are 0.2 m thick: the floor spans y 0 to 0.2 and the ceiling
            // 4.8 to 5.
            Solid(go, "Floor", new Vector3(0f, 0.1f, 0f), new Vector3(w, 0.2f, d), SurfaceLayer);
            Solid(go, "Ceiling", new Vector3(0f, h - 0.1f, 0f), new Vector3(w, 0.2f, d), SurfaceLayer);
            // Gravity zone inset 0.2 m on every face, on layer 0 rather than a room layer.
            Solid(go, "GravityZone", new Vector3(0f, h / 2f, 0f), new Vector3(w - 0.4f, h - 0.4f, d - 0.4f), 0, true)
                .gameObject.AddComponent<GravityZone>();
            var anchors = new List<SpaceStationRoomAnchor>();
            for (int side = 0; side < 4; side++)
            {
                // Turns (0, 0, half depth) by side × 90° about y. Side 1 gives (w/2, 0, 0), side 2
                // (0, 0, -d/2) and side 3 (-w/2, 0, 0). Even sides span the width w; odd sides
                // span the depth d.
                var turn = Quaternion.Euler(0f, side * 90f, 0f);
                float width = side % 2 == 0 ? w : d;
                var point = Point(go, "Side" + side, turn * new Vector3(0f, 0f, (side % 2 == 0 ? d : w) / 2f));
                point.localRotation = turn;
                // The wall is centred 0.1 m behind its point along the point's local z, so it
                // fills the 0.2 m just inside the room's edge. Every side gets a wall, whether or
                // not it has a doorway.
                var wall = Solid(point.gameObject, "Wall", new Vector3(0f, h / 2f, -0.1f), new Vector3(width, h, 0.2f), SurfaceLayer).gameObject;
                // Sides not listed keep only their wall. Listed sides also get a hidden door and
                // an anchor holding both, added in side order.
                if (!doorSides.Contains(side)) continue;
                var door = Point(point.gameObject, "Door", Vector3.zero).gameObject;
                door.AddComponent<MeshRenderer>().sharedMaterial = Media.Material("Door");
                door.SetActive(false);
                var anchor = point.gameObject.AddComponent<SpaceStationRoomAnchor>();
                Assets.Set(anchor, "_wall", wall);
                Assets.Set(anchor, "_door", door);
                anchors.Add(anchor);
            }
            var room = go.AddComponent<SpaceStationRoom>();
            Assets.Set(room, "_anchors", anchors);
            // The bounds box is the room's only overlap collider.
            Assets.Set(room, "_overlapColliders", new List<BoxCollider> { bounds });
            Assets.Set(room, "_randomEnable", new List<GameObject>());
            // Starts with no enemy spots; EnemyAnchors, which every room built here calls,
            // replaces this.
            Assets.Set(room, "_spawnAnchors", new EnemySpawnAnchor[0]);
            Assets.Set(room, "IsHallway", hallway);
            NetworkPrefabs.Add(go);
            return room;
        }

        /// <summary>
        /// Creates a child with a box collider on the given layer; unless trigger is passed, the
        /// box is solid.
        /// </summary>
        static BoxCollider Solid(GameObject parent, string name, Vector3 center, Vector3 size, int layer, bool trigger = false)
        {
            var go = PrefabChild(name, parent);
            go.layer = layer;
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static Transform Point(Component room, string name, Vector3 localPosition) => Point(room.gameObject, name, localPosition);

        static Transform Point(GameObject parent, string name, Vector3 localPosition) => Child(parent, name, localPosition).transform;

        // Repairables of this type may go here, on the given wall points, with two spots for their tools.
        static void Repairs(SpaceStationRoom room, RepairableItemType type, params Vector3[] spots)
        {
            // Each room gets one repairable type. Each spot becomes a wall point named RepairSpot
            // plus its index. Every such room gets the same two tool spots at (1, 0.5, 1) and (-1,
            // 0.5, -1).
            Assets.Set(room, "_repairableItemTypes", new List<RepairableItemType> { type });
            Assets.Set(room, "_repairableAnchors", spots.Select((p, i) => WallPoint(room, "RepairSpot" + i, p)).ToList());
            Assets.Set(room, "_itemsAnchors", new List<Transform> { Point(room, "ToolSpot0", new Vector3(1f, 0.5f, 1f)), Point(room, "ToolSpot1", new Vector3(-1f, 0.5f, -1f)) });
        }

        // A point on a side (x) wall, facing into the room.
        static Transform WallPoint(SpaceStationRoom room, string name, Vector3 localPosition)
        {
            var point = Point(room, name, localPosition);
            // Looks toward -x: a spot at x 1.8 faces -x and one at -4.8 faces +x. x must be
            // nonzero, and every call here passes a nonzero x.
            point.localRotation = Quaternion.LookRotation(new Vector3(-localPosition.x, 0f, 0f));
            return point;
        }

        /// <summary>
        /// Every spot in a group shares the group's table, its ties and the one spawn chance.
        /// </summary>
        static JunkSpawnGroup Junk(RoomLootTable loot, GameObject decoration, SpaceStationRoomAnchor closedDoor, float chance, params Transform[] spots) =>
            new JunkSpawnGroup
            {
                LootTable = loot, TiedToDecoration = decoration, TiedToClosedDoor = closedDoor,
                Anchors = spots.Select(s => new JunkSpawnAnchor { Anchor = s, SpawnChance = chance }).ToList(),
            };

        // Enemy spawn points; a wall or ceiling point turns its up away from the surface.
        static void EnemyAnchors(SpaceStationRoom room, params (SpawnLocationType type, Vector3 position)[] spots)
        {
            // Spots are named EnemySpot0, EnemySpot1 and so on, in the order given; floor spots
            // keep the room's rotation.
            Assets.Set(room, "_spawnAnchors", spots.Select((s, i) =>
            {
                var point = Point(room, "EnemySpot" + i, s.position);
                // Half a turn about x flips up to point down, toward the floor.
                if (s.type == SpawnLocationType.Ceiling) point.localRotation = Quaternion.Euler(180f, 0f, 0f);
                // Turns up to point away from the wall: the hallway's spot at (1.8, 2, 0) gets up
                // = -x, into the room. Dropping y keeps the spot's height from tilting it.
                if (s.type == SpawnLocationType.Wall) point.localRotation = Quaternion.FromToRotation(Vector3.up, -new Vector3(s.position.x, 0f, s.position.z).normalized);
                var anchor = point.gameObject.AddComponent<EnemySpawnAnchor>();
                anchor.LocationType = s.type;
                return anchor;
            }).ToArray());
        }
    }
}
