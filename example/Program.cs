// The start: does the engine's part. It builds the boot scene, registers the scenes and prefabs that
// the game loads by name, then runs the frame loop, feeding the input lines read from standard
// input to the engine stand-in's Input. See README.md for the lines it understands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = null;
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--url" && i + 1 < args.Length) url = args[++i];
                else if (args[i] == "--prefs" && i + 1 < args.Length) PlayerPrefs.FilePath = args[++i];
                else if (args[i] == "--language" && i + 1 < args.Length) Application.systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), args[++i], true);
                else if (args[i] == "--compass" && i + 1 < args.Length) Boot.Compass(Number(args[++i]));
            }
            Start(url);
            Run(Console.In);
            Application.Quit();
            return Engine.Errors.Count == 0 ? 0 : 1;
        }

        /// <summary>Loads the boot scene as the player would, with every scene and prefab registered.</summary>
        public static void Start(string url = null)
        {
            Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Merge.MergeCom.AttachHeadset();
            Karts.Register();
            Splash.Register();
            FrontEnd.Register();
            Track.Register();
            Engine.Build(Boot.Create);
            Engine.Step();
            if (url != null) Boot.OpenLink(url);
        }

        static GameEntry.GameState s_lastState = GameEntry.GameState.None;

        /// <summary>Runs frames, printing each change of the game's state.</summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count && !Engine.QuitRequested; ++i)
            {
                Driver.Steer();
                Engine.Step();
                GameEntry entry = GameEntry.Instance;
                if (entry == null) continue;
                GameEntry.GameState state = entry.IsLoading() ? GameEntry.GameState.Loading : entry.GetCurrentState();
                if (state != s_lastState)
                {
                    Debug.Log("[start] GameEntry: " + s_lastState + " -> " + state + " (frame " + Time.frameCount + ")");
                    s_lastState = state;
                }
            }
        }

        /// <summary>Reads input lines until the end of input or Application.Quit.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Command(Split(line)); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("[start] cannot read the line '" + line + "': " + e.Message);
                }
            }
        }

        static string[] Split(string line)
        {
            List<string> parts = new List<string>();
            foreach (string piece in line.Split('"').Select((p, i) => i % 2 == 1 ? "\"" + p : p))
            {
                if (piece.StartsWith("\"")) parts.Add(piece.Substring(1));
                else parts.AddRange(piece.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            return parts.ToArray();
        }

        internal static float Number(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>One input line: see README.md.</summary>
        public static void Command(string[] w)
        {
            string mode = w.Length > 2 ? w[w.Length - 1] : "press";
            switch (w[0])
            {
                case "wait":
                    Frames(w.Length > 1 ? int.Parse(w[1]) : 1);
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                    Hold(mode, held => Input.SetKey(key, held));
                    break;
                case "button":
                    Hold(mode, held => Input.SetButton(w[1], held));
                    break;
                case "axis":
                    Input.SetAxis(w[1], Number(w[2]));
                    break;
                case "joystick":
                    Input.JoystickNames = w.Skip(1).ToArray();
                    break;
                case "merge":
                    Boot.Controller(w);
                    break;
                case "look":
                    Boot.Look(Number(w[1]), Number(w[2]));
                    break;
                case "tilt":
                    Input.acceleration = new Vector3(Number(w[1]), Number(w[2]), Number(w[3]));
                    break;
                case "url":
                    Boot.OpenLink(w[1]);
                    break;
                case "status":
                    Status.Print();
                    break;
                case "seed":
                    // Fixes the random draws from here on (weapon choices, AI), so a session plays the same each run.
                    UnityEngine.Random.seed = int.Parse(w[1]);
                    break;
                case "bombhead":
                    Rounds.Bombhead();
                    break;
                case "replay":
                    Rounds.Replay();
                    break;
                case "drive":
                    Driver.On = w.Length < 2 || w[1] != "off";
                    break;
                case "touch":
                    Touch(w[1] == "left" ? 0.25f : 0.75f, mode);
                    break;
                case "system":
                    SystemParts.Print();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("[start] unknown input line: " + string.Join(" ", w));
                    break;
            }
        }

        /// <summary>
        /// A tap on the screen's left or right half, as the headset's two buttons tap it: "press"
        /// begins and ends over two frames, "hold" begins and stays, "release" ends.
        /// </summary>
        static void Touch(float x, string mode)
        {
            Touch touch = new Touch { position = new Vector2(Screen.width * x, Screen.height * 0.5f) };
            if (mode != "release")
            {
                touch.phase = TouchPhase.Began;
                Input.SetTouches(touch);
                Frames(1);
                touch.phase = TouchPhase.Stationary;
                Input.SetTouches(touch);
                if (mode == "hold") return;
            }
            touch.phase = TouchPhase.Ended;
            Input.SetTouches(touch);
            Frames(1);
            Input.SetTouches();
        }

        /// <summary>"press" holds for one frame then lets go; "hold" and "release" change it until told again.</summary>
        internal static void Hold(string mode, Action<bool> set)
        {
            if (mode == "release") { set(false); return; }
            set(true);
            if (mode == "hold") return;
            Frames(1);
            set(false);
        }
    }
}
