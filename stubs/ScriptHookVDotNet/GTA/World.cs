// Stand-in for the game's script host API: GTA.World and GTA.Game, over one WorldState that the host resets
// when it starts a game: entities, blips, models streamed in, IPLs and interiors, game time and time of day,
// the player, the keys down this frame, what is drawn this frame (help text, markers) and the on-screen keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;
using GTA.UI;

namespace GTA
{
    internal sealed class Interior
    {
        public int Id;
        public Vector3 Position;
        /// <summary>The IPL that places the interior in the map, if it needs one.</summary>
        public string Ipl;
        public HashSet<string> EntitySets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, int> Tints = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class Marker
    {
        public int Type;
        public Vector3 Position;
        public float Scale;
        public string Color;
        public override string ToString() => $"type {Type} at {Position}, size {Scale:0.##}, colour {Color}";
    }

    internal sealed class WorldState
    {
        public static readonly Vector3 PlayerStart = new Vector3(-200f, -800f, 31f);
        public static readonly Vector3 Hospital = new Vector3(300f, -1400f, 30f);

        public Random Random = new Random(1);
        public int NextHandle = 1;
        public List<Entity> Entities = new List<Entity>();
        public List<Blip> Blips = new List<Blip>();
        public HashSet<int> LoadedModels = new HashSet<int>();
        public Ped PlayerPed;
        public Player Player = new Player { Money = 100000 };
        public int GameTime;
        public TimeSpan TimeOfDay = new TimeSpan(12, 0, 0);
        public HashSet<string> Ipls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public bool InstancePriorityMode, SinglePlayer, MissionActive, FadedOut;
        public int DeadSince = -1;
        public Keys KeysDown;
        public HashSet<Control> ControlsPressed = new HashSet<Control>();
        public Queue<string> KeyboardAnswers = new Queue<string>();
        public string HelpBeingBuilt, HelpThisFrame, HelpShown;
        public List<Marker> MarkersThisFrame = new List<Marker>(), MarkersShown = new List<Marker>();

        /// <summary>Interiors by id, each where the script looks for it by coordinates.</summary>
        public Dictionary<int, Interior> Interiors = new[]
        {
            (291841, new Vector3(1202.407f, -3251.251f, -50f)),
            (293633, new Vector3(1220.133f, -2277.844f, -50f)), (292865, new Vector3(858f, -2275f, -50f)),
            (285953, new Vector3(-1350f, 160f, -100f)), (298241, new Vector3(750.8952f, -1000.079f, -66.74992f)),
            (289537, new Vector3(795.7976f, -3003.019f, -68.9998f)), (290561, new Vector3(522.4654f, -2632.928f, -48.99989f)),
            (271873, new Vector3(-1516.697f, -2997.55f, -82.20734f)), (260353, new Vector3(-1266.317f, -2969.229f, -48.48948f)),
            (293377, new Vector3(1088f, -2275f, -48.99994f)), (290817, new Vector3(570.9713f, -420.0727f, -70f)),
        }.ToDictionary(i => i.Item1, i => new Interior { Id = i.Item1, Position = i.Item2 });

        public WorldState()
        {
            World.State = this;
            Interiors[289537].Ipl = "reh_int_placement_sum2_interior_0_dlc_int_03_sum2_milo_";
            Interiors[260353].Ipl = "sm_smugdlc_interior_placement_interior_0_smugdlc_int_01_milo_";
            PlayerPed = new Ped(PedHash.Franklin, PlayerStart, 0f) { IsPersistent = true };
        }
    }

    public static class World
    {
        internal static WorldState State = new WorldState();
        internal static Random Random => State.Random;

        public static TimeSpan CurrentTimeOfDay
        {
            get => State.TimeOfDay;
            set => State.TimeOfDay = new TimeSpan(value.Hours, value.Minutes, value.Seconds);
        }

        /// <summary>Creates a vehicle of a catalogue model (streamed in if needed); null for any other model.</summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f)
        {
            if (!model.IsVehicle) return null;
            model.Request();
            return new Vehicle(model, position, heading);
        }

        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
        {
            if (!model.IsPed) return null;
            model.Request();
            return new Ped(model, position, heading);
        }

        public static Blip CreateBlip(Vector3 position) => new Blip(null, position);

        public static Vehicle[] GetAllVehicles() => State.Entities.OfType<Vehicle>().ToArray();

        public static Vehicle[] GetNearbyVehicles(Ped ped, float radius) =>
            State.Entities.OfType<Vehicle>().Where(v => v.Position.DistanceTo(ped.Position) <= radius).ToArray();

        public static Ped[] GetNearbyPeds(Ped ped, float radius) =>
            State.Entities.OfType<Ped>().Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToArray();

        /// <summary>The world is flat and open: every point is safe and on a sidewalk.</summary>
        public static Vector3 GetSafeCoordForPed(Vector3 position, bool sidewalk = true, int flags = 0) => position;
        public static bool GetSafePositionForPed(Vector3 position, out Vector3 safePosition, GetSafePositionFlags flags = GetSafePositionFlags.Default)
        {
            safePosition = position;
            return true;
        }
        public static Vector3 GetNextPositionOnSidewalk(Vector3 position) => position;

        /// <summary>Game time passes: 30 game seconds a second, peds work on their tasks, a dead player wakes at the hospital.</summary>
        internal static void Advance(int milliseconds)
        {
            State.GameTime += milliseconds;
            State.TimeOfDay = TimeSpan.FromMilliseconds((State.TimeOfDay.TotalMilliseconds + milliseconds * 30.0) % TimeSpan.FromDays(1).TotalMilliseconds);
            foreach (Ped ped in State.Entities.OfType<Ped>().ToList())
            {
                while (ped.Exists() && ped.Tasks.Count > 0)
                {
                    PedTask task = ped.Tasks[0];
                    if (!task.Step(ped, milliseconds)) break;
                    ped.Tasks.Remove(task);
                }
            }
            Ped player = State.PlayerPed;
            if (player.IsDead && State.GameTime - State.DeadSince >= 5000)
            {
                player.Health = 200;
                player.Position = WorldState.Hospital;
                State.Player.WantedLevel = 0;
                ScriptHost.Print("Player: respawned at the hospital");
            }
        }

        internal static string RandomPlate()
        {
            const string digits = "0123456789", letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char D() => digits[Random.Next(10)];
            char L() => letters[Random.Next(26)];
            return new string(new[] { D(), D(), L(), L(), L(), D(), D(), D() });
        }
    }

    public static class Game
    {
        public static Player Player => World.State.Player;
        public static int GameTime => World.State.GameTime;
        public static bool IsMissionActive => World.State.MissionActive;

        /// <summary>True while the key is down this frame.</summary>
        public static bool IsKeyPressed(Keys key) => key != Keys.None && (World.State.KeysDown & Keys.KeyCode) == key;
        public static bool IsControlJustPressed(Control control) => World.State.ControlsPressed.Contains(control);
        public static bool IsControlPressed(Control control) => World.State.ControlsPressed.Contains(control);
        /// <summary>Controls are never disabled in the stand-in, so enabling one changes nothing.</summary>
        public static void EnableControlThisFrame(Control control) { }

        public static string GetUserInput(string defaultText = "") => GetUserInput(WindowTitle.EnterMessage20, defaultText, 60);

        /// <summary>The on-screen keyboard: answered by the next queued answer (a null answer, or none, cancels it).</summary>
        public static string GetUserInput(WindowTitle title, string defaultText, int maxLength)
        {
            string answer = World.State.KeyboardAnswers.Count > 0 ? World.State.KeyboardAnswers.Dequeue() : null;
            if (answer != null && answer.Length > maxLength) answer = answer.Substring(0, maxLength);
            ScriptHost.Print($"Keyboard ({defaultText}): " + (answer ?? "cancelled"));
            return answer;
        }

        public static void DoAutoSave() => ScriptHost.Print("Game: autosaved");
    }
}
