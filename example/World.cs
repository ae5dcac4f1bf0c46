using StandIn;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The editor's part: the build scenes, each a method that creates what the scene holds with its
    /// inspector values, and the assets and prefabs they use. The start and the tests share it.
    /// </summary>
    public static partial class World
    {
        public static readonly string[] BuildScenes = { "Boot", "MainMenu", "Lobby", "Game", "GenerationTest" };

        /// <summary>Registers the build list, Resources and assets on a clean engine, then loads Boot.</summary>
        public static void Load()
        {
            Scenes.Register("Boot", () => BuildBoot());
            Scenes.Register("MainMenu", () => BuildMainMenu());
            Scenes.Register("Lobby", () => BuildLobby());
            Scenes.Register("Game", () => BuildGame());
            Scenes.Register("GenerationTest", () => BuildGenerationTest());
            RegisterAssets();
            SceneManager.LoadScene(0);
        }

        static partial void RegisterAssets();
        static partial void BuildBoot();
        static partial void BuildMainMenu();
        static partial void BuildLobby();
        static partial void BuildGame();
        static partial void BuildGenerationTest();
    }
}
