/*
 * Drives the game from its start the way a player would: it hosts a session, then presses keys,
 * clicks and moves the mouse. It checks interaction, the four-slot inventory, item use and thrown
 * items by what the scene shows, such as hint texts, slot icons, animator triggers, played clips,
 * spawned objects and money. Helpers place objects in front of the camera or on the floor and run
 * frames, so raycasts and physics see the new pose. Most checks read state back through the
 * inventory slots or through a world item's serialized state.
 */
using System.Linq;
using Game.Infrastructure.Core.Interactions.InteractableItems;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Interactions.World.Actions.Battery;
using Game.Infrastructure.Core.Interactions.World.Actions.Boombox;
using Game.Infrastructure.Core.Interactions.World.Actions.Tablet;
using Game.Infrastructure.Core.Items;
using Game.Infrastructure.Core.Items.RepairableItems.Hole;
using Game.Infrastructure.Core.Items.RepairableItems.Ventilation;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Services.Money;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using World = Example.World;

namespace Game.Tests
{
    /// <summary>Interaction, inventory, item use and thrown items, from the start with device input.</summary>
    public class ItemTests : EngineTest
    {
        const string E = "<Keyboard>/e", Use = "<Mouse>/leftButton", AltUse = "<Mouse>/rightButton", Q = "<Keyboard>/q";

        static SteamPlayer Player => SteamPlayer.Instance;
        static PlayerInventory Inventory => Player.GetComponent<PlayerInventory>();
        static Transform Cam => Player.GetComponentInChildren<Camera>().transform;
        /// <summary>
        /// Read through the locator on each call, so a value taken before an action can be compared
        /// with one taken after it.
        /// </summary>
        static int Money => Game.Infrastructure.Injection.ServiceLocator.G.Get<IMoneyService>().Money.CurrentValue;

        // The component on the object of that name (under a parent of that name), active or not.
        static T Named<T>(string name, string parent = null) where T : Component =>
            Object.FindObjectsOfType<T>(true).First(c => c.name == name && (parent == null || c.transform.parent?.name == parent));

        /// <summary>
        /// Finds only active world items whose ItemData is that exact asset, since the
        /// include-inactive flag is not passed.
        /// </summary>
        static WorldItem[] WorldItems(ItemData data) => Object.FindObjectsOfType<WorldItem>().Where(w => w.ItemData == data).ToArray();
        static string Text(string name) => Named<TMP_Text>(name).text;
        static bool Played(string clip) => Media.AudioPlays.Any(p => p.Clip != null && p.Clip.name == clip);
        /// <summary>
        /// Decodes the serialized state bytes of one inventory slot into a fresh data object. Slot
        /// indices start at 0.
        /// </summary>
        static T State<T>(int slot) where T : ItemStateData, new() => ItemStateData.Deserialize<T>(Inventory.Slots[slot].State);
        static float Charge(WorldItem battery) => ItemStateData.Deserialize<BatteryData>(battery.State).Charge;

        // A static object moved onto the camera's line of sight.
        static void Ahead(Component c, float dist = 1.2f)
        {
            // The two frames give the interaction code time to raycast again and update its hints
            // before the caller reads them.
            c.transform.position = Cam.position + Cam.forward * dist;
            Run(Frame * 2);
        }

        // Looks down a little and drops the item on the floor where the camera looks.
        static void OnFloor(Component c)
        {
            // If the view is flatter than about 17 degrees below the horizon (forward.y above
            // -0.3), the mouse moves down and one frame runs, so the look has turned before the
            // point is computed.
            if (Cam.forward.y > -0.3f) { Input.MoveMouse(new Vector2(0f, -1500f)); Run(Frame); }
            // Goes along the view ray to world height 0.15. For example, a camera at y 1.6 with
            // forward.y -0.5 gives (1.6 - 0.15) / 0.5 = 2.9 m along the ray, and 1.6 - 0.5 × 2.9 =
            // 0.15.
            c.transform.position = Cam.position + Cam.forward * ((Cam.position.y - 0.15f) / -Cam.forward.y);
            Run(Frame * 2);
        }

        static void Hold(string key, float seconds)
        {
            Input.Press(key);
            Run(seconds);
            Input.Release(key);
            // The two frames after release let the release be handled before the caller checks
            // results.
            Run(Frame * 2);
        }

        static bool Active(string name, string parent) => Named<Transform>(name, parent).gameObject.activeSelf;

        static void PickUp(WorldItem item)
        {
            OnFloor(item);
            // Two frames of E are enough to pick up an item, whereas the locker and the dispenser
            // below are held for 1.1 s.
            Hold(E, Frame * 2);
        }

        // A new world item of that kind, spawned as the printer does, then picked up.
        static void Give(ItemData data)
        {
            var item = Object.Instantiate(data.WorldItemPrefab);
            // Spawned on the server before pickup, so the copy is a networked object like the
            // others in the scene.
            NetworkServer.Spawn(item.gameObject);
            PickUp(item);
        }

        static WorldItem Throw(float seconds = 1f)
        {
            var before = Object.FindObjectsOfType<WorldItem>();
            Hold(Q, seconds);
            // The thrown item is the one world item that did not exist before the throw. Single
            // fails if the throw made none or several.
            return Object.FindObjectsOfType<WorldItem>().Except(before).Single();
        }

        // ---- Interact ----

        [Fact]
        public void Interact_PicksUpAnItemWithItsSoundAndHint()
        {
            HostGame();
            var battery = Named<WorldItem>("Battery");
            OnFloor(battery);
            Assert.Equal("Pick Up", Text("InteractHintText"));
            Hold(E, Frame * 2);
            Assert.Equal(World.Battery.Id, Inventory.Slots[0].Id);
            // Unity's overloaded equality makes this true once the picked-up object has been
            // destroyed.
            Assert.True(battery == null);
            Assert.True(Played("Battery_pickup"));
        }

        [Fact]
        public void Interact_LockerOpensAndClosesOnlyAfterItsHoldTime()
        {
            HostGame();
            var locker = Named<Locker>("Locker");
            var animator = locker.GetComponent<Animator>();
            Ahead(locker, 1.5f);
            Assert.Equal("Open Locker", Text("InteractHintText"));
            Hold(E, 0.5f);  // released early
            Input.Press(E);
            Run(0.6f);
            locker.transform.position += Vector3.up * 5f;  // looked away: the hold drops
            Run(Frame * 2);
            Ahead(locker, 1.5f);
            // Had looking away not reset the hold, the 0.6 s before and the 0.6 s after would add
            // up to 1.2 s. That is more than the 1.1 s that opens the locker in the next hold.
            Run(0.6f);
            Input.Release(E);
            Run(Frame);
            // Neither broken hold may have opened it: no trigger fired, and the hint still offers
            // to open.
            Assert.Equal("Open Locker", Text("InteractHintText"));
            Assert.Empty(Media.FiredTriggers(animator));
            Hold(E, 1.1f);
            Assert.Equal("Close Locker", Text("InteractHintText"));
            Assert.Equal(new[] { "ToOpen" }, Media.FiredTriggers(animator));
            Assert.True(Played("LockerOpen"));
            Hold(E, 1.1f);
            Assert.Equal("Open Locker", Text("InteractHintText"));
            // Last is used because FiredTriggers keeps every trigger since the start, so ToOpen is
            // still in the list.
            Assert.Equal("ToClose", Media.FiredTriggers(animator).Last());
            Assert.True(Played("LockerClose"));
        }

        [Fact]
        public void Interact_SpawnerDispensesOneItemAtATimeUntilItsStockIsSpent()
        {
            HostGame();
            var spawner = Named<InteractItemSpawner>("SnackDispenser");
            Ahead(spawner, 1.5f);
            Assert.Equal("Dispense", Text("InteractHintText"));
            // Counted first, so that dispensed snacks are told apart from the ones the scene
            // starts with.
            var start = WorldItems(World.Snack).Length;
            Hold(E, 1.1f);
            // Dispensed snacks are copies of the prefab, so "Clone" in the name picks them out.
            var snack = WorldItems(World.Snack).Single(w => w.name.Contains("Clone"));
            Hold(E, 1.1f);
            // A second dispense while the first copy still exists adds nothing, so the count stays
            // at start + 1.
            Assert.Equal(start + 1, WorldItems(World.Snack).Length);
            // Each round removes the dispensed snack, then dispenses again. The dispense before
            // the loop and those in rounds one and two make three. The third round's removal
            // leaves none, and its hold dispenses nothing.
            for (int i = 0; i < 3; i++)
            {
                NetworkServer.Destroy(WorldItems(World.Snack).Single(w => w.name.Contains("Clone")).gameObject);
                Run(Frame * 2);
                Hold(E, 1.1f);
            }
            Assert.Equal(start, WorldItems(World.Snack).Length);  // three dispensed, stock spent
            // Only the first two animator states recorded are compared, so later plays do not
            // matter.
            Assert.Equal(new[] { "Open", "Close" }, Media.PlayedStates(spawner.GetComponent<Animator>()).Take(2));
        }

        // ---- Inventory ----

        [Fact]
        public void Inventory_FillsFourSlotsPicksWithKeysAndRefusesWhenFull()
        {
            HostGame();
            foreach (var name in new[] { "Battery", "Tablet", "BoomboxSnail", "Screwdriver" })
                PickUp(Named<WorldItem>(name));
            // Picked up in this order, the four items fill the slots in the same order.
            Assert.Equal(new[] { World.Battery.Id, World.Tablet.Id, World.Snail.Id, World.Screwdriver.Id }, Inventory.Slots.Select(s => s.Id));
            // Slot2 is the UI of the second slot (index 1), which shows the tablet's icon.
            Assert.Same(World.Tablet.Icon, Named<Image>("Icon", "Slot2").sprite);
            // Key 2 selects index 1. Hold runs two frames after the press, so the selection marker
            // and the held visuals update.
            Hold("<Keyboard>/2", Frame);
            Assert.Equal(1, Inventory.CurrentSlotIndex);
            Assert.True(Active("Selected", "Slot2"));
            Assert.False(Active("Selected", "Slot1"));
            // Selecting the tablet puts its visuals under both the first-person anchor and the
            // item anchor, and gives the first-person animator the tablet's controller.
            Assert.NotNull(Named<Transform>("FppAnchor").GetComponentInChildren<TabletVisuals>());
            Assert.Same(World.Tablet.FppAnimatorController, Named<Animator>("FppAnchor").runtimeAnimatorController);
            Assert.NotNull(Named<Transform>("ItemAnchor").GetComponentInChildren<TabletVisuals>());
            var snack = Named<WorldItem>("Snack");
            PickUp(snack);
            // The full inventory refuses the snack, so the object is not destroyed and Unity's
            // equality still sees it.
            Assert.True(snack != null);
            Assert.DoesNotContain(World.Snack.Id, Inventory.Slots.Select(s => s.Id));
        }

        [Fact]
        public void Inventory_QHeldFillsTheThrowBarAndReleaseThrowsTheItemWithItsState()
        {
            HostGame();
            Give(World.Tablet);
            // One use click changes the tablet's state first (it pages forward), so the thrown
            // item is checked against a state other than the initial one.
            Hold(Use, Frame * 2);
            var state = Inventory.Slots[0].State;
            Input.Press(Q);
            Run(0.5f);
            // Read while Q is still down: after 0.5 s the bar must be between 0.4 and 0.6 full.
            Assert.InRange(Named<Image>("ThrowBar").fillAmount, 0.4f, 0.6f);
            Input.Release(Q);
            Run(Frame * 2);
            var thrown = WorldItems(World.Tablet).Single(w => w.name.Contains("Clone"));
            Assert.True(Inventory.Slots[0].IsEmpty);
            // The thrown world item carries the same serialized bytes the slot held, so the state
            // survives the throw.
            Assert.Equal(state, thrown.State);
            Assert.True(thrown.GetComponent<Rigidbody>().linearVelocity.magnitude > 1f);
        }

        // ---- Use ----

        [Fact]
        public void Use_PatchRepairsTheHoleWithProgressHintAndReward()
        {
            HostGame();
            var hole = Named<Hole>("Hole");
            Ahead(hole);
            // Before any patch is held, the hole's MissingItem UI shows the icon of the item it
            // needs.
            Assert.Same(World.Patch.RepairableIcon, Named<Image>("Icon", "MissingItem").sprite);
            Give(World.Patch);
            // Placed ahead again because picking up turned the view down toward the floor.
            Ahead(hole);
            Assert.Equal("Patch hole", Text("UseHintText"));
            var money = Money;
            Input.Press(Use);
            Run(1f);
            // Progress is checked mid-hold at 1 s. The further 1.2 s makes 2.2 s in all, which
            // completes the repair.
            Assert.InRange(Named<Image>("Fill", "Progress").fillAmount, 0.4f, 0.6f);
            Assert.True(Active("PatchVisual", "Hole"));
            Run(1.2f);
            Input.Release(Use);
            Run(Frame * 2);
            Assert.True(hole.IsRepaired);
            Assert.False(Active("HoleVisual", "Hole"));
            Assert.Equal(money + 30, Money);
            // The patch is used up, so its slot empties.
            Assert.True(Inventory.Slots[0].IsEmpty);
        }

        [Fact]
        public void Use_ScrewdriverMinigameTightensEveryScrewAndTheVentilationRepairs()
        {
            HostGame();
            Give(World.Screwdriver);
            var vent = Named<Ventilation>("Ventilation");
            var money = Money;
            // Taken as a list, so each screw can be reached by index and placed in turn.
            var screws = vent.SpawnedScrews.ToList();
            for (int i = 0; i < screws.Count; i++)
            {
                // For four screws the distances are 0.9, 0.8, 0.7 and 0.6 m, each 0.1 m nearer the
                // camera than the one before.
                Ahead(screws[i], 0.9f - 0.1f * i);  // in front of the screws already tightened
                Assert.Equal("Tighten screw", Text("UseHintText"));
                Input.Press(Use);
                Run(Frame * 2);
                Circle(-1f);  // the wrong way round does nothing
                Assert.Equal(0f, screws[i].ProgressRatio.CurrentValue);
                // 3.2 turns make 3.2 × 36 = 115 mouse steps of 10 degrees, one per frame.
                Circle(3.2f);
                Input.Release(Use);
                Run(Frame * 2);
                Assert.True(screws[i].IsRepaired);
                // The ventilation must count as repaired only after the last screw, and not
                // before.
                Assert.Equal(i == screws.Count - 1, vent.IsRepaired);
            }
            Assert.Contains("Repaired", Media.FiredTriggers(vent.GetComponent<Animator>()));
            // Four screws at 5 each plus 40 for the ventilation: 20 + 40 = 60.
            Assert.Equal(money + 4 * 5 + 40, Money);
            Assert.True(Played("Screwdriver_use"));
            // The screwdriver stays in its slot after use, unlike the patch.
            Assert.Equal(World.Screwdriver.Id, Inventory.Slots[0].Id);
        }

        // Circles the mouse around the minigame's pointer circle (radius 100), clockwise on screen for turns > 0.
        static void Circle(float turns)
        {
            // Starts at the top of the circle, (0, 100), and steps 10 degrees a frame, so 36 steps
            // make one full turn. A positive turns value lowers the angle, which runs clockwise
            // with y up.
            var prev = new Vector2(0f, 100f);
            for (int i = 1; i <= Mathf.Abs(turns) * 36; i++)
            {
                var a = (90f - i * Mathf.Sign(turns) * 10f) * Mathf.Deg2Rad;
                var next = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 100f;
                // Only the difference between successive points is sent, as mouse input is a
                // delta.
                Input.MoveMouse(next - prev);
                Run(Frame);
                prev = next;
            }
        }

        [Fact]
        public void Use_ConsumesTheSnackOnceAfterItsHoldTime()
        {
            HostGame();
            Give(World.Snack);
            Assert.Equal("Eat", Text("UseHintText"));
            Hold(Use, 1f);
            Assert.False(State<ConsumableData>(0).IsConsumed);
            Hold(Use, 1.6f);
            Assert.True(State<ConsumableData>(0).IsConsumed);
            // Once the snack is consumed, the usage hint hides.
            Assert.False(Active("HintContainer", "ItemUsageHint"));
        }

        [Fact]
        public void Use_InsertsTheFuseIntoTheReceptacleWhichThenRefuses()
        {
            HostGame();
            var receptacle = Named<ItemReceptacle>("FuseReceptacle");
            Assert.False(receptacle.CanAcceptItem(World.Battery.Id, null));
            Give(World.Fuse);
            Ahead(receptacle);
            // Using the fuse on the receptacle takes it out of the slot and places a world fuse at
            // the receptacle's Anchor child.
            Hold(Use, 1.2f);
            Assert.True(Inventory.Slots[0].IsEmpty);
            // Exact position equality holds because the fuse sits on the anchor as a kinematic
            // body, which physics does not move.
            var held = WorldItems(World.Fuse).Single(w => w.transform.position == receptacle.transform.Find("Anchor").position);
            Assert.True(held.GetComponent<Rigidbody>().isKinematic);
            Assert.False(receptacle.CanAcceptItem(World.Fuse.Id, null));
            NetworkServer.Destroy(held.gameObject);
            Run(Frame * 2);
            // Destroying the held fuse frees the receptacle again. So acceptance depends on a fuse
            // being present now, not on one having been inserted once.
            Assert.True(receptacle.CanAcceptItem(World.Fuse.Id, null));
        }

        [Fact]
        public void Use_TabletPagesForwardAndBackWrappingOnScreen()
        {
            HostGame();
            Give(World.Tablet);
            var screen = Named<Transform>("FppAnchor").GetComponentInChildren<Renderer>();
            // Reads the name of the base texture on the first material of the first-person screen
            // renderer, which names the page shown.
            string Page() => screen.materials[0].GetTexture("_BaseMap").name;
            Hold(Use, Frame * 2);
            Assert.Equal(1, State<TabletData>(0).PageCounter);
            Assert.Equal("TabletPage2", Page());
            Hold(AltUse, Frame * 2);
            Hold(AltUse, Frame * 2);
            Assert.Equal(-1, State<TabletData>(0).PageCounter);
            // One forward click gives counter 1 and the second page. Two back clicks give -1,
            // which shows the third page. So the counter itself goes negative while the screen
            // wraps to a valid page.
            Assert.Equal("TabletPage3", Page());
            Assert.True(Played("Tablet_click"));
        }

        [Fact]
        public void Use_BoomboxPlaysAndChangesTrackTheSnailDancesHidesWhenAimedAndSticksWhenThrown()
        {
            HostGame();
            Give(World.Snail);
            Hold(Use, Frame * 2);
            Hold(AltUse, Frame * 2);
            Assert.True(State<SnailData>(0).IsPlaying);
            // One use starts playing and one alt-use steps the track, so the index is 1 and the
            // clip is the second track.
            Assert.Equal(1, State<SnailData>(0).TrackIndex);
            var snail = Named<Transform>("ItemAnchor").GetComponentInChildren<SnailVisuals>();
            var source = snail.GetComponent<AudioSource>();
            Assert.True(source.isPlaying && source.clip.name == "SnailTrack2");
            Run(2.2f);
            var animator = snail.GetComponent<Animator>();
            Assert.Equal(2, animator.GetInteger("DanceIndex"));
            Input.Press(Q);
            Run(0.3f);
            Assert.Contains("Hide", Media.Triggers(animator));
            Assert.Equal(0, animator.GetInteger("DanceIndex"));
            var before = WorldItems(World.Snail);
            Input.Release(Q);
            Run(1f);
            var thrown = WorldItems(World.Snail).Except(before).Single();  // sticks where it hits
            Assert.True(ItemStateData.Deserialize<SnailData>(thrown.State).IsStuck);
            // A stuck snail is kinematic and its collider is a trigger, so it stays fixed where it
            // hit.
            Assert.True(thrown.GetComponent<Rigidbody>().isKinematic && thrown.Collider.isTrigger);
        }

        // ---- Thrown items ----

        [Fact]
        public void Thrown_BatteryLosesChargeOnAHardHitWithSparksAndSounds()
        {
            HostGame();
            Give(World.Battery);
            var battery = Throw();
            Run(1f);
            // One hard hit leaves 85. The locker throw below ends at 70 after two hits, so each
            // hit here takes 15.
            Assert.Equal(85f, Charge(battery));
            Assert.True(Played("Battery_discharge") && Played("Battery_hit"));
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "BatterySparkVfx(Clone)");
            // Material 1 shows the charge, and 85 lies above the 80 that the colour-band check
            // shows as green.
            Assert.Equal(Color.green, battery.GetComponentInChildren<Renderer>().materials[1].GetColor("_BaseColor"));
        }

        [Fact]
        public void Thrown_BatteryStoppedByTheLockerFallsToTheFloorHittingBoth()
        {
            HostGame();
            Give(World.Battery);
            var locker = Named<Locker>("Locker").transform.position;
            // Stands 1.9 m from the locker on its +z side, turned 180 degrees so the view faces
            // -z, toward the locker.
            Player.transform.SetPositionAndRotation(new Vector3(locker.x, 0.05f, locker.z + 1.9f), Quaternion.Euler(0f, 180f, 0f));
            Input.MoveMouse(new Vector2(0f, 850f));  // from the floor up to the locker's front, 1.4 m ahead
            Run(Frame * 2);
            // Q is held for 0.5 s here, half the throw helper's default of 1 s.
            var battery = Throw(0.5f);
            Run(2f);
            Assert.InRange(battery.transform.position.y, 0.1f, 0.2f);  // on the floor, not asleep against the locker
            Assert.Equal(70f, Charge(battery));  // a hit on the locker, then one on the floor
        }

        [Fact]
        public void Thrown_SnackBreaksOnAHardHitLeavingAStainButSurvivesADrop()
        {
            HostGame();
            Give(World.Snack);
            // Holding Q for one frame gives a drop too gentle to break the snack.
            var dropped = Throw(Frame);
            Run(1f);
            Assert.True(dropped != null);
            PickUp(dropped);
            var thrown = Throw();
            Run(1f);
            // Unity's equality: the harder-thrown snack has been destroyed.
            Assert.True(thrown == null);
            // The stain is found among NetworkIdentity components, so it is a networked object.
            Assert.Contains(Object.FindObjectsOfType<NetworkIdentity>(), i => i.name == "SnackStain(Clone)");
        }

        [Fact]
        public void Thrown_ItemsFloatOutsideGravityZonesAndFallInside()
        {
            HostGame();
            var item = Named<WorldItem>("Tablet");
            var body = item.GetComponent<Rigidbody>();
            Run(0.5f);
            // The asserts treat (0, 2, 40) as outside every gravity zone and (2, 2, 2) as inside
            // one.
            item.transform.position = new Vector3(0f, 2f, 40f);
            Run(0.5f);
            Assert.False(body.useGravity);
            // y must end above 2, so the item has not fallen at all.
            Assert.True(item.transform.position.y > 2f);
            item.transform.position = new Vector3(2f, 2f, 2f);
            Run(0.5f);
            Assert.True(body.useGravity);
        }

        // ---- Rules ----

        [Fact]
        public void Rules_InventoryFillsCurrentSlotFirstThenFirstEmptyAndRemovesFromCurrentFirst()
        {
            HostGame();
            var inv = Inventory;
            // AddItem fills the current slot, index 0, first.
            Assert.True(inv.AddItem(1, null));
            Hold("<Keyboard>/3", Frame);
            // With index 2 current, the first 2 goes to index 2, the second 2 to the first empty
            // slot at index 1, and the 3 to index 3.
            Assert.True(inv.AddItem(2, null));
            Assert.True(inv.AddItem(2, null));
            Assert.True(inv.AddItem(3, null));
            Assert.Equal(new[] { 1, 2, 2, 3 }, inv.Slots.Select(s => s.Id));
            Assert.False(inv.AddItem(4, null));
            // RemoveItem takes an id. Id 2 sits at indices 1 and 2, and the current index 2 loses
            // it first.
            inv.RemoveItem(2);
            Assert.Equal(new[] { 1, 2, 0, 3 }, inv.Slots.Select(s => s.Id));
            inv.ChangeItemData(new byte[] { 1 });
            // ChangeItemData writes to the current slot. That slot is now empty, and its state
            // stays null.
            Assert.Null(inv.Slots[2].State);
            inv.RemoveItem(0);
            // Id 0 is the id of an empty slot, and removing it changes nothing.
            Assert.Equal(new[] { 1, 2, 0, 3 }, inv.Slots.Select(s => s.Id));
        }

        [Fact]
        public void Rules_BatteryColourBandsAndChargeFloor()
        {
            HostGame();
            // A first-person visuals copy made directly, so it can be fed states without the
            // inventory.
            var visuals = (BatteryVisuals)Object.Instantiate(World.Battery.FppPrefab);
            Run(Frame);
            Color At(float charge)
            {
                visuals.UpdateData(new BatteryData { Charge = charge }.Serialize());
                return visuals.GetComponent<Renderer>().materials[1].GetColor("_BaseColor");
            }
            // A charge of 150 still reads green, so values above the bands are not rejected.
            Assert.Equal(new[] { Color.red, Color.red, Color.yellow, Color.green, Color.green }, new[] { 0f, 20f, 35f, 80f, 150f }.Select(At));
            Give(World.Battery);
            // Set to 10, less than the 15 one hard hit took above. The charge ends at 0, not -5.
            Inventory.ChangeItemData(new BatteryData { Charge = 10f }.Serialize());
            var battery = Throw();
            Run(1f);
            Assert.Equal(0f, Charge(battery));
            int Discharges() => Media.AudioPlays.Count(p => p.Clip.name == "Battery_discharge");
            int Sparks() => Object.FindObjectsOfType<UnityEngine.VFX.VisualEffect>().Length;
            // Counts taken after the first throw, so the second throw's effects can be compared
            // with them.
            var (discharges, sparks) = (Discharges(), Sparks());
            PickUp(battery);
            battery = Throw();
            Run(1f);
            Assert.Equal(0f, Charge(battery));  // a dead battery: no discharge, no sparks
            // Equal counts mean the hit of a dead battery played no discharge clip and spawned no
            // spark effect.
            Assert.Equal((discharges, sparks), (Discharges(), Sparks()));
        }

        [Fact]
        public void Thrown_ItemSlidesAlongTheFloorThenComesToRest()
        {
            HostGame();
            Give(World.Screwdriver);
            Input.MoveMouse(new Vector2(0f, 600f)); // a low throw along the ship's floor
            Run(Frame);
            var item = Throw();
            var body = item.GetComponent<Rigidbody>();
            Run(0.3f);
            // 0.3 s after release it still moves along +z faster than 1 m/s.
            Assert.True(body.linearVelocity.z > 1f);
            Run(2f);
            // Exactly zero, not merely small: the body has been brought to a full stop.
            Assert.Equal(Vector3.zero, body.linearVelocity);
            Assert.InRange(item.transform.position.z, 2f, 8f);
        }
    }
}
