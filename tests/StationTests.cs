/*
 * Tests the space station a trip generates and what happens inside it: room layout, doors and
 * walls, loot, repairables, power and gravity, the navmesh, and how the crawler and jelly enemies
 * behave. Most tests begin with Trip, which hosts, starts the game and steps frames until "Level
 * ready" is logged. The helpers find rooms by searching the scene and decide which room holds a
 * point from each room's dungeon-layer box collider. All timing comes from stepping the engine
 * with Run or Engine.Step, so every enemy assertion depends on how many seconds have been
 * simulated. Only removes all but one enemy so that a test watches a single behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Enemy;
using Game.Infrastructure.Core.Enemy.CrawlerEnemy;
using Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Movement.States;
using Game.Infrastructure.Core.Space;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;
using World = Example.World;
using HoleItem = Game.Infrastructure.Core.Items.RepairableItems.Hole.Hole;
using VentItem = Game.Infrastructure.Core.Items.RepairableItems.Ventilation.Ventilation;

namespace Game.Tests
{
    public class StationTests : EngineTest
    {
        // From the start into the Game scene, then the trip as the ship's lever starts it, up to the level being ready.
        private NetworkConnectionToClient Trip(bool teammate = false)
        {
            HostGame();
            // The teammate connects before the game starts, so it is in the station with the host.
            // Without a teammate this returns null.
            var conn = teammate ? Network.AddRemotePlayer() : null;
            ((GameNetworkManager)NetworkManager.singleton).StartGame().Forget();
            // Steps at most 300 frames and stops as soon as the log line appears. The assertion
            // after the loop fails the test if it never does.
            for (int i = 0; i < 300 && !Log.Any(l => l.Contains("Level ready")); i++) Engine.Step(Frame);
            Assert.Contains(Log, l => l.Contains("Level ready"));
            return conn;
        }

        /// <summary>
        /// Only active rooms are returned, which matters after Generate deactivates the old ones.
        /// </summary>
        private static SpaceStationRoom[] Rooms() => Object.FindObjectsOfType<SpaceStationRoom>();

        /// <summary>
        /// The first room is the one within a centimetre of World.StationOrigin. Single fails if
        /// there is none or more than one.
        /// </summary>
        private static SpaceStationRoom FirstRoom() => Rooms().Single(r => (r.transform.position - World.StationOrigin).magnitude < 0.01f);

        /// <summary>
        /// Each room has exactly one box collider on the dungeon layer, and its bounds stand for
        /// the room's volume.
        /// </summary>
        private static BoxCollider BoundsOf(SpaceStationRoom room) =>
            room.GetComponentsInChildren<BoxCollider>().Single(b => b.gameObject.layer == World.DungeonLayer);

        /// <summary>
        /// First throws when no room contains the point. Where touching bounds share a face, the
        /// first room listed wins.
        /// </summary>
        private static SpaceStationRoom RoomAt(Vector3 p) => Rooms().First(r => BoundsOf(r).bounds.Contains(p));

        /// <summary>
        /// The centre point is 1.5 m above the room's origin, in the room's own space, so the
        /// room's rotation is taken into account.
        /// </summary>
        private static Vector3 Center(SpaceStationRoom room) => room.transform.TransformPoint(new Vector3(0f, 1.5f, 0f));

        private static SteamPlayer Host() => NetworkClient.localPlayer.GetComponent<SteamPlayer>();

        private static void Teleport(Component player, Vector3 p) => player.GetComponent<PlayerMovement>().TargetTeleport(p);

        /// <summary>
        /// The default tolerance is 5 cm.
        /// </summary>
        private static bool Near(Vector3 a, Vector3 b, float d = 0.05f) => (a - b).magnitude < d;

        private static List<SpaceStationRoom> Generate(int seed, CancellationToken token = default)
        {
            // Deactivation takes effect at once while Destroy waits for the end of the frame.
            // Deactivating first keeps the old rooms out of FindObjectsOfType and out of the way
            // of the new layout.
            foreach (var room in Rooms()) { room.gameObject.SetActive(false); Object.Destroy(room.gameObject); }
            // The asynchronous generation is blocked on synchronously, so the rooms exist as soon
            // as this returns.
            return G.Get<ISpaceStationGenerator>().GenerateAsync(6, seed, token).GetAwaiter().GetResult();
        }

        [Fact]
        public void TripGeneratesJoinedStationWithLootRepairablesAndEnemies()
        {
            Trip();
            var rooms = Rooms();
            // Six rooms in total, with the start room placed at the station origin.
            Assert.Equal(6, rooms.Length);
            Assert.Equal("StartRoom", FirstRoom().name.Replace("(Clone)", ""));
            Assert.All(rooms, r => Assert.Equal("GenerationTest", r.gameObject.scene.name));
            // No two rooms share space.
            foreach (var a in rooms)
                foreach (var b in rooms.Where(b => b != a))
                {
                    // Expand(-0.05f) shrinks the size by 5 cm, 2.5 cm per side. Rooms that only
                    // touch along a shared wall pass, and only real overlap fails.
                    var x = BoundsOf(a).bounds; x.Expand(-0.05f);
                    Assert.False(x.Intersects(BoundsOf(b).bounds), $"{a.name} overlaps {b.name}");
                }
            // A door where two anchors meet, a wall elsewhere.
            var anchors = rooms.SelectMany(r => r.Anchors).ToList();
            // Six rooms joined without loops need five links, each using two anchors, so 2 × 5 =
            // 10 anchors are connected.
            Assert.Equal(2 * (rooms.Length - 1), anchors.Count(a => a.IsConnected));
            foreach (var anchor in anchors)
            {
                Assert.Equal(anchor.IsConnected, anchor.transform.Find("Door").gameObject.activeSelf);
                Assert.Equal(!anchor.IsConnected, anchor.transform.Find("Wall").gameObject.activeSelf);
                // Each connected anchor has exactly one connected partner within 5 cm; a free
                // anchor has none.
                Assert.Equal(anchor.IsConnected ? 1 : 0, anchors.Count(o => o != anchor && o.IsConnected && Near(o.transform.position, anchor.transform.position)));
            }
            // Junk from the loot tables; the crate spots only with the crates decoration.
            var items = Object.FindObjectsOfType<WorldItem>().Where(i => i.gameObject.scene.name == "GenerationTest").ToList();
            var loot = new[] { World.Battery, World.Snack, World.Fuse, World.Tablet, World.Patch, World.Screwdriver };
            Assert.All(items, i => Assert.Contains(i.ItemData, loot));
            foreach (var storage in rooms.Where(r => r.name.StartsWith("Storage")))
            {
                bool crates = storage.transform.Find("Crates").gameObject.activeSelf;
                // With the crates decoration active, exactly two items sit higher than 0.4 m above
                // the room, on the two crate spots. Without it there are none.
                Assert.Equal(crates ? 2 : 0, items.Count(i => i.transform.position.y > storage.transform.position.y + 0.4f && new[] { "CrateSpot0", "CrateSpot1" }
                    .Any(s => Near(i.transform.position, storage.transform.Find(s).position))));
                // An item lies by the door spot exactly when anchor 1 of the storage room is
                // unconnected.
                Assert.Equal(!storage.Anchors[1].IsConnected, items.Any(i => Near(i.transform.position, storage.transform.Find("ByDoorSpot").position)));
            }
            // Each repairable in a room that takes its type, its tool beside it.
            var repairables = Object.FindObjectsOfType<BaseRepairableItem>().Where(r => (r is HoleItem || r is VentItem) && r.gameObject.scene.name == "GenerationTest").ToList();
            Assert.NotEmpty(repairables);
            foreach (var repairable in repairables)
            {
                var room = RoomAt(repairable.transform.position);
                Assert.True(room.RepairableAttached);
                var tool = repairable is HoleItem ? World.Patch : World.Screwdriver;
                // A hole in a VentRoom is the one repairable exempt from needing its tool in the
                // same room.
                bool guaranteed = room.name.StartsWith("VentRoom") && repairable is HoleItem;
                Assert.True(guaranteed || items.Any(i => i.ItemData == tool && RoomAt(i.transform.position) == room), $"{repairable.name} without its tool");
            }
            // The navmesh is built; enemies stand on free anchors they allow, none in the first room.
            Assert.Contains(Log, l => l.Contains("Navmesh build complete"));
            // Some navmesh lies within 1 m of the station origin.
            Assert.True(NavMesh.SamplePosition(World.StationOrigin, out _, 1f, NavMesh.AllAreas));
            var enemies = Object.FindObjectsOfType<BaseNetworkEnemy>();
            // Three enemies, each on a spawn anchor found within 5 cm and marked occupied.
            Assert.Equal(3, enemies.Length);
            foreach (var enemy in enemies)
            {
                var anchor = rooms.SelectMany(r => r.SpawnAnchors).Single(a => Near(a.transform.position, enemy.transform.position));
                Assert.True(anchor.IsOccupied);
                Assert.NotEqual(FirstRoom(), anchor.GetComponentInParent<SpaceStationRoom>());
                // Only crawlers may use anchors that are not on the floor.
                Assert.True(enemy is CrawlerEnemy || anchor.LocationType == SpawnLocationType.Floor);
            }
        }

        [Fact]
        public void UnpoweredRoomFloatsPlayersAndItemsUntilItsRepairableIsRepaired()
        {
            Trip();
            // Only holes in the station scene are taken, not any in the ship.
            var repairable = Object.FindObjectsOfType<HoleItem>().First(r => r.gameObject.scene.name == "GenerationTest");
            var room = RoomAt(repairable.transform.position);
            var zone = room.GetComponentInChildren<GravityZone>();
            var player = Host();
            // The hole's tool and any junk, spawned half a metre up.
            var items = Object.FindObjectsOfType<WorldItem>().Where(i => BoundsOf(room).bounds.Contains(i.transform.position)).ToList();
            Assert.NotEmpty(items);
            Teleport(player, Center(room));
            Run(0.5f);
            // A disabled zone means the room has no power: the player drifts in ZeroGravityState
            // and the items float above 0.45 m.
            Assert.False(zone.Enabled);
            Assert.IsType<ZeroGravityState>(player.GetComponent<PlayerMovement>().Context.CurrentState);
            Assert.All(items, i => Assert.True(i.transform.position.y > room.transform.position.y + 0.45f, "floats"));

            // Repairing the hole powers the room, turns the zone back on, and lets the player and
            // items drop below 0.3 m and 0.4 m.
            repairable.Repair();
            Run(1f);
            Assert.True(room.IsPowered.CurrentValue);
            Assert.True(zone.Enabled);
            Assert.IsNotType<ZeroGravityState>(player.GetComponent<PlayerMovement>().Context.CurrentState);
            Assert.True(player.transform.position.y < room.transform.position.y + 0.3f, "the player falls to the floor");
            Assert.All(items, i => Assert.True(i.transform.position.y < room.transform.position.y + 0.4f, "falls"));
        }

        /// <summary>
        /// First throws if the station holds no crawler.
        /// </summary>
        private static CrawlerEnemy SomeCrawler() => Object.FindObjectsOfType<CrawlerEnemy>().First();

        // Leaves one enemy in the station, so no other one joins in.
        private static T Only<T>(T keep) where T : BaseNetworkEnemy
        {
            // NetworkServer.Destroy removes the enemies on every client. Returning keep lets
            // callers chain the call.
            foreach (var enemy in Object.FindObjectsOfType<BaseNetworkEnemy>().Where(e => e != keep)) NetworkServer.Destroy(enemy.gameObject);
            return keep;
        }

        [Fact]
        public void CrawlerLeapsAtPlayerDrainsChargeThenJumpsOffWithCooldown()
        {
            Trip();
            var crawler = Only(SomeCrawler());
            var player = Host();
            var charge = player.GetComponent<PlayerCharge>();
            var voice = player.GetComponentsInChildren<AudioSource>().Single(s => s.gameObject.name == "Voice");
            // The voice volume is stored so both the muffling and its later restoration can be
            // checked.
            float volume = voice.volume;
            Teleport(player, Center(RoomAt(crawler.transform.position)));
            Run(1f);
            var attached = Object.FindObjectOfType<AttachedCrawlerEnemy>();
            Assert.NotNull(attached);
            // Unity's equality treats a destroyed object as null: the free crawler was replaced by
            // an AttachedCrawlerEnemy under the player.
            Assert.True(crawler == null);
            Assert.Equal(player.netIdentity, attached.Victim);
            Assert.True(attached.transform.IsChildOf(player.transform));
            // The jumpscare shows under the main camera only when the host is the victim, as the
            // teammate test confirms.
            Assert.NotNull(Camera.main.transform.Find("CrawlerJumpscare(Clone)"));
            Assert.True(voice.volume < volume, "voice muffled");
            float before = charge.Charge;
            Run(1f);
            Assert.True(charge.Charge < before);

            // By this time, five seconds after the leap, the crawler has let go: the jumpscare is
            // gone, the voice is restored, and a crawler on cooldown is within 12 m.
            Run(4f);
            Assert.True(attached == null);
            Assert.Null(Camera.main.transform.Find("CrawlerJumpscare(Clone)"));
            Assert.Equal(volume, voice.volume, 3);
            var jumped = Object.FindObjectsOfType<CrawlerEnemy>().Single(c => c.IsOnCooldown);
            Assert.True((jumped.transform.position - player.transform.position).magnitude < 12f);
            float drained = charge.Charge;
            Run(1f);
            // Once the crawler has let go, the charge no longer drains.
            Assert.Equal(drained, charge.Charge);
            // A ray from half a metre above, along the crawler's down direction, must hit the
            // surface layer within 1 m. The crawler's up must lie within 1° of the hit normal.
            Assert.True(Physics.Raycast(jumped.transform.position + jumped.transform.up * 0.5f, -jumped.transform.up, out var hit, 1f, 1 << World.SurfaceLayer), "landed on a surface");
            Assert.True(Vector3.Angle(jumped.transform.up, hit.normal) < 1f, "stands upright on it");
        }

        [Fact]
        public void CrawlerLeapingAtATeammateWhoLeavesGoesBackToIdle()
        {
            var victim = Trip(teammate: true);
            var crawler = Only(SomeCrawler());
            var start = crawler.transform.position;
            Teleport(victim.identity, Center(RoomAt(start)));
            // Steps up to 120 frames until the crawler leaves its spot, meaning the leap has
            // begun.
            for (int i = 0; i < 120 && crawler.transform.position == start; i++) Engine.Step(Frame);
            // The victim leaves while the crawler is mid-leap.
            Network.RemoveRemotePlayer(victim);
            Run(3.5f);
            // The last two triggers show the crawler went back to idle and then resumed moving.
            Assert.Equal(new[] { "ToIdle", "ToMove" }, Media.FiredTriggers(crawler.Animator).TakeLast(2));
        }

        [Fact]
        public void TeammateHoldingInteractRemovesAttachedCrawler()
        {
            var victim = Trip(teammate: true).identity.GetComponent<SteamPlayer>();
            var host = Host();
            var room = RoomAt(Only(SomeCrawler()).transform.position);
            Teleport(victim, Center(room));
            AttachedCrawlerEnemy attached = null;
            // Steps up to 120 frames until the attached crawler appears.
            for (int i = 0; i < 120 && attached == null; i++) { Engine.Step(Frame); attached = Object.FindObjectOfType<AttachedCrawlerEnemy>(); }
            Assert.NotNull(attached);
            Assert.Equal(victim.netIdentity, attached.Victim);
            // The victim is remote, so the host's camera gets no jumpscare.
            Assert.Null(Camera.main.transform.Find("CrawlerJumpscare(Clone)"));

            // In the first room (no enemies there) the host faces the victim from two metres and holds E for the hold time.
            var floor = FirstRoom().transform.TransformPoint(new Vector3(0f, 0.2f, 0f));
            Teleport(victim, floor);
            var facing = host.transform.forward;
            // The host stands 2 m back along its own flat forward, so it faces the victim.
            Teleport(host, floor - new Vector3(facing.x, 0f, facing.z).normalized * 2f);
            Run(0.1f);
            Input.Press("<Keyboard>/e");
            Run(2.5f);
            // Still attached after 2.5 s but gone after 3.1 s, so the hold time lies between the
            // two.
            Assert.True(attached != null);
            Run(0.6f);
            Input.Release("<Keyboard>/e");
            Assert.True(attached == null);
            // Removed, not detached: no crawler jumped off the victim.
            Assert.DoesNotContain(Object.FindObjectsOfType<CrawlerEnemy>(), c => c.IsOnCooldown);
        }

        [Fact]
        public void CrawlerIdlesThenCrawlsAlongSurfacesThenIdlesAgain()
        {
            Trip();
            var crawler = SomeCrawler();
            var start = crawler.transform.position;
            Run(2.5f);
            // The crawler does not move during the first 2.5 s, and has moved over half a metre by
            // 4 s.
            Assert.Equal(start, crawler.transform.position);
            Run(1.5f);
            Assert.Equal("ToMove", Media.FiredTriggers(crawler.Animator).Last());
            Assert.True((crawler.transform.position - start).magnitude > 0.5f);
            for (int i = 0; i < 7; i++)
            {
                Run(1f);
                // For seven seconds it stays within 0.3 m of the surface layer, so it never leaves
                // the walls, floor or ceiling.
                Assert.NotEmpty(Physics.OverlapSphere(crawler.transform.position, 0.3f, 1 << World.SurfaceLayer));
            }
            Assert.Equal("ToIdle", Media.FiredTriggers(crawler.Animator).Last());
        }

        [Fact]
        public void JellyFleesChasesWhenCorneredLosesInterestThenWanders()
        {
            Trip();
            var jelly = Only(Object.FindObjectOfType<JellyEnemy>());
            var player = Host();
            Assert.Equal("ToIdle", Media.FiredTriggers(jelly.Animator).Last());
            // At the start the jelly is idle and its agent is stopped.
            Assert.True(jelly.Agent.isStopped);

            // A player five metres off, in sight: the jelly backs away.
            var room = RoomAt(jelly.transform.position);
            var toCenter = room.transform.position - jelly.transform.position;
            var away = new Vector3(toCenter.x, 0f, toCenter.z).normalized;
            var eye = jelly.transform.position + Vector3.up * 1.3f;
            // The eye point is 1.3 m above the jelly, and the player is 5 m from it, horizontally
            // toward the room's centre.
            Teleport(player, eye + away * 5f);
            // One frame applies the teleport before the starting distance is measured.
            Engine.Step(Frame);
            float distance = (jelly.transform.position - player.transform.position).magnitude;
            Run(0.5f);
            Assert.Equal("ToMove", Media.FiredTriggers(jelly.Animator).Last());
            // The jelly backs off by more than half a metre and takes no target.
            Assert.True((jelly.transform.position - player.transform.position).magnitude > distance + 0.5f);
            Assert.Null(jelly.CurrentTarget);

            // Cornered inside the panic radius: it chases.
            Teleport(player, jelly.transform.position + Vector3.up * 1.3f + away * 3f);
            Engine.Step(Frame);
            distance = (jelly.transform.position - player.transform.position).magnitude;
            Run(0.5f);
            // At 3 m the jelly targets the player and closes by more than half a metre.
            Assert.Equal(player.transform, jelly.CurrentTarget);
            Assert.True((jelly.transform.position - player.transform.position).magnitude < distance - 0.5f);

            // Far beyond the lose-interest radius: back to idle, then after its idle time it wanders.
            Teleport(player, jelly.transform.position + Vector3.up * 40f);
            Run(0.2f);
            // 40 m up, the jelly drops the target within 0.2 s and stops.
            Assert.Null(jelly.CurrentTarget);
            Assert.Equal("ToIdle", Media.FiredTriggers(jelly.Animator).Last());
            Assert.True(jelly.Agent.isStopped);
            var idleAt = jelly.transform.position;
            int fired = Media.FiredTriggers(jelly.Animator).Count;
            Run(2.5f);
            // During its idle time the jelly stays exactly where it stopped.
            Assert.Equal(idleAt, jelly.transform.position);
            // A wander toward a point its floor can't reach ends at once; a later one moves it.
            for (int i = 0; i < 60 * 15 && jelly.transform.position == idleAt; i++) Engine.Step(Frame);
            Assert.Contains("ToMove", Media.FiredTriggers(jelly.Animator).Skip(fired));
            Assert.NotEqual(idleAt, jelly.transform.position);
        }

        [Fact]
        public void SameSeedGivesSameStationAndCancelledTokenStopsGeneration()
        {
            Trip();
            // Each room is written as name, position, rotation and one bit per anchor's
            // connection, so any difference in layout changes the string.
            string Layout(List<SpaceStationRoom> rooms) => string.Join(";", rooms.Select(r =>
                $"{r.name}@{r.transform.position}{r.transform.rotation.eulerAngles}:{string.Concat(r.Anchors.Select(a => a.IsConnected ? 1 : 0))}"));
            var first = Layout(Generate(1234));
            Assert.Equal(first, Layout(Generate(1234)));
            Assert.NotEqual(first, Layout(Generate(4321)));

            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            // A token cancelled in advance yields an empty list, and since Generate already
            // cleared the old rooms, none remain.
            Assert.Empty(Generate(1234, cancelled.Token));
            Assert.Empty(Rooms());
        }

        [Fact]
        public void NextTripBuildsAFreshStation()
        {
            Trip();
            var first = Rooms();
            var manager = (GameNetworkManager)NetworkManager.singleton;
            manager.StopGame().Forget();
            Run(0.5f);
            // Every room from the first trip is destroyed, and so is every enemy.
            Assert.All(first, r => Assert.True(r == null));
            Assert.Empty(Object.FindObjectsOfType<BaseNetworkEnemy>());
            manager.StartGame().Forget();
            Run(0.5f);
            // The second start logs "Level ready" again and builds a full station: six rooms and
            // three enemies.
            Assert.Equal(2, Log.Count(l => l.Contains("Level ready")));
            Assert.Equal(6, Rooms().Length);
            Assert.Equal(3, Object.FindObjectsOfType<BaseNetworkEnemy>().Length);
        }

        [Fact]
        public void RoomSharingAWallDoesNotOverlapButOneReachingInDoes()
        {
            Trip();
            // A copy of the start room placed one room height below the first room shares only a
            // boundary plane with it, which does not count as overlap.
            var below = Object.Instantiate(World.StartRoomPrefab, FirstRoom().transform.position + Vector3.down * World.RoomHeight, Quaternion.identity);
            Assert.False(below.Overlaps(1 << World.DungeonLayer));
            below.transform.position += Vector3.up * 0.5f;
            // Raising the copy by half a metre pushes it into the first room, which does count.
            Assert.True(below.Overlaps(1 << World.DungeonLayer));
        }

        [Fact]
        public void JellyWandersOnlyToPointsOnTheStationsFloorsAndArrivesEachTime()
        {
            Trip();
            var jelly = Only(Object.FindObjectOfType<JellyEnemy>());
            var destinations = new List<Vector3>();
            for (int i = 0; i < 60 * 30; i++)
            {
                Engine.Step(Frame);
                // Each new destination is recorded once, while the agent has a path.
                if (jelly.Agent.hasPath && !destinations.Contains(jelly.Agent.destination)) destinations.Add(jelly.Agent.destination);
            }
            // Each wander ends, then after an idle time the next begins; every destination lies on a room's floor.
            Assert.True(destinations.Count >= 2, $"{destinations.Count} wanders");
            // Every destination is inside some room's bounds and at its floor height, 0.2 m above
            // the room origin, within 1 mm.
            Assert.All(destinations, d => Assert.Contains(Rooms(), r => BoundsOf(r).bounds.Contains(d) && Mathf.Abs(d.y - r.transform.position.y - 0.2f) < 1e-3f));
            // Far below the station is no navmesh; a room's roof is, but it joins no floor.
            Assert.False(NavMesh.SamplePosition(World.StationOrigin + Vector3.down * 50f, out _, 10f, NavMesh.AllAreas));
            var path = new NavMeshPath();
            jelly.Agent.CalculatePath(FirstRoom().transform.position + Vector3.up * World.RoomHeight, path);
            // A path to the roof above the first room cannot be completed, so the roof is not
            // joined to any floor.
            Assert.NotEqual(NavMeshPathStatus.PathComplete, path.status);
        }

        [Fact]
        public void StationRepairablesFaceIntoTheirRoomsAndTheVentilationsFourScrewsPowerItsRoom()
        {
            Trip();
            // All repairables are destroyed first so that only those from the new seed-1 station
            // are checked.
            foreach (var old in Object.FindObjectsOfType<BaseRepairableItem>()) NetworkServer.Destroy(old.gameObject);
            Generate(1);
            // One tenth of a second gives the new repairables time to spawn.
            Run(0.1f);
            foreach (var repairable in Object.FindObjectsOfType<BaseRepairableItem>().Where(r => r is HoleItem || r is VentItem))
                Assert.True(Vector3.Dot(repairable.transform.forward, Center(RoomAt(repairable.transform.position)) - repairable.transform.position) > 0f);
            var vent = Object.FindObjectOfType<VentItem>();
            var room = RoomAt(vent.transform.position);
            foreach (var screw in vent.SpawnedScrews)
            {
                // In sight from the middle of the room, not behind the wall.
                var eye = new Vector3(Center(room).x, screw.transform.position.y, Center(room).z);
                // The ray from a point level with the screw in the middle of the room must hit
                // that screw first.
                Assert.True(Physics.Raycast(eye, screw.transform.position - eye, out var hit) && hit.collider.gameObject == screw.gameObject);
                screw.Repair();
            }
            Run(0.1f);
            // Repairing every screw powers the ventilation's room.
            Assert.True(room.IsPowered.CurrentValue);
        }

        // Device lines, as the start reads them.
        private static void Device(string lines) { foreach (var line in lines.Split('\n')) Example.Device.Apply(line); }

        [Fact]
        public void PlayerWalksOutOfTheShipThroughTheFirstRoomIntoTheNextAndBackAboardBeforeTheReturn()
        {
            HostGame();
            // The mouse is turned by -4500, E is held for 0.6 s, then the script waits 8 s.
            Device("mouse -4500 0\nwait 0.2\ndown <Keyboard>/e\nwait 0.6\nup <Keyboard>/e\nwait 8");
            var player = Host();
            var doorway = FirstRoom().Anchors.Single(a => a.IsConnected).transform;
            // The next room is the one that holds a point a metre past the connected doorway and a
            // metre up.
            var next = RoomAt(doorway.position + doorway.forward + Vector3.up);
            // Turning back by 4500 and walking for four seconds must leave the player in that next
            // room, with "Player out the ship" logged.
            Device("mouse 4500 0\nwait 0.2\ndown <Keyboard>/w\nwait 4\nup <Keyboard>/w\nwait 4");
            Assert.Equal(next, RoomAt(player.transform.position + Vector3.up));
            Assert.Contains(Log, l => l.Contains("Player out the ship"));

            Device("mouse 9000 0\nwait 0.2\ndown <Keyboard>/w\nwait 5\nup <Keyboard>/w");
            // The last ship line must report the player back in the ship, ending with its SteamId.
            Assert.EndsWith("Player in the ship: " + player.SteamId, Log.Last(l => l.Contains("the ship:")));
            Object.FindObjectOfType<Game.Infrastructure.Core.Ship.ShipLever>().Interact(player);
            Run(9f);
            // After the lever and nine more seconds, the player aboard is not dead.
            Assert.False(player.GetComponent<PlayerCharge>().IsDead);
        }

        [Fact]
        public void CrawlerOnTheCeilingLeapsAtAPlayerStandingOnTheFloorBelow()
        {
            Trip();
            var crawler = Only(SomeCrawler());
            var ceiling = RoomAt(crawler.transform.position).SpawnAnchors.First(a => a.LocationType == SpawnLocationType.Ceiling).transform;
            crawler.transform.SetPositionAndRotation(ceiling.position, ceiling.rotation);
            var player = Host();
            // The player is placed RoomHeight − 0.4 m below the ceiling anchor.
            Teleport(player, ceiling.position + Vector3.down * (World.RoomHeight - 0.4f));
            Run(1f);
            // The drop is measured to the player's origin, so the controller's skin width is
            // subtracted.
            Assert.Equal(World.RoomHeight - 0.4f - player.GetComponent<CharacterController>().skinWidth, ceiling.position.y - player.transform.position.y, 3);
            Assert.Equal(player.netIdentity, Object.FindObjectOfType<AttachedCrawlerEnemy>().Victim);
        }

        [Fact]
        public void TurningBesideAWallThenWalkingOnNeverEntersIt()
        {
            Trip();
            var wall = FirstRoom().transform.Find("Side1/Wall").GetComponent<BoxCollider>().bounds;
            var player = Host();
            var body = player.GetComponent<CharacterController>();
            // 4.35 m along the first room's local x puts the player right beside the Side1 wall.
            Teleport(player, FirstRoom().transform.TransformPoint(new Vector3(4.35f, 0.2f, 0f)));
            Run(0.1f);
            Input.MoveMouse(new Vector2(2250f, 0f));  // about 45° toward the wall
            Input.Press("<Keyboard>/w");
            for (int i = 0; i < 60; i++)
            {
                Engine.Step(Frame);
                // The controller's bounds may never cross the wall's near face, allowing a 1 mm
                // tolerance, on any of the 60 frames.
                Assert.True(body.bounds.max.x <= wall.min.x + 1e-3f);
            }
            // A yaw above 30° confirms the mouse turn took effect.
            Assert.True(player.transform.eulerAngles.y > 30f);
        }
    }
}
