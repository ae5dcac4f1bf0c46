using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts from a clean engine with its own persistentDataPath and a record of the log.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected const float Frame = 1f / 60f;
        protected readonly string DataPath;
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Engine.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            AppSettings.PersistentDataPath = DataPath;
            Engine.Logged += OnLogged;
        }

        private void OnLogged(LogType type, string text) => Log.Add($"{type}: {text}");

        protected static void Run(float seconds) => Engine.Run(seconds, Frame);

        /// <summary>From the start: Boot, the main menu's Host button, the lobby's Start button, into the Game scene.</summary>
        protected static void HostGame()
        {
            Example.World.Load();
            Run(1f);
            HostFromMenu();
        }

        /// <summary>From the main menu: the Host button, the lobby's Start button, into the Game scene.</summary>
        protected static void HostFromMenu()
        {
            Media.Click("HostButton");
            Run(1f);
            Media.Click("StartButton");
            Run(1f);
        }

        public void Dispose()
        {
            Engine.Logged -= OnLogged;
            Engine.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
