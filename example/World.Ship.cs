/*
 * Builds the ship's shop configs, then the ship itself in the Game scene. BuildShipAssets fills
 * ShopCatalog and the two unlock fields. AddShipToGame reads them later: the printer and shredder
 * visuals get their unlocks and the terminal gets a copy of the catalog, so the assets must be
 * built before the scene. AddShipToGame makes the hull's colliders, audio, warp, alarm, quota
 * monitor, shelves and lever, then the printer, the shop terminal that prints through it, and the
 * shredder. The helpers at the end add colliders, animators, renderers and clips and pass them to
 * Assets.Set under each component's field name.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Items.ShipItems;
using Game.Infrastructure.Core.Items.ShipItems.Printer;
using Game.Infrastructure.Core.Items.ShipItems.Shredder;
using Game.Infrastructure.Core.Ship;
using Game.Infrastructure.Core.Ship.Shelf;
using Game.Infrastructure.Core.Shop;
using Game.Infrastructure.Core.Shop.Configs;
using Game.Infrastructure.Core.Space;
using Game.Infrastructure.Core.UI.Ship;
using Game.Infrastructure.Core.Views;
using Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

namespace Example
{
    // The ship: its hull, lever, shop terminal, printer, shredder, quota monitor and lights in the
    // Game scene, and the shop's item configs. The ship stands at the origin, its nose toward +z;
    // players start at its centre facing +z (the items' corner), the lever 2 m to their left.
    public static partial class World
    {
        /// <summary>
        /// Set by BuildShipAssets. AddPrinter and AddShredder hand these to the printer and
        /// shredder visuals, so they are still null if the scene is built first.
        /// </summary>
        public static ShopUnlockableItem PrinterUnlock, ShredderUnlock;
        /// <summary>
        /// Catalog order is the printer unlock, the shredder unlock, then one ShopWorldItem for
        /// each entry of ShopItemData. AddShop gives the terminal a copy taken at that moment.
        /// </summary>
        public static readonly List<ShopItemConfig> ShopCatalog = new List<ShopItemConfig>();

        // The ship's volume (its trigger) and where things stand in it.
        public static readonly Vector3 ShipSize = new Vector3(14f, 5f, 18f);
        /// <summary>
        /// On the floor's top (y 0) plus 0.05, at the hull's centre.
        /// </summary>
        public static readonly Vector3 ShipSpawnPoint = new Vector3(0f, 0.05f, 0f);
        public static readonly Vector3 LeverPosition = new Vector3(-2f, 1.5f, 0f);
        /// <summary>
        /// Near the +x, -z corner: 2 m in from the x 7 wall and 2 m in from the z -9 end.
        /// </summary>
        public static readonly Vector3 ShredderPosition = new Vector3(5f, 0.5f, -7f);
        /// <summary>
        /// Set as a world position in AddPrinter: 1 m toward -z and 0.5 m above the printer root at
        /// (5, 0, -3).
        /// </summary>
        public static readonly Vector3 PrinterSpawnPosition = new Vector3(5f, 0.5f, -4f);

        /// <summary>
        /// Clears the catalog first so a second run does not add duplicates, then adds the unlocks
        /// before the world items.
        /// </summary>
        static partial void BuildShipAssets()
        {
            ShopCatalog.Clear();
            // The printer unlock must be named "Printer": ShopWorldItem checks the hash of that name.
            PrinterUnlock = Unlockable("Printer", "3D Printer", 2);
            ShredderUnlock = Unlockable("Shredder", "Shredder", 2);
            ShopCatalog.Add(PrinterUnlock);
            ShopCatalog.Add(ShredderUnlock);
            // Each world item costs 1, and its asset is named "Shop" plus the item data's name, so
            // an item named Battery gives ShopBattery.
            foreach (var item in ShopItemData())
            {
                var config = Assets.Create<ShopWorldItem>("Shop" + item.name);
                Assets.Set(config, "_itemData", item);
                Assets.Set(config, "Cost", 1);
                Assets.Validate(config);
                ShopCatalog.Add(config);
            }
        }

        // The world items sold at the shop, with a shelf of their own aboard.
        static List<ItemData> ShopItemData() => new[] { Battery, Screwdriver }.Where(i => i != null).ToList();

        /// <summary>
        /// Makes an unlock asset named name, with its icon loaded as name + "Icon" (Printer gives
        /// PrinterIcon) and the given cost.
        /// </summary>
        static ShopUnlockableItem Unlockable(string name, string displayName, int cost)
        {
            var item = Assets.Create<ShopUnlockableItem>(name);
            Assets.Set(item, "_displayName", displayName);
            Assets.Set(item, "_icon", Media.Sprite(name + "Icon"));
            Assets.Set(item, "Cost", cost);
            Assets.Validate(item);
            return item;
        }

        /// <summary>
        /// The ship's networked root at the world origin carries the Ship component, and the hull
        /// parts are its children. The lever, printer, terminal and shredder are separate networked
        /// roots placed at world positions, not children of the ship.
        /// </summary>
        static partial void AddShipToGame()
        {
            var ship = NetObj("Ship");
            var shipComponent = ship.AddComponent<Ship>();
            // Hull trigger centred at y 5 / 2 - 0.5 = 2, so it spans y -0.5 to 4.5, x -7 to 7 and
            // z -9 to 9. The gravity and warp zones reuse this centre and size.
            var volume = Box(ship, new Vector3(0f, ShipSize.y / 2f - 0.5f, 0f), ShipSize, true);
            // On the rooms' layer: the station's generator keeps its rooms out of the ship.
            ship.layer = DungeonLayer;
            // Solid floor 1 m thick, spanning y -1 to 0, so its top is the standing height 0.
            Box(Obj("Floor", ship.transform), new Vector3(0f, -0.5f, 0f), new Vector3(ShipSize.x, 1f, ShipSize.z), false);
            var gravity = Obj("GravityZone", ship.transform);
            Box(gravity, volume.center, ShipSize, true);
            gravity.AddComponent<GravityZone>();
            var spawn = Obj("SpawnPoint", ship.transform);
            spawn.transform.localPosition = ShipSpawnPoint;
            // Mirror's NetworkManager takes player spawn positions from NetworkStartPosition
            // components.
            spawn.AddComponent<NetworkStartPosition>();
            var spectator = Obj("SpectatorPoint", ship.transform);
            // 1 m in from the hull's -z end and 3 m up; the Ship component receives it as
            // _specsPoint.
            spectator.transform.localPosition = new Vector3(0f, 3f, -8f);

            var audio = Obj("Audio", ship.transform).AddComponent<ShipAudio>();
            // Each source is a child named after its field minus the underscores, so
            // _ambientAudioSource gives ambientAudioSource. That is the name the looping setup
            // below finds.
            foreach (var source in new[] { "_doorAudioSource", "_effectsAudioSource", "_ambientAudioSource", "_engineAudioSource" })
                Assets.Set(audio, source, Obj(source.Trim('_'), audio.transform).AddComponent<AudioSource>());
            // One-shot clips are 1 s long, the acceleration and deceleration clips 4 s, and the
            // ambient clip 30 s.
            Clips(audio, 1f, "_doorOpenClip", "_doorCloseClip", "_leverClip", "_flasherClip", "_extraLeverClip");
            Clips(audio, 4f, "_accelClip", "_decelClip");
            Audio(audio, "_ambientClip", 30f);
            // Depends on the child naming above. If a field name or the Trim changes, Find returns
            // null and this line throws.
            audio.transform.Find("ambientAudioSource").GetComponent<AudioSource>().loop = true;
            Assets.Set(audio, "_accelAmbientDelay", 1f);
            Assets.Set(audio, "_decelAmbientDelay", 1f);
            Assets.Set(audio, "_flasherStartDelay", 0.5f);
            Assets.Set(audio, "_flasherRepeatCount", 3);
            Assets.Set(audio, "_flasherInterval", 0.5f);
            Assets.Set(audio, "_extraLeverClipDelay", 0.3f);

            // Warp view with a VisualEffect on the same object and two cylinder renderers, each
            // loading its material under the renderer's name.
            var warp = Obj("Warp", ship.transform).AddComponent<SpaceWarpView>();
            Assets.Set(warp, "_warpEffect", warp.gameObject.AddComponent<VisualEffect>());
            Assets.Set(warp, "_cylinderRenderers", new[] { "CylinderInner", "CylinderOuter" }.Select(n => Renderer(n, warp.transform)).ToList());
            Assets.Set(warp, "_rate", 1f);
            Assets.Set(warp, "_effectMultiplier", 4f);
            // A further copy of the hull volume carries ShipSpaceWarpView. Its WarpInside child
            // starts inactive, as the alarm's light does below.
            var warpZone = Obj("WarpZone", ship.transform);
            Box(warpZone, volume.center, ShipSize, true);
            var warpInside = Obj("WarpInside", warpZone.transform);
            warpInside.SetActive(false);
            Assets.Set(warpZone.AddComponent<ShipSpaceWarpView>(), "_warp", warpInside);

            var alarm = Obj("AlarmLight", ship.transform);
            var alarmLight = Obj("Light", alarm.transform);
            alarmLight.AddComponent<Light>();
            alarmLight.SetActive(false);
            Assets.Set(alarm.AddComponent<ShipAlarmLightView>(), "_alarmLight", alarmLight);

            // Quota monitor on its own canvas, with one text for the quota and one for the
            // remaining days.
            var monitor = Obj("QuotaMonitor", ship.transform).AddComponent<QuotaView>();
            monitor.gameObject.AddComponent<Canvas>();
            Assets.Set(monitor, "_quotaText", Text("QuotaText", monitor.transform));
            Assets.Set(monitor, "_dayRemainingText", Text("DaysText", monitor.transform));

            // Shelves for the ship's saved items: the first for the shop's items, the second for any.
            var setter = Obj("Shelves", ship.transform).AddComponent<ShipObjectTransformSetter>();
            // With no database, the all-items shelf gets an empty list rather than null. Null
            // entries are dropped from both shelf lists.
            var allItems = ItemsDatabase == null ? new List<ItemData>() : ItemsDatabase.Items.Where(i => i != null).ToList();
            // Both shelves sit 1 m in from the x -7 wall. The shop shelf has 2 points at z -8 and
            // -7.4; the other starts at z 5 and its 6 points reach z 8.
            Assets.Set(setter, "_shelves", new List<ObjectShelf>
            {
                Shelf("ShelfShop", setter.transform, new Vector3(-6f, 0.5f, -8f), ShopItemData(), 2),
                Shelf("ShelfAll", setter.transform, new Vector3(-6f, 0.5f, 5f), allItems, 6)
            });

            // Wired once every part it refers to exists; the doors get their own child with a
            // separate controller.
            Assets.Set(shipComponent, "_objectTransformSetter", setter);
            Assets.Set(shipComponent, "_itemsDatabase", ItemsDatabase);
            Assets.Set(shipComponent, "_warpEffect", warp);
            Assets.Set(shipComponent, "_animator", Animated(ship, "Ship"));
            Assets.Set(shipComponent, "_doorsAnimator", Animated(Obj("Doors", ship.transform), "ShipDoors"));
            Assets.Set(shipComponent, "_specsPoint", spectator.transform);
            Assets.Set(shipComponent, "_flyTime", 3f);
            Assets.Set(shipComponent, "_deadDelay", 5f);
            Assets.Set(shipComponent, "_audio", audio);

            // Solid box centred on the lever's position, 1.2 m tall, so it spans y 0.9 to 2.1.
            var lever = NetObj("ShipLever");
            lever.transform.position = LeverPosition;
            Box(lever, Vector3.zero, new Vector3(0.4f, 1.2f, 0.4f), false);
            Assets.Set(lever.AddComponent<ShipLever>(), "_ship", shipComponent);

            // Built before the shop because the terminal keeps a reference to the printer.
            var printer = AddPrinter();
            AddShop(printer);
            AddShredder();

            // Scene-root sun, pitched 50° down and turned -30° about y; it is not a child of the
            // ship.
            var sun = Obj("Directional Light");
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            sun.AddComponent<Light>();
            sun.AddComponent<DirectionalLightShader>();
        }

        /// <summary>
        /// Networked printer root at (5, 0, -3), 4 m along z from the shredder. Its spawn child is
        /// placed in world space at PrinterSpawnPosition. The visual takes PrinterUnlock.
        /// </summary>
        static Ship3DPrinter AddPrinter()
        {
            var root = NetObj("Printer");
            root.transform.position = new Vector3(5f, 0f, -3f);
            var printer = root.AddComponent<Ship3DPrinter>();
            var spawn = Obj("SpawnPoint", root.transform);
            spawn.transform.position = PrinterSpawnPosition;
            var audio = Obj("Audio", root.transform).AddComponent<PrinterAudio>();
            Assets.Set(audio, "_audioSource", audio.gameObject.AddComponent<AudioSource>());
            // A 2 s print sound, the same length as the 2 s print duration set below.
            Audio(audio, "_printSound", 2f);
            var visual = Obj("Visual", root.transform).AddComponent<PrinterVisual>();
            Assets.Set(visual, "_unlockableItem", PrinterUnlock);
            Assets.Set(visual, "_tarpaulin", Obj("PrinterTarpaulin", visual.transform));
            Assets.Set(visual, "_proxySpawnPoint", Obj("ProxyPoint", visual.transform).transform);
            Assets.Set(visual, "_printingMaterial", Media.Material("Printing"));
            Assets.Set(printer, "_printDuration", 2f);
            Assets.Set(printer, "_spawnPoint", spawn.transform);
            Assets.Set(printer, "_doorAnimator", Animated(Obj("Door", root.transform), "PrinterDoor"));
            Assets.Set(printer, "_audio", audio);
            Assets.Set(printer, "_visual", visual);
            Assets.Set(printer, "_itemsDatabase", ItemsDatabase);
            return printer;
        }

        /// <summary>
        /// Networked terminal at (-5, 1.5, -4), across the ship from the printer. It prints through
        /// the given printer and lists a copy of ShopCatalog, so BuildShipAssets must already have
        /// run.
        /// </summary>
        static void AddShop(Ship3DPrinter printer)
        {
            var root = NetObj("ShopTerminal");
            root.transform.position = new Vector3(-5f, 1.5f, -4f);
            var terminal = root.AddComponent<ShopTerminal>();
            Assets.Set(terminal, "_printer", printer);
            Assets.Set(terminal, "_catalog", ShopCatalog.ToList());
            Clips(terminal, 0.3f, "_buttonPressSound", "_errorSound");
            Assets.Set(terminal, "_shopSoundPosition", root.transform);

            var screen = Obj("Screen", root.transform);
            screen.AddComponent<Canvas>();
            var ui = screen.AddComponent<ShopTerminalUI>();
            Assets.Set(ui, "_terminal", terminal);
            Assets.Set(ui, "_itemIcon", UI("Icon", screen.transform).AddComponent<Image>());
            Assets.Set(ui, "_itemNameText", Text("ItemName", screen.transform));
            Assets.Set(ui, "_itemCostText", Text("ItemCost", screen.transform));
            Assets.Set(ui, "_ticketsAmountText", Text("Tickets", screen.transform));
            var status = UI("BuyStatus", screen.transform);
            Assets.Set(ui, "_buyStatusBackground", status.AddComponent<Image>());
            Assets.Set(ui, "_buyStatusText", Text("BuyStatusText", status.transform));

            // Each button is its own networked root, spaced 0.5 m along z: Previous at z -4.5,
            // Next at -4.0 and Buy at -3.5. Each is a 0.3 m solid cube, named from its enum value,
            // e.g. ShopBuyButton.
            int i = 0;
            foreach (var type in new[] { ShopButtonType.Previous, ShopButtonType.Next, ShopButtonType.Buy })
            {
                var button = NetObj("Shop" + type + "Button");
                button.transform.position = new Vector3(-4.5f, 1f, -4.5f + 0.5f * i++);
                Box(button, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f), false);
                Assets.Set(button.AddComponent<ShopTerminalButton>(), "_buttonType", type);
            }
        }

        /// <summary>
        /// Networked shredder at ShredderPosition with a solid 1.5 × 1 × 1.5 m box. Its visual
        /// holds ShredderUnlock, the animated fish, the tarpaulin and a VFX; the reward per item is
        /// 15.
        /// </summary>
        static void AddShredder()
        {
            var root = NetObj("Shredder");
            root.transform.position = ShredderPosition;
            Box(root, Vector3.zero, new Vector3(1.5f, 1f, 1.5f), false);
            var shredder = root.AddComponent<Shredder>();
            var audio = Obj("Audio", root.transform).AddComponent<ShredderAudio>();
            Assets.Set(audio, "_audioSource", audio.gameObject.AddComponent<AudioSource>());
            Clips(audio, 1f, "_dropSound", "_shredSound");
            var visual = Obj("Visual", root.transform).AddComponent<ShredderVisual>();
            var fish = Obj("Fish", visual.transform);
            Assets.Set(visual, "_unlockableItem", ShredderUnlock);
            Assets.Set(visual, "_animator", new List<Animator> { Animated(fish, "ShredderFish") });
            Assets.Set(visual, "_fish", fish);
            // The tarpaulin covers the shredder's volume by more than an item stuck on it reaches in (its
            // collider's half size less the 0.01 lift), so nothing reaches the shredder while locked.
            var tarpaulin = Obj("ShredderTarpaulin", visual.transform);
            // Reaches 0.2 m past the shredder box on each side and 0.2 m above and below it (1.9
            // against 1.5, 1.4 against 1), both centred on the same origin.
            Box(tarpaulin, Vector3.zero, new Vector3(1.9f, 1.4f, 1.9f), false);
            Assets.Set(visual, "_tarpaulin", tarpaulin);
            Assets.Set(visual, "_shredVfx", Obj("Vfx", visual.transform).AddComponent<VisualEffect>());
            Assets.Set(shredder, "_rewardPerItem", 15);
            Assets.Set(shredder, "_audio", audio);
            Assets.Set(shredder, "_visual", visual);
        }

        /// <summary>
        /// The shelf's points run along its local z, 0.6 m apart: 2 points give z 0 and 0.6, and 6
        /// points reach 3.0.
        /// </summary>
        static ObjectShelf Shelf(string name, Transform parent, Vector3 position, List<ItemData> canSpawn, int points)
        {
            var shelf = Obj(name, parent).AddComponent<ObjectShelf>();
            shelf.transform.position = position;
            Assets.Set(shelf, "_canSpawn", canSpawn);
            Assets.Set(shelf, "_points", Enumerable.Range(0, points).Select(i =>
            {
                var point = Obj("Point" + i, shelf.transform);
                point.transform.localPosition = new Vector3(0f, 0f, 0.6f * i);
                return point.transform;
            }).ToList());
            return shelf;
        }

        /// <summary>
        /// The collider goes on go itself, so go's transform places it and center is an offset from
        /// that.
        /// </summary>
        static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// Adds an Animator that uses the controller loaded under the given name.
        /// </summary>
        static Animator Animated(GameObject go, string controller)
        {
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = Media.Controller(controller);
            return animator;
        }

        /// <summary>
        /// Renderer on a new child, with its material loaded under the same name.
        /// </summary>
        static MeshRenderer Renderer(string name, Transform parent)
        {
            var renderer = Obj(name, parent).AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Media.Material(name);
            return renderer;
        }

        // Silent placeholder clips, named after their fields.
        static void Clips(object target, float length, params string[] fields)
        {
            foreach (var field in fields) Audio(target, field, length);
        }

        /// <summary>
        /// Loads a clip named after the field minus its underscores, e.g. _printSound gives
        /// printSound, and assigns it to that field.
        /// </summary>
        static void Audio(object target, string field, float length) =>
            Assets.Set(target, field, Media.Clip(field.Trim('_'), length));
    }
}
