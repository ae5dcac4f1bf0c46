using System;
using System.Globalization;
using StandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part: loads the build scenes, runs frames at 60 Hz of game time and plays device
    /// lines from standard input; the engine's log goes to standard output.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        public static int Main(string[] args)
        {
            World.Load();
            Engine.Run(1f, FrameTime);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Device.Apply(line))
                    Console.WriteLine("? " + line);
            }

            Engine.Run(1f, FrameTime);
            Engine.Quit();
            return 0;
        }
    }

    /// <summary>
    /// One device line: "down PATH", "up PATH", "press PATH" (down, a frame, up), "mouse DX DY",
    /// "click NAME" (a UI button by its object's name), "wait SECONDS", "join" (a second player).
    /// Each line but wait is followed by one frame.
    /// </summary>
    public static class Device
    {
        public static bool Apply(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            string arg = parts.Length > 1 ? parts[1] : null;
            switch (parts[0])
            {
                case "down": StandIn.Input.Press(arg); break;
                case "up": StandIn.Input.Release(arg); break;
                case "press":
                    StandIn.Input.Press(arg);
                    Engine.Step(Program.FrameTime);
                    StandIn.Input.Release(arg);
                    break;
                case "mouse":
                    StandIn.Input.MoveMouse(new Vector2(Number(parts[1]), Number(parts[2])));
                    break;
                case "click":
                    if (!Media.Click(arg)) Debug.LogWarning("Nothing to click named " + arg);
                    break;
                case "wait":
                    Engine.Run(Number(arg), Program.FrameTime);
                    return true;
                case "join":
                    Network.AddRemotePlayer();
                    break;
                default:
                    return false;
            }

            Engine.Step(Program.FrameTime);
            return true;
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
