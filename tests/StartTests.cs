/*
 * Drives the game from boot through hosting, the lobby and the Game scene, and checks the scenes,
 * the services that can be fetched, UI text, audio plays, log lines and save files. The helpers at
 * the top do not keep their own state. They read global state each time they are used: the active
 * scene, Mirror's network manager singleton, and scene objects found by name. Tests that need a
 * second start call Engine.Reset and host again, which checks that files written by one start are
 * read back by the next.
 */
using System.IO;
using System.Linq;
using Example;
using Game.Infrastructure.Core.Input;
using Game.Infrastructure.Core.Items.RepairableItems.Ventilation;
using Game.Infrastructure.Core.Lobby;
using Game.Infrastructure.Core.Lobby.SkinCustomization;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Core.Services.Unlock;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Networks.Messages;
using Game.Infrastructure.Steamworks;
using Mirror;
using StandIn;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>
        /// This is read again on every use, so an assertion sees the scene as it is after the Run
        /// calls before it.
        /// </summary>
        private static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// The cast throws InvalidCastException if the singleton is not a GameNetworkManager.
        /// </summary>
        private static GameNetworkManager Manager => (GameNetworkManager)NetworkManager.singleton;
        /// <summary>
        /// The true argument includes inactive objects, so tests can assert activeSelf on hidden
        /// ones. First throws when no object has the name, and with duplicate names it returns
        /// whichever Unity lists first.
        /// </summary>
        private static GameObject Find(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;
        /// <summary>
        /// Only active TMP_Text objects are listed, in Unity's object order, which is why the
        /// two-player check sorts the entries before comparing.
        /// </summary>
        private static string[] Entries() =>
            Object.FindObjectsOfType<TMP_Text>().Where(t => t.name.StartsWith("PlayerEntry")).Select(t => t.text).ToArray();
        /// <summary>
        /// SavePath("") gives the Saves folder itself, which the quit test uses to list every save
        /// file.
        /// </summary>
        private string SavePath(string file) => Path.Combine(DataPath, "Saves", file);

        /// <summary>
        /// Waits one second after loading so the main menu is up before the click, then one second
        /// more for hosting and the Lobby scene load.
        /// </summary>
        private static void Host()
        {
            World.Load();
            Run(1f);
            Media.Click("HostButton");
            Run(1f);
        }

        [Fact]
        public void BootInstallsProjectServicesAndOpensTheMainMenuWithItsMusic()
        {
            World.Load();
            Run(1f);

            // Boot ends in MainMenu with the five listed services fetchable as non-null.
            Assert.Equal("MainMenu", Scene);
            Assert.All(new object[] { G.Get<ISkinCustomizationService>(), G.Get<ILobby>(), G.Get<IInputSystem>(),
                G.Get<ISettingsService>(), G.Get<IAudioService>() }, Assert.NotNull);
            Assert.True(Cursor.visible);
            // Single also fails if any other sound played during boot.
            var music = Media.AudioPlays.Single();
            Assert.Same(World.MainMenuMusic, music.Clip);
            Assert.True(music.Source.loop && music.Source.isPlaying);
            // The expected volume is the product 0.5 × 0.25 = 0.125, compared to three decimal
            // places.
            Assert.Equal(0.5f * 0.25f, music.Volume, 3);
        }

        [Fact]
        public void HostButtonHostsAFriendsOnlyLobbyAndTheLobbyListsThePlayer()
        {
            Host();

            // Single also checks that hosting created exactly one lobby.
            Assert.Equal(ELobbyType.k_ELobbyTypeFriendsOnly, Steam.Lobbies.Values.Single().Type);
            Assert.True(NetworkServer.active && NetworkClient.active);
            Assert.Equal("Lobby", Scene);
            // Each entry reads "Name - Not ready" until the player readies up.
            Assert.Equal(new[] { "Player - Not ready" }, Entries());
            var data = G.Get<ILobbyPlayersService>().GetConnectedPlayers().Single();
            Assert.Equal(Steam.SteamId, data.Id);

            // A tenth of a second is enough for both the entry text and the service's IsReady flag
            // to change.
            Media.Click("ReadyButton");
            Run(0.1f);
            Assert.Equal(new[] { "Player - Ready" }, Entries());
            Assert.True(G.Get<ILobbyPlayersService>().GetConnectedPlayers().Single().IsReady);
        }

        [Fact]
        public void LeavingPlayerIsRemovedFromTheLobbyList()
        {
            Host();
            // A second player's registration, as its own LobbyPlayer would send it.
            var second = Network.AddRemotePlayer();
            // This private field is set to 7 so that the connection and the lobby data registered
            // next share one id.
            Assets.Set(second.identity.GetComponent<LobbyPlayer>(), "_playerId", 7UL);
            var service = G.Get<ILobbyPlayersService>();
            service.RegisterPlayer(new LobbyPlayerData { Id = 7, Name = "Second" });
            // Registering id 7 a second time adds no row: the list below still has one entry for
            // id 7, and it keeps the first name, "Second".
            service.RegisterPlayer(new LobbyPlayerData { Id = 7, Name = "Again" });
            Run(0.1f);
            Assert.Equal(new[] { "Player - Not ready", "Second - Not ready" }, Entries().OrderBy(e => e));

            Network.RemoveRemotePlayer(second);
            // Once the connection is gone, an update for id 7 finds no player, so the service only
            // logs "No player with id 7".
            service.UpdatePlayerData(new LobbyPlayerData { Id = 7, Name = "Gone" });
            Run(0.1f);
            Assert.Equal(new[] { "Player - Not ready" }, Entries());
            Assert.Contains(Log, l => l.Contains("No player with id 7"));
        }

        [Fact]
        public void SkinChoicesAreSavedAndShownAgainOnTheNextStart()
        {
            Host();
            // A first start with no save shows the first head.
            Assert.True(Find("Head0").activeSelf);
            // The head stops at the last of its three choices.
            foreach (var button in new[] { "HeadNext", "HeadNext", "HeadNext", "HeadPrev", "HeadColorNext", "HeadColorNext", "BodyColorNext" })
                Media.Click(button + "Button");
            // Pressing Start is what writes skin_save.json.
            Media.Click("StartButton");
            Run(1f);

            var saved = JsonUtility.FromJson<SkinData>(File.ReadAllText(SavePath("skin_save.json")));
            Assert.Equal((1, 2, 1), (saved.Head, saved.HeadColor, saved.BodyColorMain));

            // A reset followed by a second host acts as the next start. The saved indices decide
            // which Head, HeadColor and BodyColor objects are active.
            Engine.Reset();
            Host();
            Assert.True(Find("Head1").activeSelf && Find("HeadColor2").activeSelf && Find("BodyColor1").activeSelf);
            Assert.False(Find("Head0").activeSelf || Find("BodyColor0").activeSelf);

            // Colour 3 is the last of the atlas' first row; the next head shows it too.
            Media.Click("HeadColorNextButton");
            Media.Click("HeadNextButton");
            // _BaseMap_ST packs tiling in x and y and offset in z and w, so tiling stays at 1 and
            // only the offset moves to (0.75, 0.25).
            Assert.Equal(new Vector4(1f, 1f, 0.75f, 0.25f), Media.BlockVector(Find("Head2").GetComponent<Renderer>(), "_BaseMap_ST"));
        }

        [Fact]
        public void StartLoadsTheGameWithItsServicesAndAPlayerForEachConnection()
        {
            Host();
            // A remote connection made in the lobby must also get a SteamPlayer in the Game scene.
            var second = Network.AddRemotePlayer();
            Media.Click("StartButton");
            Run(1f);

            Assert.Equal("Game", Scene);
            Assert.All(new object[] { G.Get<IGamePlayersService>(), G.Get<IGameLocalPlayersService>(), G.Get<IMoneyService>(),
                G.Get<IPlayersLiveController>(), G.Get<IUnlocksService>() }, Assert.NotNull);
            // The lobby players service can no longer be fetched once the game loads.
            Assert.Null(G.Get<ILobbyPlayersService>());
            // The quota starts with three days remaining, and each stopped game takes one away
            // (see the next test).
            Assert.Equal(3, G.Get<IQuotaService>().RemainingDays);
            Assert.Contains(Log, l => l.Contains("Quota initialized"));
            Assert.False(Cursor.visible);
            // The main menu music play has stopped, not just been hidden.
            Assert.False(Media.AudioPlays.First(p => p.Clip == World.MainMenuMusic).Source.isPlaying);
            Assert.NotNull(NetworkClient.localPlayer.GetComponent<SteamPlayer>());
            Assert.NotNull(second.identity.GetComponent<SteamPlayer>());
            Assert.Equal(Steam.SteamId.ToString(), NetworkClient.localPlayer.GetComponent<SteamPlayer>().SteamId);
        }

        [Fact]
        public void StartAndStopGameLoadTheStationAndPassADay()
        {
            HostGame();
            var states = new System.Collections.Generic.List<bool>();
            // Each state change is recorded so that both the order and the number of events can be
            // checked.
            Manager.ServerGameStateChanged += states.Add;

            // Forget drops the returned task, so the test advances frames with Run to let it
            // finish.
            Manager.StartGame().Forget();
            Run(0.5f);
            Assert.True(Manager.GameStarted);
            Assert.True(SceneManager.GetSceneByName("GenerationTest").isLoaded);

            Manager.StopGame().Forget();
            Run(0.5f);
            Assert.False(Manager.GameStarted);
            // IsValid is false only once the scene is fully unloaded, not merely inactive.
            Assert.False(SceneManager.GetSceneByName("GenerationTest").IsValid());
            Assert.Equal(new[] { true, false }, states);
            // One start and stop takes one day: 3 becomes 2.
            Assert.Equal(2, G.Get<IQuotaService>().RemainingDays);

            // Stopping again does nothing.
            Manager.StopGame().Forget();
            Run(0.1f);
            // A second stop raises no event, so the list still holds only true and false.
            Assert.Equal(2, states.Count);
        }

        [Fact]
        public void AConnectionToAStartedGameIsRejectedWithItsReasonOnThatConnection()
        {
            HostGame();
            Manager.StartGame().Forget();
            Run(0.5f);

            var conn = Network.AddRemotePlayer();
            Run(0.1f);

            // The rejected connection is dropped from the server's table and never gets a player
            // identity.
            Assert.False(NetworkServer.connections.ContainsKey(conn.connectionId));
            Assert.Null(conn.identity);
            // The reject message is the only message that reached that connection, and it carries
            // the reason text.
            Assert.Equal("The game has already started", ((GameConnectionRejectMessage)Network.Received(conn).Single()).Reason);
            // The host is not the one rejected: it shows no panel.
            Assert.False(Find("MessagePanel").activeSelf);
            Assert.DoesNotContain(Log, l => l.Contains("Connection rejected"));
        }

        [Fact]
        public void PlayerSavesAreWrittenPerSteamIdAndRestoredOnTheNextStart()
        {
            HostGame();
            var inventory = NetworkClient.localPlayer.GetComponent<PlayerInventory>();
            // The fuse is placed in slot 0, which is checked after the restart.
            Assert.True(inventory.AddItem(World.Fuse.Id, null));
            var remote = Network.AddRemotePlayer();
            Run(0.1f);
            // The remote player gets Steam id 42 through its private field, so removing it writes
            // player_42.json.
            Assets.Set(remote.identity.GetComponent<SteamPlayer>(), "_steamId", "42");
            Network.RemoveRemotePlayer(remote);
            Assert.True(File.Exists(SavePath("player_42.json")));

            // The host's save reads as an empty string until the host leaves.
            Assert.Equal(string.Empty, Manager.GetSave(Steam.SteamId.ToString()));
            G.Get<ILobby>().LeaveLobby();
            Run(1f);
            Assert.Equal("MainMenu", Scene);
            Assert.False(NetworkServer.active);
            var save = File.ReadAllText(SavePath($"player_{Steam.SteamId}.json"));
            // Leaving writes the host's file, and GetSave returns exactly that text, which
            // includes the Steam id.
            Assert.Equal(save, Manager.GetSave(Steam.SteamId.ToString()));
            Assert.Contains(Steam.SteamId.ToString(), save);

            Engine.Reset();
            HostGame();
            inventory = NetworkClient.localPlayer.GetComponent<PlayerInventory>();
            // After the reset, the restored save puts the fuse back in the first slot.
            Assert.Equal(World.Fuse.Id, inventory.Slots[0].Id);
        }

        [Fact]
        public void MoveObjectToSceneMovesOnlyIntoALoadedScene()
        {
            HostGame();
            var parent = new GameObject("Parent");
            var child = new GameObject("Child", typeof(NetworkIdentity));
            child.transform.SetParent(parent.transform);
            var identity = child.GetComponent<NetworkIdentity>();

            // The move into a scene that is not loaded only logs, and the child stays under its
            // parent.
            Manager.MoveObjectToScene(identity, "GenerationTest", true);
            Assert.Contains(Log, l => l.Contains("Scene GenerationTest is not loaded"));
            Assert.Same(parent.transform, child.transform.parent);

            Manager.StartGame().Forget();
            Run(0.5f);
            Manager.MoveObjectToScene(identity, "GenerationTest");
            // Without the third argument the object stays in Game. With true it is unparented and
            // moved.
            Assert.Equal("Game", child.scene.name);
            Manager.MoveObjectToScene(identity, "GenerationTest", true);
            Assert.Null(child.transform.parent);
            Assert.Equal("GenerationTest", child.scene.name);
        }

        [Fact]
        public void ItemSoundMessagePlaysTheItemsClipAtItsPosition()
        {
            HostGame();
            var mate = Network.AddRemotePlayer();
            var position = new Vector3(1, 2, 3);
            // SendToAll reaches both the host's own client and the remote mate.
            NetworkServer.SendToAll(new PlayItemSfxMessage
                { ItemId = World.Tablet.Id, SoundHash = Animator.StringToHash("click"), Volume = 0.5f, Position = position });

            var play = Media.AudioPlays.Last();
            Assert.Same(World.Tablet.AudioConfig.GetClip(Animator.StringToHash("click")), play.Clip);
            Assert.Equal(position, play.Source.transform.position);
            // Expected volume is 0.5 × 0.5 × 0.5 = 0.125, to three decimals.
            Assert.Equal(0.5f * 0.5f * 0.5f, play.Volume, 3);
            // The mate received exactly one message, with the same position.
            Assert.Equal(position, Assert.IsType<PlayItemSfxMessage>(Assert.Single(Network.Received(mate))).Position);

            int plays = Media.AudioPlays.Count;
            // An unknown item id plays nothing and only logs.
            NetworkServer.SendToAll(new PlayItemSfxMessage { ItemId = -5, SoundHash = 1 });
            Assert.Equal(plays, Media.AudioPlays.Count);
            Assert.Contains(Log, l => l.Contains("No audio config for item -5"));
        }

        [Fact]
        public void AStationWithoutAVentRoomSpawnsNoVentilationNorScrewsThere()
        {
            HostGame();
            // The VentRoom prefab is removed before starting, so the generator cannot place that
            // room.
            World.RoomPrefabs.RemoveAll(r => r.name == "VentRoom");
            Manager.StartGame().Forget();
            Run(3f);

            Assert.Contains(Log, l => l.Contains("Level ready"));
            // The generator's unplaced ventilation stays destroyed: the ship's is the only one, its screws the only ones.
            var vent = Object.FindObjectsOfType<Ventilation>(true).Single();
            Assert.Equal("Game", vent.gameObject.scene.name);
            // The sorted screw lists match, so every screw in the scene belongs to the ship's
            // ventilation.
            Assert.Equal(vent.SpawnedScrews.OrderBy(s => s.netId), Object.FindObjectsOfType<VentilationScrew>(true).OrderBy(s => s.netId));
        }

        [Fact]
        public void QuittingFromTheGameWritesTheSavesThatLeaveDoes()
        {
            // Each run resets the engine and deletes DataPath so no earlier save remains. It then
            // hosts, adds 25 money, ends through the given action and returns a map from file name
            // to contents.
            System.Collections.Generic.Dictionary<string, string> Saves(System.Action stop)
            {
                Engine.Reset();
                if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
                HostGame();
                G.Get<IMoneyService>().AddMoney(25);
                stop();
                return Directory.GetFiles(SavePath("")).ToDictionary(Path.GetFileName, File.ReadAllText);
            }

            var quit = Saves(Engine.Quit);
            // Quitting must write the same files, with the same contents, as leaving the lobby.
            Assert.Equal(Saves(() => G.Get<ILobby>().LeaveLobby()), quit);
            // The money save holds the 25 that was added.
            Assert.Contains(":25", quit["money_save.json"]);
        }
    }
}
