/*
 * Exercises the local player's movement, looking, emotes, charge and death, spectating, saving and
 * voice through simulated keys, mouse moves, microphone samples and elapsed time. The properties
 * re-read the current player and its parts on every use, so they stay valid after the player is
 * rebuilt or a scene loads. Join adds a remote player at a given position and gives it 0.1 s to
 * settle; the death, spectating and voice tests use it to have someone else alive or speaking. The
 * first tests follow whole features, and the later ones pin single rules those features rely on,
 * such as the look acceleration curve, the charge floor and the once-only save load.
 */
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Core.Enemy.CrawlerEnemy;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Movement.States;
using Game.Infrastructure.Core.Player.Voice;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Space;
using Game.Infrastructure.Core.Space.SpaceStation.Generation;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Core.UI.Player;
using Game.Infrastructure.Core.UI.Player.Inventory;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Steamworks;
using MetaVoiceChat.Input.Mic;
using Mirror;
using StandIn;
using UnityEngine;
using Xunit;
using Locator = Game.Infrastructure.Injection.ServiceLocator.G;

namespace Game.Tests
{
    public class PlayerTests : EngineTest
    {
        private static SteamPlayer Player => SteamPlayer.Instance;
        private static PlayerMovementContext Context => Player.GetComponent<PlayerMovement>().Context;
        private static Animator Body => Player.transform.Find("Model").GetComponent<Animator>();
        private static Transform Cam => Player.transform.Find("PlayerCamera");
        private static IPlayersLiveController Live => Locator.Get<IPlayersLiveController>();
        private static GameNetworkManager Manager => (GameNetworkManager)NetworkManager.singleton;

        private static void Press(string key) => Input.Press("<Keyboard>/" + key);
        private static void Release(string key) => Input.Release("<Keyboard>/" + key);
        /// <summary>
        /// Single throws unless exactly one object of the type exists, inactive ones included, so a
        /// duplicated HUD or view fails the test.
        /// </summary>
        private static T Find<T>() where T : Object => Object.FindObjectsOfType<T>(true).Single();
        /// <summary>
        /// Checks the log for any line starting with Error or Exception.
        /// </summary>
        private void NoErrors() => Assert.DoesNotContain(Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));

        private static void Hold(string key, float seconds)
        {
            Press(key);
            Run(seconds);
            // One more frame runs after the release so it is handled before the next step. With
            // seconds set to Frame, the key is down for a single frame.
            Release(key);
            Run(Frame);
        }

        private static SteamPlayer Join(Vector3 position)
        {
            // The new player is moved after it spawns, and 0.1 s lets its position and its
            // registration as a living player settle.
            var player = Network.AddRemotePlayer().identity.GetComponent<SteamPlayer>();
            player.transform.position = position;
            Run(0.1f);
            return player;
        }

        /// <summary>
        /// Counts only plays started at or after since, from sources with the given name under the
        /// local player's root, so a remote player's sounds are never counted.
        /// </summary>
        private static int PlaysFrom(string source, float since) =>
            Media.AudioPlays.Count(p => p.Time >= since && p.Source.name == source && p.Source.transform.root == Player.transform);

        // ---- one test a job, from the start ----

        [Fact]
        public void Moving_WalkRunJumpCrouch_DriveAnimatorAndSteps()
        {
            HostGame();
            float start = Time.time, z = Player.transform.position.z;

            // Walking for 1 s moves the player about 3 m forward and sets Speed to 3. In that
            // second, two suit noises and two footsteps play.
            Press("w");
            Run(1f);
            Assert.IsType<WalkingState>(Context.CurrentState);
            Assert.InRange(Player.transform.position.z - z, 2.8f, 3.2f);
            Assert.Equal(3f, Body.GetFloat("Speed"), 2);
            Assert.True(Body.GetFloat("MoveZ") > 2.5f);
            Assert.Equal(2, PlaysFrom("SuitNoise", start));
            Assert.Equal(2, PlaysFrom("LeftFoot", start) + PlaysFrom("RightFoot", start));

            // Shift switches to running at speed 6, and the footsteps speed up: two in 0.6 s,
            // against two per second when walking.
            Press("leftShift");
            Run(0.3f);
            Assert.IsType<RunningState>(Context.CurrentState);
            Assert.Equal(6f, Body.GetFloat("Speed"), 2);
            float running = Time.time;
            Run(0.6f);
            Assert.Equal(2, PlaysFrom("LeftFoot", running) + PlaysFrom("RightFoot", running));
            Release("leftShift");
            Release("w");
            // Strafing right sets MoveX above 1, and 0.2 s after the key is released the player is
            // idle again.
            Hold("d", 0.3f);
            Assert.True(Body.GetFloat("MoveX") > 1f);
            Run(0.2f);
            Assert.IsType<IdleState>(Context.CurrentState);

            // One frame of space is enough to enter JumpingState, fire the Jump trigger and leave
            // the ground moving upward. The player lands within 1.5 s.
            Hold("space", Frame);
            Assert.IsType<JumpingState>(Context.CurrentState);
            Assert.Contains("Jump", Media.FiredTriggers(Body));
            Assert.False(Body.GetBool("IsGrounded"));
            Assert.True(Body.GetFloat("VerticalSpeed") > 0f);
            Run(1.5f);
            Assert.True(Body.GetBool("IsGrounded"));

            // Holding ctrl crouches and sets IsCrouching, and releasing it clears the flag.
            Press("leftCtrl");
            Run(0.2f);
            Assert.IsType<CrouchState>(Context.CurrentState);
            Assert.True(Body.GetBool("IsCrouching"));
            Release("leftCtrl");
            Run(0.2f);
            Assert.False(Body.GetBool("IsCrouching"));

            // Out of the ship's gravity zone the player floats; back inside it stands again.
            var inside = Player.transform.position;
            // (60, 0, 60) lies outside the ship's gravity zone.
            Player.GetComponent<PlayerMovement>().TargetTeleport(new Vector3(60f, 0f, 60f));
            Run(0.2f);
            Assert.IsType<ZeroGravityState>(Context.CurrentState);
            Assert.True(Body.GetBool("IsZeroGravity"));
            Player.GetComponent<PlayerMovement>().TargetTeleport(inside);
            Run(0.2f);
            Assert.IsType<IdleState>(Context.CurrentState);
            Assert.False(Body.GetBool("IsZeroGravity"));
            NoErrors();
        }

        [Fact]
        public void Looking_MouseTurnsBodyAndCamera_BySavedSettings()
        {
            // A separate SettingsService writes the file before the game boots, so the host reads
            // sensitivity 20 and FOV 90 from disk.
            var saved = new SettingsService();
            saved.Input.Sensitivity.Value = 20f;
            saved.Graphics.FOV.Value = 90f;
            saved.Save();
            HostGame();
            Assert.Equal(90f, Cam.GetComponent<Camera>().fieldOfView);

            // With sensitivity 20, a move of (100, 50) turns the body 20° in yaw and pitches the
            // camera to -10°. Yaw goes to the body and pitch to the camera.
            Input.MoveMouse(new Vector2(100f, 50f));
            Run(Frame);
            Assert.Equal(20f, Player.transform.eulerAngles.y, 2);
            Assert.Equal(-10f, Mathf.DeltaAngle(0f, Cam.localEulerAngles.x), 2);

            // A FOV change reaches the camera at once, with no frame run.
            Locator.Get<ISettingsService>().Graphics.FOV.Value = 60f;
            Assert.Equal(60f, Cam.GetComponent<Camera>().fieldOfView);
        }

        [Fact]
        public void Emotions_KeysPlayTriggers_LayerWeightRisesHoldsFalls()
        {
            HostGame();
            // Key 5 fires ToCrazy, and emote layer 1 starts to blend in: it is part way after one
            // frame and at full weight by 0.3 s.
            Hold("5", Frame);
            Assert.Equal(new[] { "ToCrazy" }, Media.FiredTriggers(Body));
            Assert.InRange(Body.GetLayerWeight(1), 0.01f, 0.99f);
            Run(0.3f);
            Assert.Equal(1f, Body.GetLayerWeight(1));
            // The layer stays at full weight until at least 2.8 s after the key. It is part way
            // down at 3.3 s and back to zero by 3.6 s.
            Run(2.5f);
            Assert.Equal(1f, Body.GetLayerWeight(1));
            Run(0.5f);
            Assert.InRange(Body.GetLayerWeight(1), 0.01f, 0.99f);
            Run(0.3f);
            Assert.Equal(0f, Body.GetLayerWeight(1));

            // Keys 6 and 7 fire ToSleepy and ToScared, and FiredTriggers lists every trigger fired
            // so far, in order.
            Hold("6", Frame);
            Hold("7", Frame);
            Assert.Equal(new[] { "ToCrazy", "ToSleepy", "ToScared" }, Media.FiredTriggers(Body));
        }

        [Fact]
        public void ChargeAndDeath_HudShowsCharge_DeadSpectatesTheLiving()
        {
            HostGame();
            var other = Join(new Vector3(2f, 0f, 1f));
            var hud = Find<PlayerHUD>();
            int allDead = 0;
            // Counts AllDead raises, so the test can show the event waits for the last death.
            Live.AllDead += () => allDead++;

            // From a full charge of 100, a drop of 25 shows as 75% in the text and as a 0.75 fill
            // on the bar.
            Player.GetComponent<PlayerCharge>().DecreaseCharge(25f);
            Run(Frame);
            Assert.Equal("75%", hud.transform.Find("HealthText").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal(0.75f, hud.transform.Find("HealthFill").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);

            // Dying hides the HUD and both item views, disables movement and moves the camera 1.6
            // m above the living player's origin. AllDead has not fired, because one player still
            // lives.
            Live.KillPlayer(Player);
            Run(0.1f);
            Assert.True(Player.GetComponent<PlayerCharge>().IsDead);
            Assert.False(hud.gameObject.activeSelf);
            Assert.False(Find<InventoryView>().gameObject.activeSelf);
            Assert.False(Find<ThrowItemView>().gameObject.activeSelf);
            Assert.False(Player.GetComponent<PlayerMovement>().enabled);
            Assert.Equal(other.transform.TransformPoint(new Vector3(0f, 1.6f, 0f)), Cam.position);
            Assert.Equal(0, allDead);

            // Once the last living player dies, AllDead fires once and the camera moves to the
            // ship's view.
            Live.KillPlayer(other);
            Run(0.1f);
            Assert.Equal(1, allDead);
            Assert.Equal(Locator.Get<IGameLocalPlayersService>().ShipView.position, Cam.position);
        }

        [Fact]
        public void PlayerSaves_InventoryWrittenOnHostStop_RestoredOnReturn()
        {
            HostGame();
            // Picks the first entry in the database that is not null and whose Id is not 0.
            int battery = Example.World.ItemsDatabase.Items.First(i => i != null && i.Id != 0).Id;
            // The item's serialized default state is stored with it and must come back unchanged.
            var state = new ItemStateData().Serialize();
            Player.GetComponent<PlayerInventory>().AddItem(battery, state);
            // Leaving the lobby stops the host, which writes the player's file, named by Steam id,
            // under Saves.
            Locator.Get<ILobby>().LeaveLobby();
            Run(1f);
            Assert.True(File.Exists(Path.Combine(DataPath, "Saves", $"player_{Steam.SteamId}.json")));

            // Hosting again from the menu restores slot 0 with the same id and state.
            HostFromMenu();
            var slot = Player.GetComponent<PlayerInventory>().Slots[0];
            Assert.Equal(battery, slot.Id);
            Assert.Equal(state, slot.State);
            // The inventory view shows the restored item's icon.
            var icon = Object.FindObjectsOfType<UnityEngine.UI.Image>(true).First(i => i.name == "Icon" && i.transform.parent.name == "Slot1");
            Assert.Same(Example.World.ItemsDatabase.Items.First(i => i.Id == battery).Icon, icon.sprite);
            NoErrors();
        }

        [Fact]
        public void Voice_PushToTalkVolumeAndDeviceFromSettings()
        {
            Media.MicrophoneDevices.Add("Headset");
            HostGame();
            var mic = Player.GetComponent<VcMicAudioInput>();
            var settings = Locator.Get<ISettingsService>().Audio;
            // With push-to-talk off, the microphone records all the time.
            Assert.True(mic.IsRecording);

            // Turning push-to-talk on stops recording at once, and after that V records only while
            // it is held.
            settings.PushToTalk.Value = true;
            Assert.False(mic.IsRecording);
            Press("v");
            Run(Frame);
            Assert.True(mic.IsRecording);
            Release("v");
            Run(Frame);
            Assert.False(mic.IsRecording);

            // Device index 1 selects Headset, the entry after the default microphone.
            settings.InputDevice.Value = 1;
            Assert.Equal("Headset", mic.SelectedDevice);
            settings.InputVolume.Value = 1.5f;
            settings.PushToTalk.Value = false;
            // An 800-sample ramp, 0, 0.001 up to 0.799, is fed in, and the frame sent out equals
            // it scaled by the input volume of 1.5.
            var frame = Enumerable.Range(0, 800).Select(i => i / 1000f).ToArray();
            Media.FeedMicrophone("Headset", frame);
            Run(Frame);
            Assert.Equal(frame.Select(s => s * 1.5f), Media.LastVoiceFrame(Player.netIdentity));

            // A crawler leaping on the player (during a frame, as its attack does) covers the mouth
            // until a teammate removes it.
            var voice = Player.transform.Find("Voice").GetComponent<AudioSource>();
            // The remote-facing voice source plays at the default chat volume of 0.5.
            Assert.Equal(0.5f, voice.volume, 3);
            var crawler = Object.Instantiate(Example.World.CrawlerPrefab, new Vector3(1f, 0f, 1f), Quaternion.identity);
            NetworkServer.Spawn(crawler);
            // attack is declared as null before it is assigned so the lambda can unsubscribe
            // itself, which makes the attack run on a single AfterUpdate only.
            System.Action attack = null;
            attack = () => { Engine.AfterUpdate -= attack; crawler.GetComponent<CrawlerEnemy>().ExecuteAttackAndDestroy(Player.netIdentity); };
            Engine.AfterUpdate += attack;
            Run(0.5f);
            // While the crawler is attached, the voice drops to 0.3 of the chat volume: 0.15 at a
            // chat volume of 0.5, and 0.3 at a chat volume of 1.
            Assert.Equal(0.15f, voice.volume, 3);
            settings.VoiceChatVolume.Value = 1f;
            Assert.Equal(0.3f, voice.volume, 3);
            // Interacting with the attached crawler removes it, and the voice goes back to the
            // full chat volume of 1.
            Find<AttachedCrawlerEnemy>().Interact(Player);
            Run(0.1f);
            Assert.Equal(1f, voice.volume, 3);
            NoErrors();
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void Look_AccelerationScalesFastMoves_PitchClamped_NoLookWithFreeCursor()
        {
            HostGame();
            // With acceleration 2, a move of 10 turns the body 10°, but a move of 20 turns it a
            // further 40° (50° in all): four times as far, not twice.
            Locator.Get<ISettingsService>().Input.MouseAcceleration.Value = 2f;
            Input.MoveMouse(new Vector2(10f, 0f));
            Run(Frame);
            Assert.Equal(10f, Player.transform.eulerAngles.y, 2);
            Input.MoveMouse(new Vector2(20f, 0f));
            Run(Frame);
            Assert.Equal(50f, Player.transform.eulerAngles.y, 2);

            // With acceleration back at 1, a huge downward move only pitches the camera to 85°, so
            // pitch is clamped.
            Locator.Get<ISettingsService>().Input.MouseAcceleration.Value = 1f;
            Input.MoveMouse(new Vector2(0f, -10000f));
            Run(Frame);
            Assert.Equal(85f, Cam.localEulerAngles.x, 2);

            // Once escape frees the cursor, mouse moves stop turning the player, and yaw stays at
            // 50°.
            Hold("escape", Frame);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Input.MoveMouse(new Vector2(100f, 100f));
            Run(Frame);
            Assert.Equal(50f, Player.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void Movement_CrouchBlocksJump_DeadPlayerStaysPut()
        {
            HostGame();
            // A jump pressed while crouching leaves the player in CrouchState.
            Press("leftCtrl");
            Run(0.1f);
            Hold("space", Frame);
            Assert.IsType<CrouchState>(Context.CurrentState);
            Release("leftCtrl");
            Run(0.1f);

            // A dead player does not move and stays in IdleState while W is held.
            Live.KillPlayer(Player);
            Run(0.1f);
            var position = Player.transform.position;
            Hold("w", 0.5f);
            Assert.Equal(position, Player.transform.position);
            Assert.IsType<IdleState>(Context.CurrentState);
        }

        [Fact]
        public void Gravity_AZoneOfAnUnpoweredStationRoomGivesNone()
        {
            HostGame();
            // Starting the game and waiting 3 s loads the station, and the first room found is
            // checked to be unpowered.
            Manager.StartGame().Forget();
            Run(3f);
            var room = Object.FindObjectsOfType<SpaceStationRoom>().First();
            Assert.False(room.IsPowered.CurrentValue);
            // A point 1 m above the room's origin is inside a GravityZone collider, yet
            // teleporting there gives zero gravity because the room has no power.
            var point = room.transform.TransformPoint(new Vector3(0f, 1f, 0f));
            Assert.Contains(Physics.OverlapSphere(point, 0.1f), c => c.GetComponent<GravityZone>() != null);
            Player.GetComponent<PlayerMovement>().TargetTeleport(point);
            Run(Frame);
            Assert.IsType<ZeroGravityState>(Context.CurrentState);
            // Stepped in from the ship's floor, the player floats at its height: the ground stick stays behind.
            float y = Player.transform.position.y;
            // Half a second later the height is the same to three decimals.
            Run(0.5f);
            Assert.Equal(y, Player.transform.position.y, 3);
        }

        [Fact]
        public void Spectating_CyclesLivingPlayersByNetId_BothWays()
        {
            HostGame();
            var first = Join(new Vector3(3f, 0f, 0f));
            var second = Join(new Vector3(-3f, 0f, 0f));
            // The dead host spectates the first joined player. Right arrow goes to the next player
            // and wraps around, and left arrow goes back.
            Live.KillPlayer(Player);
            Run(0.1f);
            Assert.Equal(first.transform.position.x, Cam.position.x, 3);

            Hold("rightArrow", Frame);
            Assert.Equal(second.transform.position.x, Cam.position.x, 3);
            Hold("rightArrow", Frame);
            Assert.Equal(first.transform.position.x, Cam.position.x, 3);
            Hold("leftArrow", Frame);
            Assert.Equal(second.transform.position.x, Cam.position.x, 3);

            // A spectated player who dies or leaves drops out of the cycle; then the ship's view.
            Live.KillPlayer(second);
            Run(0.1f);
            Assert.Equal(first.transform.position.x, Cam.position.x, 3);
            // Removing the connection of the last living player leaves no one to watch, so the
            // camera moves to the ship's view.
            Network.RemoveRemotePlayer(first.connectionToClient);
            Run(0.1f);
            Assert.Equal(Locator.Get<IGameLocalPlayersService>().ShipView.position, Cam.position);
            NoErrors();
        }

        [Fact]
        public void Charge_FlooredAtZero_DiesOnce_AllDeadOnlyOnTheLastDeath()
        {
            HostGame();
            var other = Join(new Vector3(2f, 0f, 0f));
            var charge = Player.GetComponent<PlayerCharge>();
            int died = 0, allDead = 0;
            // The handler is kept in a variable so it can be removed from the static event at the
            // end. Otherwise it would go on counting deaths in later tests.
            System.Action<PlayerCharge> onDied = c => died++;
            PlayerCharge.ServerDied += onDied;
            Live.AllDead += () => allDead++;

            // A negative drop does not raise the charge above 100.
            charge.DecreaseCharge(-10f);
            Assert.Equal(100f, charge.Charge);
            // Two drops of 60 floor the charge at 0, not -20. A further drop and a kill at zero
            // still count as a single death.
            charge.DecreaseCharge(60f);
            charge.DecreaseCharge(60f);
            Assert.Equal(0f, charge.Charge);
            charge.DecreaseCharge(10f);
            Live.KillPlayer(Player);
            Assert.Equal((1, 0), (died, allDead));

            // The first KillAll kills the other player, the second death, and raises AllDead. The
            // repeated call adds nothing to either count.
            Live.KillAll();
            Live.KillAll();
            PlayerCharge.ServerDied -= onDied;
            Assert.Equal((2, 1), (died, allDead));
            Assert.True(other.GetComponent<PlayerCharge>().IsDead);
        }

        [Fact]
        public void Revive_AllDeadOutside_ShipReturns_DeadBackAtTheShipAlive()
        {
            HostGame();
            Manager.StartGame().Forget();
            Run(0.5f);
            // The player is moved to (40, 0, 40), away from the ship, before dying, so every
            // player is dead outside.
            Player.GetComponent<PlayerMovement>().TargetTeleport(new Vector3(40f, 0f, 40f));
            Run(0.2f);
            Live.KillPlayer(Player);
            Run(0.2f);
            // Just after the death the game is still running and the station ambient has played.
            Assert.True(Manager.GameStarted);
            Assert.Contains(Media.AudioPlays, p => p.Clip.name == "StationAmbient");
            var hud = Find<PlayerHUD>();
            Assert.False(hud.gameObject.activeSelf);

            // Within 10 s the game stops, and the player is alive again at full charge near (0,
            // 0.05, 0). The HUD and movement are back, and the camera is again 1.6 m up.
            Run(10f);
            Assert.False(Manager.GameStarted);
            Assert.False(Player.GetComponent<PlayerCharge>().IsDead);
            Assert.Equal(100f, Player.GetComponent<PlayerCharge>().Charge);
            Assert.True(Vector3.Distance(Player.transform.position, new Vector3(0f, 0.05f, 0f)) < 0.2f);
            Assert.True(hud.gameObject.activeSelf);
            Assert.True(Player.GetComponent<PlayerMovement>().enabled);
            Assert.Equal(new Vector3(0f, 1.6f, 0f), Cam.localPosition);
            NoErrors();
        }

        [Fact]
        public void Saves_FirstStartEmpty_LoadRunsOncePerPlayer()
        {
            HostGame();
            var inventory = Player.GetComponent<PlayerInventory>();
            // On a first start with no save file, every slot is empty.
            Assert.All(inventory.Slots, s => Assert.True(s.IsEmpty));

            int id = Example.World.ItemsDatabase.Items.First(i => i != null && i.Id != 0).Id;
            var dir = Path.Combine(DataPath, "Saves");
            Directory.CreateDirectory(dir);
            // The file puts one item in slot 0, and it is written after the player has already
            // loaded once.
            File.WriteAllText(Path.Combine(dir, $"player_{Steam.SteamId}.json"),
                "{\"SteamId\":\"" + Steam.SteamId + "\",\"InventorySlots\":[{\"Id\":" + id + "}]}");
            // A second Load leaves slot 0 empty, so loading runs only once per player.
            Player.GetComponent<PlayerSaves>().Load();
            Assert.True(inventory.Slots[0].IsEmpty);
        }

        [Fact]
        public void Voice_ARemotePlayersVoicePlaysOnItsVoiceSource_JawOpensWhileItSpeaks()
        {
            HostGame();
            var other = Join(new Vector3(2f, 0f, 1f));
            var voice = other.transform.Find("Voice").GetComponent<AudioSource>();
            var jaw = other.transform.Find("Model/Jaw");
            // 24000 samples of a sine wave with amplitude 0.5 are fed as the remote player's
            // microphone.
            var speech = Enumerable.Range(0, 24000).Select(i => 0.5f * Mathf.Sin(i * 0.05f)).ToArray();
            Media.FeedMicrophone(Media.DefaultMicrophone, speech, other.connectionToClient.connectionId);
            Run(0.25f);
            var output = new float[256];
            // After 0.25 s the output ends at sample 12000, which means 12000 samples play in 0.25
            // s, or 48000 a second.
            voice.GetOutputData(output, 0);
            // The last samples played, at the voice chat volume (0.5).
            Assert.Equal(speech.Skip(12000 - 256).Take(256).Select(s => s * 0.5f), output);
            // While the speech plays, the jaw opens to 24–25°. 0.75 s later it has closed to under
            // 0.1°, past the 0.5 s the 24000 samples last at that rate.
            Assert.InRange(jaw.localEulerAngles.x, 24f, 25f);
            Run(0.75f);
            Assert.InRange(jaw.localEulerAngles.x, 0f, 0.1f);
        }
    }
}
