/*
 * Builds the item assets and prefabs and places them in the Game scene. BuildItemAssets creates
 * each item through Item, which makes the ItemData, its audio config, first- and third-person hand
 * prefabs and a networked world prefab. It then attaches use, alt-use, collide and interact
 * actions, validates everything and packs the items into ItemsDatabase. Last, it builds the hole,
 * screw and ventilation repairables, which need the Patch and Screwdriver data to exist already.
 * AddItemsToGame instantiates the fixtures, the repairables and one of each item, and AddItemsUi
 * builds the HUD for them; private fields on engine components are filled by name through
 * Assets.Set.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.InteractableItems;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Interactions.World.Actions;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Interactions.World.Actions.Base.UseActions;
using Game.Infrastructure.Core.Interactions.World.Actions.Battery;
using Game.Infrastructure.Core.Interactions.World.Actions.Boombox;
using Game.Infrastructure.Core.Interactions.World.Actions.Tablet;
using Game.Infrastructure.Core.Items;
using Game.Infrastructure.Core.Items.RepairableItems;
using Game.Infrastructure.Core.Items.RepairableItems.Hole;
using Game.Infrastructure.Core.Items.RepairableItems.Ventilation;
using Game.Infrastructure.Core.UI.Player;
using Game.Infrastructure.Core.UI.Player.Inventory;
using Game.Infrastructure.Utils;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

namespace Example
{
    public static partial class World
    {
        // Item data by asset name, and each item on its own field, for the station and ship builders.
        public static readonly Dictionary<string, ItemData> Items = new Dictionary<string, ItemData>();
        /// <summary>
        /// Each of these fields holds the same object stored under its asset name in Items.
        /// BuildItemAssets fills them, and BuildRepairablePrefabs and AddItemsToGame read them
        /// afterwards.
        /// </summary>
        public static ItemData Battery, Tablet, Snail, Patch, Screwdriver, Snack, Fuse;
        // Repairables (BaseRepairableItem on the root) and the other network prefabs of the items.
        public static GameObject HolePrefab, VentilationPrefab, ScrewPrefab, SnackStainPrefab, SparkVfxPrefab;

        // Where the Game scene's item objects stand: the back of the ship, behind the players' spawn.
        public static readonly Vector3 ItemsOrigin = new Vector3(-1f, 0f, -7f);

        /// <summary>
        /// Adds a visuals component, and whatever it needs, to the given object and returns it.
        /// Item calls one builder three times: on the first-person prefab, the third-person prefab
        /// and the world item's Visuals child. Each call must therefore create fresh components on
        /// its argument.
        /// </summary>
        delegate ItemVisuals VisualsBuilder(GameObject go);

        /// <summary>
        /// Order matters here. The stain prefab must exist before the Snack's spawn action refers
        /// to it, and each item must be built before actions that read its own fields
        /// (Screwdriver.AudioConfig, Fuse.WorldItemPrefab). The repairables come last because they
        /// accept Patch and Screwdriver.
        /// </summary>
        static partial void BuildItemAssets()
        {
            // Clearing first keeps the dictionary, and so the database list copied from it, to
            // exactly the seven items created below.
            Items.Clear();
            // The spark effect is a plain prefab with a VisualEffect and no NetworkIdentity; only
            // the battery visuals hold it.
            SparkVfxPrefab = Assets.Prefab("BatterySparkVfx");
            SparkVfxPrefab.AddComponent<VisualEffect>();
            // Unlike the spark, the stain gets a NetworkIdentity and is registered; it is the
            // prefab handed to the snack's spawn-on-collision action.
            SnackStainPrefab = NetworkPrefab("SnackStain");

            // A Battery with no target and a hold time of 0, so PlayHandUseAnimation is false and
            // the hint is empty. Its sounds give clips named Battery_pickup, Battery_hit and
            // Battery_discharge.
            Battery = Item("Battery", new BatteryData(), false, 0f, "", go =>
            {
                var r = go.AddComponent<MeshRenderer>();
                // One renderer carries two materials, case then cell, and the visuals component
                // receives that renderer.
                r.sharedMaterials = new[] { Media.Material("BatteryCase"), Media.Material("BatteryCell") };
                var v = go.AddComponent<BatteryVisuals>();
                Assets.Set(v, "_meshRenderer", r);
                // Three charge/color pairs in ascending key order 20, 60, 100, each wrapped by
                // Band into an HDRColor.
                Assets.Set(v, "_colorByLessCharge", new[] { Band(20, Color.red), Band(60, Color.yellow), Band(100, Color.green) });
                Assets.Set(v, "_sparkVfxPrefab", SparkVfxPrefab);
                return v;
            }, "pickup", "hit", "discharge");
            // Two collide actions: damage to the battery and the "hit" sound, which the sounds
            // list above makes available in its audio config.
            Battery.CollideActions.Add(new DamageBatteryOnCollisionAction());
            Battery.CollideActions.Add(Act(new PlaySoundOnCollisionAction(), "_soundName", "hit"));

            Tablet = Item("Tablet", new TabletData(), false, 0f, "Next page", go =>
            {
                var r = go.AddComponent<MeshRenderer>();
                r.sharedMaterial = Media.Material("TabletScreen");
                var v = go.AddComponent<TabletVisuals>();
                Assets.Set(v, "_screenRenderer", r);
                Assets.Set(v, "_texturePropertyName", "_BaseMap");
                Assets.Set(v, "_pages", new[] { Media.Texture("TabletPage1"), Media.Texture("TabletPage2"), Media.Texture("TabletPage3") });
                return v;
            }, "pickup", "click", "hit");
            Tablet.UseActions.Add(new TabletChangePageAction());
            // A second instance of the same action type, with _isForward false, serves as the alt
            // use; the plain instance above is the use action.
            Tablet.AltUseActions.Add(Act(new TabletChangePageAction(), "_isForward", false));
            Tablet.CollideActions.Add(Act(new PlaySoundOnCollisionAction(), "_soundName", "hit"));

            // The asset name is BoomboxSnail, so its Items key and clip names
            // (BoomboxSnail_pickup, BoomboxSnail_click, BoomboxSnail_hit) use that name while the
            // field is Snail.
            Snail = Item("BoomboxSnail", new SnailData(), false, 0f, "Play", go =>
            {
                var source = go.AddComponent<AudioSource>();
                var animator = go.AddComponent<Animator>();
                animator.runtimeAnimatorController = Media.Controller("SnailAnimator");
                var v = go.AddComponent<SnailVisuals>();
                Assets.Set(v, "_audioSource", source);
                Assets.Set(v, "_tracks", new[] { Media.Clip("SnailTrack1", 30f), Media.Clip("SnailTrack2", 30f) });
                Assets.Set(v, "_animator", animator);
                // Two entries, one for each track in _tracks.
                Assets.Set(v, "_trackToDanceMapping", new[] { 1, 2 });
                return v;
            }, "pickup", "click", "hit");
            Snail.UseActions.Add(new BoomboxUseAction());
            Snail.AltUseActions.Add(Act(new BoomboxUseAction(), "_nextTrack", true));
            Snail.CollideActions.Add(new SnailStickOnCollisionAction());
            Snail.CollideActions.Add(Act(new PlaySoundOnCollisionAction(), "_soundName", "hit"));
            // The snail is the only item here given an interact action beyond the pickup-sound
            // action that Item adds to all.
            Snail.InteractActions.Add(new SnailInteractAction());

            // Patch has no initial state (null), needs a target and has a hold time of 2, so
            // PlayHandUseAnimation is true. The hole accepts it below with the same 2 in Accepts.
            Patch = Item("HolePatch", null, true, 2f, "Patch", Plain("PatchMesh"), "pickup", "hit");
            Patch.UseActions.Add(new HoldRepairUseAction());

            // Requiring a target alone makes PlayHandUseAnimation true even with hold time 0. The
            // extra "use" sound goes into the audio config that the minigame action receives next,
            // which Item has already set.
            Screwdriver = Item("Screwdriver", null, true, 0f, "Tighten", Plain("ScrewdriverMesh"), "pickup", "use", "hit");
            Screwdriver.UseActions.Add(Act(new MinigameRepairUseAction(), "_audioConfig", Screwdriver.AudioConfig));
            Screwdriver.CollideActions.Add(Act(new PlaySoundOnCollisionAction(), "_soundName", "hit"));

            // Snack needs no target but has a hold time of 1.5, so PlayHandUseAnimation is true;
            // it starts with a ConsumableData state.
            Snack = Item("Snack", new ConsumableData(), false, 1.5f, "Eat", Plain("SnackMesh"), "pickup", "hit");
            Snack.UseActions.Add(new ConsumeItemUseAction());
            Snack.CollideActions.Add(Act(new PlaySoundOnCollisionAction(), "_soundName", "hit"));
            // A snack jar survives a drop but breaks on a hard throw, leaving a stain.
            Snack.CollideActions.Add(Act(Act(new SpawnPrefabOnCollisionAction(), "_prefab", SnackStainPrefab), "_minCollisionVelocity", 7f));
            // This uses the same 7 threshold as the stain spawn above, so both collide actions
            // share one cutoff; change them together to keep them matched.
            Snack.CollideActions.Add(Act(new DestroySelfOnCollisionAction(), "_minCollisionVelocity", 7f));

            // Hold time 1 makes PlayHandUseAnimation true though the Fuse needs no target.
            Fuse = Item("Fuse", null, false, 1f, "Insert", Plain("FuseMesh"), "pickup", "hit");
            // WorldItemPrefab holds the WorldItem component, hence .gameObject. Item sets it
            // before returning, so it is already available when this line reads it.
            Fuse.UseActions.Add(Act(new InsertItemUseAction(), "_worldPrefab", Fuse.WorldItemPrefab.gameObject));

            // Validation runs after every action is added, so each item is checked in its final
            // form.
            foreach (var item in Items.Values) Assets.Validate(item);
            ItemsDatabase = Assets.Create<ItemsDatabase>("ItemsDatabase");
            // The database gets its own list, copied from the dictionary's values at this point.
            Assets.Set(ItemsDatabase, "_items", new List<ItemData>(Items.Values));
            Assets.Validate(ItemsDatabase);

            // Runs last because the hole and the screw reference Patch and Screwdriver.
            BuildRepairablePrefabs();
        }

        /// <summary>
        /// For example, Band(20, Color.red) gives Key 20 and Value.Color red.
        /// </summary>
        static SerializedPair<int, HDRColor> Band(int charge, Color color) =>
            new SerializedPair<int, HDRColor> { Key = charge, Value = new HDRColor { Color = color } };

        /// <summary>
        /// Sets one named field and returns the same instance. That lets the call sit inline in an
        /// Add, or be nested, as for the snack's spawn action, to set two fields.
        /// </summary>
        static T Act<T>(T action, string field, object value)
        {
            Assets.Set(action, field, value);
            return action;
        }

        /// <summary>
        /// Each call returns a new builder. The builder adds a MeshRenderer with the named material
        /// and a base ItemVisuals, so a plain item gets matching visuals on all three of Item's
        /// objects.
        /// </summary>
        static VisualsBuilder Plain(string material) => go =>
        {
            go.AddComponent<MeshRenderer>().sharedMaterial = Media.Material(material);
            return go.AddComponent<ItemVisuals>();
        };

        /// <summary>
        /// For a network prefab that is neither an item nor a repairable (here only the snack
        /// stain). It adds a NetworkIdentity and registers the prefab in NetworkPrefabs.
        /// </summary>
        static GameObject NetworkPrefab(string name)
        {
            var go = Assets.Prefab(name);
            go.AddComponent<NetworkIdentity>();
            NetworkPrefabs.Add(go);
            return go;
        }

        // An item: its data with icons, hand visuals and animators, audio config, the pickup sound, and its world prefab.
        static ItemData Item(string name, ItemStateData state, bool requiresTarget, float holdTime, string hint,
            VisualsBuilder visuals, params string[] sounds)
        {
            // Every asset is named from the name argument: the data as name, the audio config as
            // name+"Audio", the hand prefabs name+"Fpp"/"Tpp", the icons
            // name+"Icon"/"RepairableIcon" and the world prefab name+"Item".
            var data = Assets.Create<ItemData>(name);
            var audio = Assets.Create<ItemAudioConfig>(name + "Audio");
            var entries = new List<ItemAudioConfig.SoundEntry>();
            // One entry per sound name, with a clip named name_sound; for the Fuse, ("pickup",
            // "hit") gives Fuse_pickup and Fuse_hit.
            foreach (var s in sounds) entries.Add(new ItemAudioConfig.SoundEntry { Name = s, Clip = Media.Clip($"{name}_{s}", 0.5f) });
            Assets.Set(audio, "_sounds", entries);
            // Both override controllers below are built over this one base controller.
            var hands = Media.Controller("HandsAnimator");
            // True when the item needs a target or a hold. Patch (true, 2), Screwdriver (true, 0),
            // Snack (false, 1.5) and Fuse (false, 1) get true; Battery, Tablet and Snail (false,
            // 0) get false.
            Assets.Set(data, "PlayHandUseAnimation", requiresTarget || holdTime > 0f);
            Assets.Set(data, "Icon", Media.Sprite(name + "Icon"));
            Assets.Set(data, "RepairableIcon", Media.Sprite(name + "RepairableIcon"));
            // The builder runs here on the Fpp and Tpp prefabs, and a third time on the world
            // item's Visuals child below.
            Assets.Set(data, "FppPrefab", visuals(Assets.Prefab(name + "Fpp")));
            Assets.Set(data, "TppPrefab", visuals(Assets.Prefab(name + "Tpp")));
            Assets.Set(data, "RequiresTarget", requiresTarget);
            Assets.Set(data, "UseHoldTime", holdTime);
            Assets.Set(data, "UseHint", hint);
            Assets.Set(data, "FppAnimatorController", Media.OverrideController(name + "Fpp", hands));
            Assets.Set(data, "TppAnimatorController", Media.OverrideController(name + "Tpp", hands));
            Assets.Set(data, "AudioConfig", audio);
            // This is null for Patch, Screwdriver and Fuse, which pass no state.
            data.InitialState = state;
            // Every item gets this pickup-sound action. Every call in BuildItemAssets lists
            // "pickup" among its sounds, so the name has an entry in each audio config.
            data.InteractActions.Add(Act(new PlaySoundOnInteractAction(), "_pickupSoundName", "pickup"));

            var root = Assets.Prefab(name + "Item");
            var vis = Child(root, "Visuals", Vector3.zero);
            // The collider sits on the Visuals child, a 0.3 cube centered on the root.
            vis.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            // The world item gets its own visuals instance, separate from the two hand prefabs',
            // and it is stored in the WorldItem's _visuals.
            var itemVisuals = visuals(vis);
            root.AddComponent<NetworkIdentity>();
            // Without gravity until a gravity zone gives it: ItemGravityStateTrigger acts only on a change.
            root.AddComponent<Rigidbody>().useGravity = false;
            var worldItem = root.AddComponent<WorldItem>();
            // Mirror component that syncs the item's transform over the network.
            root.AddComponent<NetworkTransformUnreliable>();
            Assets.Set(worldItem, "ItemData", data);
            Assets.Set(worldItem, "_visuals", itemVisuals);
            NetworkPrefabs.Add(root);
            // The data points back to its world prefab's WorldItem component. AddItemsToGame
            // instantiates that component, and the snack dispenser is given it.
            Assets.Set(data, "WorldItemPrefab", worldItem);
            // A repeated name replaces the earlier entry rather than adding a second.
            Items[name] = data;
            return data;
        }

        /// <summary>
        /// A one-element array holding a single accepted item with its hint and hold time.
        /// </summary>
        static AcceptedItemConfig[] Accepts(ItemData item, string hint, float holdTime) =>
            new[] { new AcceptedItemConfig { AcceptedItem = item, UseHint = hint, HoldTime = holdTime } };

        /// <summary>
        /// Shared setup for repairables: a NetworkIdentity, a default-size BoxCollider (the screw
        /// resizes its own afterwards), the component with type, reward, accepted items and an
        /// empty _generationItems list, and registration. It returns the component, not the object.
        /// </summary>
        static T Repairable<T>(GameObject go, RepairableItemType type, int reward, AcceptedItemConfig[] accepted) where T : BaseRepairableItem
        {
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<BoxCollider>();
            var r = go.AddComponent<T>();
            Assets.Set(r, "Type", type);
            Assets.Set(r, "_reward", reward);
            Assets.Set(r, "_acceptedItems", accepted);
            Assets.Set(r, "_generationItems", new List<NetworkIdentity>());
            NetworkPrefabs.Add(go);
            return r;
        }

        // A child of a scene object, or of a prefab (then itself a prefab part, in no scene).
        static GameObject Child(GameObject parent, string name, Vector3 localPosition, bool active = true)
        {
            // A valid scene marks a scene object. A prefab root has no valid scene, so its
            // children are made as prefab parts.
            var go = parent.scene.IsValid() ? Obj(name, parent.transform) : PrefabChild(name, parent);
            go.transform.localPosition = localPosition;
            // Lets a child start hidden, as the hole's patch visual does.
            go.SetActive(active);
            return go;
        }

        static void BuildRepairablePrefabs()
        {
            // Hole: the hole mesh, a leak sound, and the patch shown while it is being patched.
            HolePrefab = Assets.Prefab("Hole");
            var holeVisual = Child(HolePrefab, "HoleVisual", Vector3.zero);
            // Inactive at first; it is the visual paired with Patch below.
            var patchVisual = Child(HolePrefab, "PatchVisual", Vector3.zero, false);
            // A looping leak sound on the hole's root.
            var leak = HolePrefab.AddComponent<AudioSource>();
            leak.clip = Media.Clip("HoleLeak", 5f);
            leak.loop = true;
            // Reward 30. Only the Patch is accepted, with the hint "Patch hole" and a hold of 2,
            // matching the Patch's own UseHoldTime.
            var hole = Repairable<Hole>(HolePrefab, RepairableItemType.Hole, 30, Accepts(Patch, "Patch hole", 2f));
            Assets.Set(hole, "_holeVisual", holeVisual);
            Assets.Set(hole, "_audioSource", leak);
            // One patch visual, tied to the Patch data.
            Assets.Set(hole, "_patchVisuals", new[] { new PatchVisual { VisualPrefab = patchVisual, ItemData = Patch } });

            // A screw: tightened with the screwdriver's minigame.
            ScrewPrefab = Assets.Prefab("VentilationScrew");
            var mesh = Child(ScrewPrefab, "ScrewMesh", Vector3.zero);
            var screen = Child(ScrewPrefab, "ScrewScreen", Vector3.zero);
            var screenRenderer = screen.AddComponent<MeshRenderer>();
            // Reward 5 and typed Ventilation. It accepts the Screwdriver with no hold.
            var screw = Repairable<VentilationScrew>(ScrewPrefab, RepairableItemType.Ventilation, 5, Accepts(Screwdriver, "Tighten screw", 0f));
            // Finds the collider that Repairable added and shrinks it to 0.2 per side.
            ScrewPrefab.GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            var screwVisuals = ScrewPrefab.AddComponent<VentilationScrewVisuals>();
            Assets.Set(screwVisuals, "_screw", screw);
            Assets.Set(screwVisuals, "_meshTransform", mesh.transform);
            Assets.Set(screwVisuals, "_endLocalPos", new Vector3(0f, 0f, 0.05f));
            Assets.Set(screwVisuals, "_screenRenderer", screenRenderer);
            Assets.Set(screwVisuals, "_progressPropertyName", "_Progress");
            // The screen object serves twice: its renderer shows the progress, and the object
            // itself goes in as _objectToDisable.
            Assets.Set(screwVisuals, "_objectToDisable", screen);

            // Ventilation: four screw anchors at the corners of its grille.
            VentilationPrefab = Assets.Prefab("Ventilation");
            var anchors = new List<Transform>();
            // Corners by index: i=0 (-0.3,-0.3), i=1 (0.3,-0.3), i=2 (-0.3,0.3), i=3 (0.3,0.3),
            // each at z 0.6. x alternates with parity and y switches at i=2.
            for (int i = 0; i < 4; i++)
                anchors.Add(Child(VentilationPrefab, "ScrewAnchor" + i, new Vector3(i % 2 == 0 ? -0.3f : 0.3f, i < 2 ? -0.3f : 0.3f, 0.6f)).transform);
            var ventScreen = Child(VentilationPrefab, "MainScreen", new Vector3(0f, 0.7f, 0f)).AddComponent<MeshRenderer>();
            var ventAnimator = VentilationPrefab.AddComponent<Animator>();
            // Reward 40 with an empty accepted list, so no item is accepted by the grille itself.
            var vent = Repairable<Ventilation>(VentilationPrefab, RepairableItemType.Ventilation, 40, new AcceptedItemConfig[0]);
            // The ventilation receives the VentilationScrew component of ScrewPrefab, not its
            // GameObject.
            Assets.Set(vent, "_screwPrefab", screw);
            Assets.Set(vent, "_screwAnchors", anchors);
            var ventVisuals = VentilationPrefab.AddComponent<VentilationVisuals>();
            Assets.Set(ventVisuals, "_ventilation", vent);
            Assets.Set(ventVisuals, "_mainScreenRenderer", ventScreen);
            Assets.Set(ventVisuals, "_animator", ventAnimator);
            Assets.Set(ventVisuals, "_progressPropertyName", "_Progress");
        }

        // The Game scene's item objects in a row at the back of the ship, facing the spawn (+z side).
        static partial void AddItemsToGame()
        {
            // With ItemsOrigin at (-1, 0, -7), the locker, dispenser, receptacle, hole and
            // ventilation land at world x -4, -2.5, -1, 0.5 and 2, all at height 1.
            var o = ItemsOrigin;

            var locker = new GameObject("Locker");
            locker.transform.position = o + new Vector3(-3f, 1f, 0f);
            locker.AddComponent<NetworkIdentity>();
            locker.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            var lockerAnimator = locker.AddComponent<Animator>();
            var lockerAudio = locker.AddComponent<AudioSource>();
            var l = locker.AddComponent<Locker>();
            Assets.Set(l, "_animator", lockerAnimator);
            Assets.Set(l, "_audioSource", lockerAudio);
            Assets.Set(l, "_openAudioClip", Media.Clip("LockerOpen", 0.5f));
            Assets.Set(l, "_closeAudioClip", Media.Clip("LockerClose", 0.5f));

            var spawner = new GameObject("SnackDispenser");
            spawner.transform.position = o + new Vector3(-1.5f, 1f, 0f);
            spawner.AddComponent<NetworkIdentity>();
            spawner.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1f, 0.5f);
            // The spawn point sits 0.3 below and 0.6 in front of the dispenser.
            var spawnPoint = Child(spawner, "SpawnPoint", new Vector3(0f, -0.3f, 0.6f));
            var dispenser = spawner.AddComponent<InteractItemSpawner>();
            // The dispenser is given the Snack's WorldItem prefab and an amount of 3.
            Assets.Set(dispenser, "_item", Snack.WorldItemPrefab);
            Assets.Set(dispenser, "_amount", 3);
            Assets.Set(dispenser, "_spawnPoint", spawnPoint.transform);
            Assets.Set(dispenser, "_animator", spawner.AddComponent<Animator>());

            var receptacle = new GameObject("FuseReceptacle");
            receptacle.transform.position = o + new Vector3(0f, 1f, 0f);
            receptacle.AddComponent<NetworkIdentity>();
            receptacle.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            var anchor = Child(receptacle, "Anchor", new Vector3(0f, 0f, 0.3f));
            var r = receptacle.AddComponent<ItemReceptacle>();
            // The receptacle accepts only the Fuse.
            Assets.Set(r, "_acceptedItems", new List<ItemData> { Fuse });
            Assets.Set(r, "_anchor", anchor.transform);

            // Renaming drops the "(Clone)" suffix that Unity's Instantiate adds.
            Object.Instantiate(HolePrefab, o + new Vector3(1.5f, 1f, 0f), Quaternion.identity).name = "Hole";
            Object.Instantiate(VentilationPrefab, o + new Vector3(3f, 1f, 0f), Quaternion.identity).name = "Ventilation";

            // The items form a row 2 units toward +z from the fixtures. The x offset starts at -3
            // and rises by 1, so the seven items span world x -4 to 2 at z -5, height 0.15.
            var x = -3f;
            foreach (var item in Items.Values)
            {
                var w = Object.Instantiate(item.WorldItemPrefab, o + new Vector3(x, 0.15f, 2f), Quaternion.identity);
                // Named after the item's data asset.
                w.name = item.name;
                x += 1f;
            }

            // The item HUD needs ItemsDatabase, which BuildItemAssets has already built.
            AddItemsUi();
        }

        // The local player's item HUD: the interaction hint, the inventory slots, the throw bar, the use
        // progress, the use hint and the missing item's icon.
        static void AddItemsUi()
        {
            // Creating the object with typeof(RectTransform) gives it a RectTransform in place of
            // a plain Transform, as a UI root needs.
            var canvas = new GameObject("ItemsCanvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();

            var hint = Ui(canvas, "InteractionHint");
            var hintBox = Ui(hint, "HintContainer");
            var hintView = hint.AddComponent<InteractionHintView>();
            Assets.Set(hintView, "_hintContainer", hintBox.transform);
            Assets.Set(hintView, "_hintText", Ui(hintBox, "InteractHintText").AddComponent<TextMeshProUGUI>());
            Assets.Set(hintView, "_holdProgressFill", Ui(hintBox, "HoldFill").AddComponent<Image>());

            var inventory = Ui(canvas, "Inventory");
            var slots = new List<InventorySlotView>();
            // Four slots named Slot1 to Slot4; the list order is the slot order given to
            // InventoryView.
            for (int i = 0; i < 4; i++)
            {
                var slot = Ui(inventory, "Slot" + (i + 1));
                var view = slot.AddComponent<InventorySlotView>();
                Assets.Set(view, "_icon", Ui(slot, "Icon").AddComponent<Image>());
                Assets.Set(view, "_selectHover", Ui(slot, "Selected").AddComponent<Image>());
                slots.Add(view);
            }
            var inventoryView = inventory.AddComponent<InventoryView>();
            Assets.Set(inventoryView, "_baseHintView", Ui(inventory, "BaseHint").transform);
            Assets.Set(inventoryView, "_itemsDatabase", ItemsDatabase);
            Assets.Set(inventoryView, "_slots", slots);

            var throwBar = Ui(canvas, "ThrowItem");
            Assets.Set(throwBar.AddComponent<ThrowItemView>(), "_throwBar", Ui(throwBar, "ThrowBar").AddComponent<Image>());

            var usage = Ui(canvas, "ItemUsage");
            var progress = Ui(usage, "Progress");
            var usageView = usage.AddComponent<ItemUsageView>();
            // The container goes in here as a GameObject, whereas the hint views get their
            // container's Transform.
            Assets.Set(usageView, "_progressContainer", progress);
            Assets.Set(usageView, "_progressFillImage", Ui(progress, "Fill").AddComponent<Image>());

            var useHint = Ui(canvas, "ItemUsageHint");
            var useHintBox = Ui(useHint, "HintContainer");
            var useHintView = useHint.AddComponent<ItemUsageHintView>();
            Assets.Set(useHintView, "_hintContainer", useHintBox.transform);
            Assets.Set(useHintView, "_hintText", Ui(useHintBox, "UseHintText").AddComponent<TextMeshProUGUI>());

            var missing = Ui(canvas, "MissingItem");
            Assets.Set(missing.AddComponent<MissingItemIconView>(), "_iconImage", Ui(missing, "Icon").AddComponent<Image>());
        }

        /// <summary>
        /// Shorthand for UI that takes a parent object instead of a Transform.
        /// </summary>
        static GameObject Ui(GameObject parent, string name) => UI(name, parent.transform);
    }
}
