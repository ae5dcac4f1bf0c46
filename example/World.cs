using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The editor's part: the build scenes, each a method that creates what the scene holds with its
    /// inspector values, and the assets and prefabs they use. The start and the tests share it.
    /// One class over several files: World.Start (Boot, MainMenu, Lobby, Game, ProjectContext),
    /// World.Player, World.Items, World.Ship, World.Station.
    /// </summary>
    public static partial class World
    {
        /// <summary>Prefabs the network manager may spawn; each builder adds its own.</summary>
        public static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();

        public static GameObject PlayerPrefab;
        public static ItemsDatabase ItemsDatabase;

        /// <summary>Registers the assets, Resources and the build list on a clean engine, then loads Boot.</summary>
        public static void Load()
        {
            NetworkPrefabs.Clear();
            BuildPlayerPrefab();
            BuildItemAssets();
            BuildShipAssets();
            BuildStationAssets();
            BuildStartAssets();
            Scenes.Register("Boot", () => BuildBoot());
            Scenes.Register("MainMenu", () => BuildMainMenu());
            Scenes.Register("Lobby", () => BuildLobby());
            Scenes.Register("Game", () => BuildGame());
            Scenes.Register("GenerationTest", () => BuildGenerationTest());
            SceneManager.LoadScene(0);
        }

        // World.Player: the game player prefab; AddPlayerUiToGame puts the player HUD in the Game scene.
        static partial void BuildPlayerPrefab();
        static partial void AddPlayerUiToGame();
        // World.Items: item assets and prefabs (ItemsDatabase, public static fields for the others to use);
        // AddItemsToGame puts the item scene objects in the Game scene.
        static partial void BuildItemAssets();
        static partial void AddItemsToGame();
        // World.Ship: ship, shop, printer, shredder, quota assets; AddShipToGame builds them into the Game scene.
        static partial void BuildShipAssets();
        static partial void AddShipToGame();
        // World.Station: rooms, loot, repairables, enemies; the GenerationTest scene.
        static partial void BuildStationAssets();
        static partial void BuildGenerationTest();
        // World.Start: ProjectContext resource, network manager, Boot, MainMenu, Lobby and the Game scene's
        // services and UI (BuildGame calls AddPlayerUiToGame,
        // AddItemsToGame and AddShipToGame).
        static partial void BuildStartAssets();
        static partial void BuildBoot();
        static partial void BuildMainMenu();
        static partial void BuildLobby();
        static partial void BuildGame();
    }
}
