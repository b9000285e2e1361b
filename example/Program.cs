using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace KingReborn.Example
{
    /// <summary>
    /// Does Unity's part: loads the first scene (MainMenu, or the one named on the command line,
    /// as pressing Play with that scene open), then reads clicks from standard input. After each
    /// line it runs about a second of frames and prints the screen.
    /// </summary>
    public static class Program
    {
        public const int FramesPerSecond = 20;

        public static int Main(string[] args)
        {
            Scenes.Register();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : "MainMenu");
            RunSecond();
            Console.WriteLine(UnityHost.Screen());

            string line;
            while (!UnityHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;

                if (!Press(line))
                {
                    Console.WriteLine($"Nothing on screen answers to '{line}' (or the button is disabled).");
                    continue;
                }

                RunSecond();
                Console.WriteLine(UnityHost.QuitRequested ? "Application quit." : UnityHost.Screen());
            }

            return 0;
        }

        public static void RunSecond()
        {
            for (int i = 0; i < FramesPerSecond && !UnityHost.QuitRequested; i++)
                UnityHost.RunFrame(1f / FramesPerSecond);
        }

        /// <summary>
        /// NAME = N picks option N of a dropdown; otherwise the line is an IMGUI button's text, a
        /// Button object's name, a key name or a [ContextMenu] item.
        /// </summary>
        public static bool Press(string line)
        {
            Match pick = Regex.Match(line, @"^(.+?)\s*=\s*(-?\d+)$");
            if (pick.Success)
                return UnityHost.SetDropdown(pick.Groups[1].Value, int.Parse(pick.Groups[2].Value));

            if (UnityHost.PressGuiButton(line) || UnityHost.ClickButton(line))
                return true;

            if (Enum.GetNames(typeof(Key)).Contains(line))
            {
                UnityHost.PressKey(Enum.Parse<Key>(line));
                return true;
            }

            return UnityHost.InvokeContextMenu(line);
        }
    }
}
