// Short start for the game script: the script host (the stand-in's ScriptHost) starts the scripts of Garage.dll in a
// game folder holding the shipped data files, and each input line is the player's action (see DESIGN.md):
// tick [n], wait seconds, key K (Shift+/Control+), up/down/left/right/accept/back, input [text], goto x y z,
// player Franklin|Michael|Trevor, money n, wanted n, mask on|off, mission on|off, time hour, spawn model, enter, leave, damage,
// destroy, die, status. Lines starting with # are comments. Each line is echoed after "> ".
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace GameHost
{
    public static class Program
    {
        /// <summary>Usage: GameHost.exe [game folder] (default: a new folder, removed at the end); reads the player's input from standard input.</summary>
        public static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "GameHost-" + Guid.NewGuid().ToString("N"));
            Run(Console.In, folder);
            if (args.Length == 0) Directory.Delete(folder, true);
            return 0;
        }

        /// <summary>Plays one game in the folder (filled with the shipped data files if it has none) until the input ends.</summary>
        public static void Run(TextReader input, string gameFolder)
        {
            Start(gameFolder);
            try
            {
                string line;
                while ((line = input.ReadLine()) != null) Execute(line);
            }
            finally
            {
                ScriptHost.Stop();
            }
        }

        /// <summary>Starts the game's scripts in the folder as the script host does.</summary>
        public static void Start(string gameFolder)
        {
            PrepareGameFolder(gameFolder);
            ScriptHost.Start(gameFolder, typeof(Garage.Main).Assembly);
        }

        public static void PrepareGameFolder(string gameFolder)
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts");
            string target = Path.Combine(gameFolder, "scripts");
            if (Directory.Exists(target)) return;
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(shipped.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>One line of the player's input, echoed after "> ".</summary>
        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (command)
                {
                    case "tick": for (int i = 0, n = words.Length > 0 ? int.Parse(words[0]) : 1; i < n; i++) ScriptHost.RunFrame(); break;
                    case "wait": ScriptHost.Wait((int)(Number(rest) * 1000)); break;
                    case "key": ScriptHost.RunFrame(ParseKey(rest)); break;
                    case "up": case "down": case "left": case "right": case "accept": case "back":
                        LemonUI.FrontendInput.Press(command);
                        ScriptHost.RunFrame();
                        break;
                    case "input": ScriptHost.AnswerKeyboard(space < 0 ? null : rest); break;
                    case "goto": HostPlayer.Goto(new Vector3(Number(words[0]), Number(words[1]), Number(words[2]))); break;
                    case "player": HostPlayer.SetCharacter(rest); break;
                    case "money": Game.Player.Money = int.Parse(rest); break;
                    case "wanted": Game.Player.WantedLevel = int.Parse(rest); break;
                    case "mask": HostPlayer.SetMask(rest.Equals("on", StringComparison.OrdinalIgnoreCase)); break;
                    case "mission": HostPlayer.SetMission(rest.Equals("on", StringComparison.OrdinalIgnoreCase)); break;
                    case "time": World.CurrentTimeOfDay = new TimeSpan(int.Parse(rest), 0, 0); break;
                    case "spawn": HostPlayer.Spawn(rest); break;
                    case "enter": HostPlayer.Enter(); break;
                    case "leave": HostPlayer.Leave(); break;
                    case "damage": HostPlayer.Damage(); break;
                    case "destroy": HostPlayer.Destroy(); break;
                    case "die": HostPlayer.Die(); break;
                    case "status": HostPlayer.Status(); break;
                    default: Console.WriteLine("Unknown input: " + line); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine($"Bad input: {line} ({e.Message})");
            }
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>A Keys name with Shift+, Control+ (or Ctrl+) and Alt+ in front, e.g. Control+S.</summary>
        static Keys ParseKey(string text)
        {
            Keys keys = Keys.None;
            foreach (string part in text.Split('+'))
            {
                string p = part.Trim();
                if (p.Equals("shift", StringComparison.OrdinalIgnoreCase)) keys |= Keys.Shift;
                else if (p.Equals("control", StringComparison.OrdinalIgnoreCase) || p.Equals("ctrl", StringComparison.OrdinalIgnoreCase)) keys |= Keys.Control;
                else if (p.Equals("alt", StringComparison.OrdinalIgnoreCase)) keys |= Keys.Alt;
                else if (Enum.TryParse(p, true, out Keys key)) keys |= key;
                else throw new FormatException("no key " + p);
            }
            return keys;
        }
    }
}
