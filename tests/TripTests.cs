/*
 * Drives a hosted game end to end through its scene objects and services, then asserts on what is
 * shown, what sounds play and what gets saved. The helpers find scene objects by name, including
 * inactive ones, and read services through G.Get. Most steps act by pressing a shop button,
 * pulling the lever, or moving the player or items, then call Run with a number of seconds before
 * asserting. Money, tickets and quota carry across the steps of a test, so the order of purchases
 * and passed days sets each expected number. Save files under DataPath's Saves folder are read and
 * written directly to check persistence.
 */
using System.IO;
using System.Linq;
using Example;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Interactions.World.Actions.Boombox;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Services.Unlock;
using Game.Infrastructure.Core.Ship;
using Game.Infrastructure.Core.Shop;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Steamworks;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The ship's trip, the shop and printer, the shredder, the quota and the saves, from the start.
    /// </summary>
    public class TripTests : EngineTest
    {
        /// <summary>
        /// Searches inactive objects too and takes the first exact name match; First throws when
        /// nothing matches, so a renamed scene object fails here rather than at an assertion.
        /// </summary>
        private static T Find<T>(string name) where T : Object => Object.FindObjectsOfType<T>(true).First(x => x.name == name);
        /// <summary>
        /// Reads activeSelf, so an object counts as shown even while a parent is inactive.
        /// </summary>
        private static bool Shown(string name) => Find<Transform>(name).gameObject.activeSelf;
        private static string TextOf(string name) => Find<TMP_Text>(name).text;
        /// <summary>
        /// Counts every recorded play of a clip by name and skips plays with no clip, so earlier
        /// plays in the same test add to the total.
        /// </summary>
        private static int Plays(string clip) => Media.AudioPlays.Count(p => p.Clip != null && p.Clip.name == clip);
        private static IMoneyService Money => G.Get<IMoneyService>();
        /// <summary>
        /// The cast reaches PassDay and Save on the concrete service; it throws if the registered
        /// IQuotaService is another type.
        /// </summary>
        private static QuotaService Quota => (QuotaService)G.Get<IQuotaService>();
        private static SteamPlayer Player => SteamPlayer.Instance;
        private static bool Dead => Player.GetComponent<PlayerCharge>().IsDead;
        private static ShipLever Lever => Object.FindObjectOfType<ShipLever>();
        private static bool StationLoaded => SceneManager.GetSceneByName("GenerationTest").isLoaded;
        private string SavePath(string file) => Path.Combine(DataPath, "Saves", file);

        /// <summary>
        /// The button's name is built from the enum value, so Buy gives ShopBuyButton; the 0.1 s
        /// run lets the shop texts update before the caller reads them.
        /// </summary>
        private static void Press(ShopButtonType button)
        {
            // What the player's interaction command does with the aimed button.
            Find<ShopTerminalButton>("Shop" + button + "Button").Interact(Player);
            Run(0.1f);
        }

        private static void PassDays(int days)
        {
            // What each StopGame does through ServerGameStateChanged(false).
            for (int i = 0; i < days; i++) Quota.PassDay();
            // One short run follows the whole loop, so the days pass back to back with no time
            // between them.
            Run(0.1f);
        }

        [Fact]
        public void LeverFliesTheShipToTheStationAndBackPassingADay()
        {
            HostGame();
            // The player is turned to -90 degrees of yaw before E is held; the lever hint going
            // empty afterwards shows the pull was taken.
            Player.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
            Run(0.1f);
            Assert.True(Shown("WarpInside"));
            Assert.Equal("Pull the lever", Lever.GetHint());
            Input.Press("<Keyboard>/e");
            Run(0.6f);
            Input.Release("<Keyboard>/e");
            Assert.Equal(string.Empty, Lever.GetHint());
            Run(3.5f);

            Assert.True(StationLoaded);
            Assert.Equal(new[] { "Open" }, Media.PlayedStates(Find<Animator>("Doors")));
            // The expected counts are one lever, one deceleration and one door sound, and three
            // flasher plays within the flight.
            Assert.Equal((1, 1, 3, 1), (Plays("leverClip"), Plays("decelClip"), Plays("flasherClip"), Plays("doorOpenClip")));
            Assert.True(Shown("ArrivedPanel"));
            // The panel shows 3 days on arrival, and RemainingDays is 2 only after the return, so
            // the day passes on coming back.
            Assert.Equal("3", TextOf("ArrivedDaysText"));
            Assert.Equal("Pull the lever", Lever.GetHint());

            // The host waits outside at the station with a tablet; the battery stays aboard.
            Money.AddMoney(25);
            var outside = Find<WorldItem>("Tablet");
            // The tablet is placed just above the station origin, off the ship, so it is left
            // behind.
            outside.transform.position = World.StationOrigin + Vector3.up;
            Player.transform.position = World.StationOrigin + Vector3.up * 0.2f;
            Run(0.1f);
            Assert.False(Shown("WarpInside"));
            Lever.Interact(Player);
            Run(1f);
            Assert.True(Shown("AttentionPanel"));
            // One second after the pull the attention text reads 4; the player outside stays alive
            // until the next 4.1 s have run.
            Assert.Equal("4", TextOf("AttentionText"));
            Assert.False(Dead);
            Run(4.1f);

            Assert.True(Dead);
            Assert.Equal("Close", Media.PlayedStates(Find<Animator>("Doors")).Last());
            Assert.True(Media.IsPlaying(Find<VisualEffect>("Warp")));
            // Unity's overloaded == makes a destroyed object equal null, so this checks the tablet
            // left outside was destroyed.
            Assert.True(outside == null);
            // The ship save written on departure lists the battery still aboard by id and leaves
            // out the tablet.
            var save = File.ReadAllText(SavePath("ship_save.json"));
            Assert.Contains(World.Battery.Id.ToString(), save);
            Assert.DoesNotContain(World.Tablet.Id.ToString(), save);
            Assert.True(StationLoaded);
            // The station scene is still loaded here and unloads within the next 3.2 s.
            Run(3.2f);

            Assert.False(StationLoaded);
            Assert.Equal(2, Quota.RemainingDays);
            Assert.True(Shown("OrderEndPanel"));
            Assert.Equal("25", TextOf("OrderRevenueText"));
            // The player killed outside is alive again after the return.
            Assert.False(Dead);
            Assert.Equal("Pull the lever", Lever.GetHint());

            // The next arrival fades the warp out from its full amount (the effect at 4 times it) in a second.
            Lever.Interact(Player);
            Run(3.5f);
            // The effect is sampled partway through its fade, so a range is checked rather than
            // one value.
            Assert.InRange(Find<VisualEffect>("Warp").GetFloat("WarpAmount"), 1.9f, 2.2f);
            Run(0.6f);
            Assert.False(Media.IsPlaying(Find<VisualEffect>("Warp")));
        }

        [Fact]
        public void EveryoneDyingAtTheStationReturnsTheShipAndASecondPullIsIgnored()
        {
            HostGame();
            Lever.Interact(Player);
            // The second pull in the same step is ignored, which the single lever clip confirms.
            Lever.Interact(Player);
            Run(4f);
            Assert.Equal(1, Plays("leverClip"));
            Assert.True(StationLoaded);

            // Killing every player at the station starts the return with no pull, and the lever
            // hint goes empty as in a normal flight.
            G.Get<IPlayersLiveController>().KillAll();
            Run(0.1f);
            Assert.Equal(string.Empty, Lever.GetHint());
            Run(8.5f);
            Assert.False(StationLoaded);
            Assert.Equal(2, Quota.RemainingDays);
            // The doors close exactly once, although the return began by death.
            Assert.Equal(1, Media.PlayedStates(Find<Animator>("Doors")).Count(s => s == "Close"));
            Assert.Equal("Pull the lever", Lever.GetHint());
        }

        [Fact]
        public void ShopBrowsesWithWrapAroundAndBuysByEachItemsRules()
        {
            HostGame();
            // The buy button's hint mirrors the terminal's status text, so both are checked
            // together.
            var hint = Find<ShopTerminalButton>("ShopBuyButton");
            Assert.Equal(("3D Printer", "3", "BUY"), (TextOf("ItemName"), TextOf("Tickets"), TextOf("BuyStatusText")));
            // Previous on the first item wraps to the last one, Screwdriver.
            Press(ShopButtonType.Previous);
            Assert.Equal("Screwdriver", TextOf("ItemName"));
            Press(ShopButtonType.Next);
            Assert.Equal("3D Printer", TextOf("ItemName"));

            Press(ShopButtonType.Next);
            Press(ShopButtonType.Next);
            Assert.Equal(("Battery", "Need a Printer", "Need a Printer"), (TextOf("ItemName"), TextOf("BuyStatusText"), hint.GetHint()));
            // The refused purchase keeps all 3 tickets and plays the first error sound.
            Press(ShopButtonType.Buy);
            Assert.Equal(3, Money.Tickets.CurrentValue);
            Assert.Equal(1, Plays("errorSound"));

            Press(ShopButtonType.Previous);
            Press(ShopButtonType.Previous);
            Assert.True(Shown("PrinterTarpaulin"));
            // Buying the printer takes 2 of the 3 tickets and hides its tarpaulin.
            Press(ShopButtonType.Buy);
            Assert.Equal(1, Money.Tickets.CurrentValue);
            Assert.False(Shown("PrinterTarpaulin"));
            Assert.Equal(("Already Unlocked", "Already Unlocked", "1"), (TextOf("BuyStatusText"), hint.GetHint(), TextOf("Tickets")));
            // Buying an unlocked item again is refused with the second error sound.
            Press(ShopButtonType.Buy);

            Press(ShopButtonType.Next);
            Assert.Equal(("Not enough tickets", "Not enough tickets"), (TextOf("BuyStatusText"), hint.GetHint()));
            // With 1 ticket the shredder is refused with the third error sound, and its tarpaulin
            // stays.
            Press(ShopButtonType.Buy);
            Assert.True(Shown("ShredderTarpaulin"));
            Money.AddTickets(1);
            Run(0.1f);
            Assert.Equal("Buy Shredder", hint.GetHint());
            // One more ticket makes 2, exactly the shredder's price, so the purchase leaves 0.
            Press(ShopButtonType.Buy);
            Assert.False(Shown("ShredderTarpaulin"));
            Assert.Equal(0, Money.Tickets.CurrentValue);
            Assert.Equal(3, Plays("errorSound"));
        }

        [Fact]
        public void BoughtItemsPrintOneAtATimeWithTheDoorOpenUntilThePrintIsGone()
        {
            HostGame();
            // 3 starting tickets plus 1 make 4; the printer takes 2 and each of the two batteries
            // 1, leaving 0.
            Money.AddTickets(1);
            Press(ShopButtonType.Buy);
            Press(ShopButtonType.Next);
            Press(ShopButtonType.Next);
            Press(ShopButtonType.Buy);
            Press(ShopButtonType.Buy);
            Assert.Equal(0, Money.Tickets.CurrentValue);
            var door = Find<Animator>("Door");
            // Items within 1 m of the printer's spawn point count as printed and not yet taken.
            WorldItem[] Printed() => Object.FindObjectsOfType<WorldItem>()
                .Where(w => (w.transform.position - World.PrinterSpawnPosition).magnitude < 1f).ToArray();

            Run(2f);
            Assert.Single(Printed());
            Assert.Equal(new[] { "ToOpen" }, Media.FiredTriggers(door));
            // Three seconds later there is still a single print and no close trigger, so the
            // second battery waits while the first is in the printer.
            Run(3f);
            Assert.Single(Printed());
            Assert.Equal(new[] { "ToOpen" }, Media.FiredTriggers(door));

            // Taking the print closes the door; within 2 s the queued battery prints and the door
            // opens again.
            Printed()[0].Interact(Player);
            Run(0.1f);
            Assert.Equal(new[] { "ToOpen", "ToClose" }, Media.FiredTriggers(door));
            Assert.Empty(Printed());
            Run(2f);
            Assert.Equal(World.Battery, Assert.Single(Printed()).ItemData);
            Assert.Equal("ToOpen", Media.FiredTriggers(door).Last());
        }

        [Fact]
        public void LockedShredderTakesNothingBoughtOnePaysForAnItemOnceAndTakesTheChargeOfALivingPlayer()
        {
            HostGame();
            var fish = Find<Animator>("Fish");
            var battery = Find<WorldItem>("Battery");
            var snail = Find<WorldItem>("BoomboxSnail");
            // Thrown at the locked shredder: the tarpaulin stops them, and the snail sticks to it.
            foreach (var item in new[] { battery, snail })
            {
                // Each item starts 2.5 m out and 0.7 m up, is thrown toward the shredder at 5 m/s,
                // and gets a second before the next.
                item.transform.position = World.ShredderPosition + new Vector3(0f, 0.7f, 2.5f);
                item.GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, 0f, -5f);
                Run(1f);
            }
            // Both items outlast the locked shredder; the null checks follow Unity's rule for
            // destroyed objects.
            Assert.True(battery != null && snail != null);
            Assert.True(ItemStateData.Deserialize<SnailData>(snail.State).IsStuck);
            Assert.Equal(0, Money.Money.CurrentValue);
            Press(ShopButtonType.Next);
            // Next from the printer reaches the shredder, which is bought with 2 of the 3 starting
            // tickets.
            Press(ShopButtonType.Buy);
            Assert.False(Shown("ShredderTarpaulin"));
            // An item with two colliders enters the shredder's trigger twice in one step.
            battery.gameObject.AddComponent<BoxCollider>();
            battery.transform.position = World.ShredderPosition;
            Run(0.5f);
            Assert.True(battery == null);
            // Both colliders entered, yet the shred pays 15 once and fires the fish trigger once.
            Assert.Equal(15, Money.Money.CurrentValue);
            Assert.Single(Media.FiredTriggers(fish));
            Assert.Equal(1, Plays("shredSound"));

            // Half a metre below the shredder puts the player inside, and a living player is
            // killed there.
            Player.transform.position = World.ShredderPosition + Vector3.down * 0.5f;
            Run(0.2f);
            Assert.True(Dead);
            Assert.Equal(2, Media.FiredTriggers(fish).Count);

            Player.transform.position = Vector3.zero;
            Run(0.2f);
            Player.transform.position = World.ShredderPosition + Vector3.down * 0.5f;
            Run(0.2f);
            // Moving the dead player out and back in fires nothing more and pays nothing.
            Assert.Equal(2, Media.FiredTriggers(fish).Count);
            Assert.Equal(15, Money.Money.CurrentValue);
        }

        [Fact]
        public void MetQuotaTurnsTheSurplusIntoTicketsAndMoneyAndSetsANewQuota()
        {
            HostGame();
            // Against the starting quota of 100, 230 leaves a surplus of 130.
            Money.AddMoney(230);
            PassDays(2);
            // Money is untouched until the last of the 3 days passes.
            Assert.Equal(230, Money.Money.CurrentValue);
            PassDays(1);

            // Surplus 130 at 50 dollars a ticket: 2 tickets, 30 back.
            Assert.Equal((30, 5), (Money.Money.CurrentValue, Money.Tickets.CurrentValue));
            // The quota number moves to 1, the quota to 200, and the days reset to 3.
            Assert.Equal((1, 200, 3), (Quota.QuotaNumber, Quota.CurrentQuota, Quota.RemainingDays));
            Assert.True(Shown("NewQuotaPanel"));
            Assert.Equal(("200$", "3"), (TextOf("QuotaText"), TextOf("DaysText")));
            Assert.False(Shown("Light"));
        }

        [Fact]
        public void SurplusBelowATicketComesBackAsMoneyAndAnExactQuotaLeavesNothing()
        {
            HostGame();
            Money.AddMoney(149);
            PassDays(3);
            // A quota of 100 from 149 leaves 49, under the 50 a ticket costs, so it all comes back
            // as money and tickets stay 3.
            Assert.Equal((49, 3, 200), (Money.Money.CurrentValue, Money.Tickets.CurrentValue, Quota.CurrentQuota));

            Money.AddMoney(151);
            PassDays(3);
            // 49 plus 151 is exactly the new quota of 200, so nothing is left and no ticket is
            // added.
            Assert.Equal((0, 3, 2), (Money.Money.CurrentValue, Money.Tickets.CurrentValue, Quota.QuotaNumber));
        }

        [Fact]
        public void MissedQuotaSoundsTheAlarmKillsEveryoneWipesTheSavesAndShowsTheLosePanel()
        {
            HostGame();
            // 60 is below the quota of 100, so the third passed day misses it.
            Money.AddMoney(60);
            ((MoneyService)Money).Save();
            Quota.Save();
            // This player save file is written by hand so its deletion can be checked along with
            // the service saves.
            File.WriteAllText(SavePath("player_42.json"), "{}");
            Assert.True(File.Exists(SavePath("money_save.json")) && File.Exists(SavePath("quota_save.json")));
            PassDays(3);

            Assert.True(Shown("Light"));
            Assert.True(Shown("PaymentOverduePanel"));
            Assert.Equal(0, Money.Money.CurrentValue);
            // Money is cleared at once, while death follows within 2 s and the save files are gone
            // by then.
            Assert.False(Dead);
            Run(2f);
            Assert.True(Dead);
            Assert.False(File.Exists(SavePath("quota_save.json")));
            Assert.False(File.Exists(SavePath("money_save.json")));
            Assert.False(File.Exists(SavePath("player_42.json")));
            // The lose panel appears only after a further 2 s.
            Assert.False(Shown("LosePanelPanel"));
            Run(2f);
            Assert.True(Shown("LosePanelPanel"));

            // Leaving writes neither the quota, the money nor the player's save again.
            Media.Click("LoseLeaveButton");
            Run(1f);
            Assert.False(NetworkServer.active);
            Assert.False(File.Exists(SavePath("quota_save.json")));
            Assert.False(File.Exists(SavePath("money_save.json")));
            Assert.Empty(Directory.GetFiles(SavePath(""), "player_*"));
        }

        [Fact]
        public void ProgressSurvivesAHostRestartAndTheFirstStartNeedsNoFiles()
        {
            // A blank unlock save, as an interrupted write leaves, reads as no unlocks.
            Directory.CreateDirectory(SavePath(""));
            File.WriteAllText(SavePath("ship_unlocks_save.json"), "");
            HostGame();
            // The missing ship save gives only a warning, and no error or exception line may
            // appear, including from the blank unlock file.
            Assert.Contains(Log, l => l.StartsWith("Warning") && l.Contains("[Ship] Save file doesn't exist"));
            Assert.DoesNotContain(Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
            // A fresh start holds 0 money, 3 tickets, a quota of 100 and 3 days.
            Assert.Equal((0, 3), (Money.Money.CurrentValue, Money.Tickets.CurrentValue));
            Assert.Equal((100, 3), (Quota.CurrentQuota, Quota.RemainingDays));
            Assert.True(Shown("PrinterTarpaulin"));

            Money.AddMoney(40);
            // Buy on the first item takes the printer and leaves 1 ticket, and the passed day
            // leaves 2 days.
            Press(ShopButtonType.Buy);
            PassDays(1);
            G.Get<ILobby>().LeaveLobby();
            Run(1f);

            HostFromMenu();
            Assert.Equal((40, 1), (Money.Money.CurrentValue, Money.Tickets.CurrentValue));
            Assert.Equal(2, Quota.RemainingDays);
            // The ship's quota monitor shows the restored quota and days.
            Assert.Equal(("100$", "2"), (TextOf("QuotaText"), TextOf("DaysText")));
            Assert.True(G.Get<IUnlocksService>().IsUnlocked(World.PrinterUnlock.Id));
            Assert.False(Shown("PrinterTarpaulin"));
            // The scene's items were aboard: each comes back on its shelf (the shop shelf stands at x = -6, z = -8).
            var shelved = Object.FindObjectsOfType<WorldItem>().Where(w => w.transform.position.x == -6f).ToList();
            Assert.Equal(World.Items.Count, shelved.Count);
            Assert.Contains(shelved, w => w.ItemData == World.Battery && w.transform.position.z == -8f);
        }

        [Fact]
        public void SavedItemsFillTheirShelvesInOrderAndOnesWithoutAPointAreNotSpawned()
        {
            // Nine batteries saved: the shop shelf holds two, the shelf for any item six.
            // An item the database no longer has is skipped; the rest still come back.
            var data = new ShipData { Items = { new SaveItemData { Id = 1, Data = new byte[0] } } };
            for (int i = 0; i < 9; i++)
                data.Items.Add(new SaveItemData { Id = Animator.StringToHash("Battery"), Data = System.Text.Encoding.UTF8.GetBytes("{}") });
            Directory.CreateDirectory(Path.Combine(DataPath, "Saves"));
            File.WriteAllText(SavePath("ship_save.json"), JsonUtility.ToJson(data));
            HostGame();

            var shelved = Object.FindObjectsOfType<WorldItem>().Where(w => w.ItemData == World.Battery && w.transform.position.x == -6f)
                .Select(w => w.transform.position.z).OrderBy(z => z).ToList();
            // Two batteries sit on the shop shelf at z -8 and -7.4 and six on the other from 5 to
            // 8 in steps of 0.6, eight of nine. Rounding absorbs float error in the stepped
            // positions.
            Assert.Equal(new[] { -8f, -7.4f, 5f, 5.6f, 6.2f, 6.8f, 7.4f, 8f }, shelved.Select(z => (float)System.Math.Round(z, 1)));
            // The ninth battery finds no free point and logs one spawn failure, and the unknown id
            // 1 logs one database miss.
            Assert.Single(Log, l => l.Contains("Cannot spawn prefab"));
            Assert.Single(Log, l => l.Contains("Not found item in item database"));
        }

        [Fact]
        public void EachQuotaAddsTheFirstQuotaTimesTheTruncatedCurve()
        {
            var config = Assets.Create<QuotasConfig>();
            Assets.Set(config, "FirstQuota", 100);
            Assets.Set(config, "MultiplierProgression", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(2f, 2.5f)));
            // The expected values match adding 100 times the truncated curve at the previous
            // index: 100, then 100 + 0 (0.5), then 100 + 100 (1.5) = 200, then 200 + 200 (2.5) =
            // 400.
            Assert.Equal(new[] { 100, 100, 200, 400 }, Enumerable.Range(0, 4).Select(config.GetQuota));
        }
    }
}
