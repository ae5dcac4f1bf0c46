/*
 * Builds what runs before a trip: the ProjectContext resource with its audio service, the lobby
 * player prefab, the quota config and the menu music. It then builds the Boot, MainMenu and Lobby
 * scenes and the Game scene's services. BuildGame ends by calling the other Game builders, with
 * the ship last, after the items. The helpers at the end make the plain, networked and UI objects
 * used by every World builder.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Bootstrappers;
using Game.Infrastructure.Core.Lobby;
using Game.Infrastructure.Core.Lobby.SkinCustomization;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Services.Unlock;
using Game.Infrastructure.Core.UI;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Installers;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Utils;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // The start: the ProjectContext resource, the network manager, the Boot, MainMenu and Lobby
    // scenes and the Game scene's services (its menus are in World.Menus).
    public static partial class World
    {
        /// <summary>
        /// Set by BuildStartAssets; BuildBoot hands it to the network manager, so it is null if
        /// Boot is built first.
        /// </summary>
        public static GameObject LobbyPlayerPrefab;
        public static QuotasConfig QuotasConfig;
        public static AudioClip MainMenuMusic;

        /// <summary>
        /// The skin view gets one head object and one head choice entry per SkinHeads, and one
        /// colour choice entry per SkinColors.
        /// </summary>
        public const int SkinHeads = 3, SkinColors = 8;

        /// <summary>
        /// The ProjectContext prefab holds the audio service, one installer that references it, and
        /// a ProjectContext that lists that installer; the whole prefab is registered under the
        /// same name.
        /// </summary>
        static partial void BuildStartAssets()
        {
            var root = Assets.Prefab("ProjectContext");
            // Music and ambient sound play on separate child sources.
            var music = PrefabChild("Music", root).AddComponent<AudioSource>();
            var ambient = PrefabChild("Ambient", root).AddComponent<AudioSource>();
            var audio = root.AddComponent<AudioService>();
            Assets.Set(audio, "_musicSource", music);
            Assets.Set(audio, "_ambientSource", ambient);
            var installer = root.AddComponent<ProjectInstaller>();
            Assets.Set(installer, "_audioService", audio);
            var context = root.AddComponent<ProjectContext>();
            Assets.Set(context, "_installers", new List<MonoInstaller> { installer });
            Assets.RegisterResource("ProjectContext", root);

            LobbyPlayerPrefab = Assets.Prefab("LobbyPlayer");
            LobbyPlayerPrefab.AddComponent<NetworkIdentity>();
            LobbyPlayerPrefab.AddComponent<LobbyPlayer>();

            // First quota 100 over 3 days. MultiplierProgression's two flat keys ease from 1 at
            // time 0 to 3 at time 10, giving 2 at time 5.
            QuotasConfig = Assets.Create<QuotasConfig>("QuotaConfig");
            Assets.Set(QuotasConfig, "FirstQuota", 100);
            Assets.Set(QuotasConfig, "Days", 3);
            Assets.Set(QuotasConfig, "DepositLoseDelay", 2f);
            Assets.Set(QuotasConfig, "AfterDeathDelay", 2f);
            Assets.Set(QuotasConfig, "MultiplierProgression", new AnimationCurve(new Keyframe(0, 1), new Keyframe(10, 3)));

            MainMenuMusic = Media.Clip("MainMenuMusic", 60f);
        }

        /// <summary>
        /// Boot scene: a plain scene context, the boot bootstrap and the network manager.
        /// </summary>
        static partial void BuildBoot()
        {
            Obj("SceneContext").AddComponent<SceneContext>();
            Obj("Bootstrap").AddComponent<BootBootstrap>();

            var manager = Obj("NetworkManager").AddComponent<GameNetworkManager>();
            // Mirror's manager loads Lobby when the host starts and returns to MainMenu when it
            // stops.
            manager.offlineScene = "MainMenu";
            manager.onlineScene = "Lobby";
            manager.playerPrefab = PlayerPrefab;
            // A snapshot of NetworkPrefabs. StationRoom adds every room prefab to that list, so
            // the rooms must be built before this runs or they are left out.
            manager.spawnPrefabs = NetworkPrefabs.ToList();
            Assets.Set(manager, "_lobbyPlayerPrefab", LobbyPlayerPrefab);
            Assets.Set(manager, "_itemsDatabase", ItemsDatabase);
        }

        /// <summary>
        /// Main menu: a plain scene context, a bootstrap playing the menu music, and a single host
        /// button on one canvas.
        /// </summary>
        static partial void BuildMainMenu()
        {
            Obj("SceneContext").AddComponent<SceneContext>();
            Assets.Set(Obj("Bootstrap").AddComponent<MainMenuBootstrap>(), "_mainMenuMusic", MainMenuMusic);

            var canvas = Canvas("Canvas");
            Assets.Set(UI("MainMenu", canvas).AddComponent<TestMainMenuView>(), "_hostButton", Btn("HostButton", canvas));
        }

        /// <summary>
        /// Lobby: a networked players service handed to the lobby installer. Installers adds the
        /// scene context to the installer's own object.
        /// </summary>
        static partial void BuildLobby()
        {
            var service = Obj("LobbyPlayersService");
            service.AddComponent<NetworkIdentity>();
            var installer = Obj("SceneContext").AddComponent<LobbyInstaller>();
            Assets.Set(installer, "_playersService", service.AddComponent<LobbyPlayersService>());
            Installers(installer);
            Obj("Bootstrap").AddComponent<LobbyBootstrap>();

            var canvas = Canvas("Canvas");
            var view = UI("LobbyView", canvas).AddComponent<LobbyView>();
            var ready = Btn("ReadyButton", view.transform);
            // The view receives the entry prefab's TextMeshProUGUI component, not the GameObject.
            var entry = Assets.Prefab("PlayerEntry");
            entry.AddComponent<RectTransform>();
            Assets.Set(view, "_playersRoot", UI("Players", view.transform).transform);
            Assets.Set(view, "_playerEntryPrefab", entry.AddComponent<TextMeshProUGUI>());
            Assets.Set(view, "_readyButton", ready);
            Assets.Set(view, "_readyButtonText", Text("Text", ready.transform));
            Assets.Set(view, "_startButton", Btn("StartButton", view.transform));

            // The skin preview: heads with their renderers, the body, and one choice view a part.
            var skin = UI("SkinCustomization", canvas).AddComponent<SkinCustomizationView>();
            // The preview model is a scene root outside the canvas. Each head is its own child
            // with one renderer, and the two are paired.
            var model = Obj("SkinModel");
            var heads = new List<SerializedPair<GameObject, List<Renderer>>>();
            for (int i = 0; i < SkinHeads; i++)
            {
                var head = Obj("Head" + i, model.transform);
                heads.Add(new SerializedPair<GameObject, List<Renderer>>
                    { Key = head, Value = new List<Renderer> { head.AddComponent<MeshRenderer>() } });
            }
            Assets.Set(skin, "_heads", heads);
            Assets.Set(skin, "_bodyMainRenderers", new List<Renderer> { Obj("Body", model.transform).AddComponent<MeshRenderer>() });
            // Both colour choices get 8 entries, matching _colorsCount; the head choice gets 3.
            Assets.Set(skin, "_colorsCount", SkinColors);
            Assets.Set(skin, "_headChoice", Choice("Head", skin.transform, SkinHeads));
            Assets.Set(skin, "_headColorChoice", Choice("HeadColor", skin.transform, SkinColors));
            Assets.Set(skin, "_bodyMainColorChoice", Choice("BodyColor", skin.transform, SkinColors));
        }

        /// <summary>
        /// Services come first; money, quota and ship unlocks get a NetworkIdentity, while the
        /// players service and live controller do not. Then the menus, player UI, items and ship
        /// are added in that order.
        /// </summary>
        static partial void BuildGame()
        {
            var installer = Obj("SceneContext").AddComponent<GameInstaller>();
            Installers(installer);
            Assets.Set(installer, "_gamePlayersService", Obj("GamePlayersService").AddComponent<GamePlayersService>());
            Assets.Set(installer, "_moneyService", NetObj("MoneyService").AddComponent<MoneyService>());
            Assets.Set(installer, "_playersLiveController", Obj("PlayersLiveController").AddComponent<PlayersLiveController>());
            // Reads QuotasConfig, so BuildStartAssets must have set it already.
            var quota = NetObj("QuotaService").AddComponent<QuotaService>();
            Assets.Set(quota, "_config", QuotasConfig);
            Assets.Set(installer, "_quotaService", quota);
            Assets.Set(installer, "_shipUnlocksService", NetObj("ShipUnlocksService").AddComponent<ShipUnlocksService>());
            Obj("Bootstrap").AddComponent<GameBootstrap>();

            BuildGameMenus();
            AddPlayerUiToGame();
            AddItemsToGame();
            AddShipToGame();
        }

        static partial void BuildGameMenus();

        /// <summary>
        /// A choice view with next and previous buttons and count entries named name plus index,
        /// e.g. Head0 to Head2.
        /// </summary>
        static SkinCustomizationChoiceView Choice(string name, Transform parent, int count)
        {
            var view = UI(name + "Choice", parent).AddComponent<SkinCustomizationChoiceView>();
            Assets.Set(view, "_nextButton", Btn(name + "NextButton", view.transform));
            Assets.Set(view, "_prevButton", Btn(name + "PrevButton", view.transform));
            Assets.Set(view, "_choices", Enumerable.Range(0, count).Select(i => (RectTransform)UI(name + i, view.transform).transform).ToList());
            return view;
        }

        // ---- object building helpers (shared by the World files) ----

        static void Installers(MonoBehaviour installer) =>
            Assets.Set(installer.gameObject.AddComponent<SceneContext>(), "_installers", new List<MonoInstaller> { (MonoInstaller)installer });

        /// <summary>
        /// Parents a new prefab object under prefab, keeping its local transform.
        /// </summary>
        static GameObject PrefabChild(string name, GameObject prefab)
        {
            var child = Assets.Prefab(name);
            child.transform.SetParent(prefab.transform, false);
            return child;
        }

        /// <summary>
        /// Passing false to SetParent keeps the new object's identity local transform, so it sits
        /// at the parent's origin.
        /// </summary>
        internal static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Mirror's NetworkIdentity lets the object be spawned and synced over the network.
        /// </summary>
        internal static GameObject NetObj(string name, Transform parent = null)
        {
            var go = Obj(name, parent);
            go.AddComponent<NetworkIdentity>();
            return go;
        }

        /// <summary>
        /// Adding a RectTransform replaces the object's plain Transform, making it a UI element.
        /// </summary>
        internal static GameObject UI(string name, Transform parent)
        {
            var go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// A root UI object with a Canvas, returned as a transform for children to parent to.
        /// </summary>
        internal static Transform Canvas(string name)
        {
            var go = UI(name, null);
            go.AddComponent<Canvas>();
            return go.transform;
        }

        internal static Button Btn(string name, Transform parent) => UI(name, parent).AddComponent<Button>();

        internal static TMP_Text Text(string name, Transform parent) => UI(name, parent).AddComponent<TextMeshProUGUI>();
    }
}
