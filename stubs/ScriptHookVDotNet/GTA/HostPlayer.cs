// Stand-in for the game's player: what a player does in the world (the host's example types these as input lines)
// and the status line-up of player, clock, blips and nearby vehicles.
using System;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class HostPlayer
    {
        static Ped Me => World.State.PlayerPed;

        /// <summary>Goes to a point (dropping what the player was tasked to do); in a vehicle, drives it there.</summary>
        public static void Goto(Vector3 point)
        {
            Me.Tasks.Clear();
            if (Me.CurrentVehicle != null) Me.CurrentVehicle.Position = point;
            else Me.Position = point;
        }

        /// <summary>Switches to a character (Franklin, Michael or Trevor).</summary>
        public static void SetCharacter(string name)
        {
            if (Enum.TryParse(name, true, out PedHash character)) Me.Model = character;
            else ScriptHost.Print($"Player: no character '{name}'");
        }

        public static void SetMask(bool on)
        {
            if (on) Me.Props[0] = 0; else Me.Props.Remove(0);
        }

        /// <summary>The player starts (or ends) a story mission.</summary>
        public static void SetMission(bool on) => World.State.MissionActive = on;

        /// <summary>A car of the model appears beside the player (3 m to the right).</summary>
        public static Vehicle Spawn(string model)
        {
            Vehicle car = World.CreateVehicle(model, Me.Position + Me.RightVector * 3f, Me.Heading);
            if (car == null) ScriptHost.Print($"Player: no vehicle model '{model}'");
            return car;
        }

        /// <summary>Gets into the driver's seat of the nearest vehicle within 5 m (unless it is locked).</summary>
        public static void Enter()
        {
            Vehicle car = World.GetNearbyVehicles(Me, 5f).Where(v => !v.IsConsideredDestroyed && v != Me.CurrentVehicle)
                .OrderBy(v => v.Position.DistanceTo(Me.Position)).FirstOrDefault();
            if (car == null) ScriptHost.Print("Player: no vehicle within reach");
            else if (car.LockStatus == VehicleLockStatus.LockedForPlayer) ScriptHost.Print("Player: the vehicle is locked");
            else Me.SetIntoVehicle(car, VehicleSeat.Driver);
        }

        public static void Leave()
        {
            if (Me.CurrentVehicle == null) ScriptHost.Print("Player: not in a vehicle");
            else if (Me.CurrentVehicle.LockStatus == VehicleLockStatus.StickPlayerInside) ScriptHost.Print("Player: the doors won't open");
            else Me.LeaveVehicleNow();
        }

        /// <summary>Dents the vehicle the player is in.</summary>
        public static void Damage()
        {
            Vehicle car = Me.CurrentVehicle;
            if (car == null) { ScriptHost.Print("Player: not in a vehicle"); return; }
            car.HasDamageDecals = true;
            car.Health = System.Math.Max(car.Health - 300, 1);
        }

        /// <summary>Wrecks the vehicle the player is in (the player gets out) or else the nearest one within 10 m.</summary>
        public static void Destroy()
        {
            Vehicle car = Me.CurrentVehicle ?? World.GetNearbyVehicles(Me, 10f).OrderBy(v => v.Position.DistanceTo(Me.Position)).FirstOrDefault();
            if (car == null) { ScriptHost.Print("Player: no vehicle to destroy"); return; }
            Me.LeaveVehicleNow();
            car.Destroyed = true;
            car.HasDamageDecals = true;
            car.Health = 0;
            car.IsEngineRunning = false;
        }

        public static void Die()
        {
            Me.LeaveVehicleNow();
            Me.Health = 0;
            World.State.DeadSince = World.State.GameTime;
            ScriptHost.Print("Player: wasted");
        }

        public static void Status()
        {
            Ped me = Me;
            Vehicle car = me.CurrentVehicle;
            ScriptHost.Print($"Player: {me.Model} at {me.Position} heading {me.Heading:0.#}, ${Game.Player.Money}, wanted {Game.Player.WantedLevel}, " +
                $"{(me.Props.ContainsKey(0) ? "masked" : "no mask")}, {(me.IsDead ? "dead" : "alive")}, " +
                (car == null ? "on foot" : $"in {Describe(car)}"));
            ScriptHost.Print($"Time: {World.CurrentTimeOfDay:hh\\:mm}, game time {Game.GameTime} ms");
            foreach (Interior inside in World.State.Interiors.Values.Where(i => i.Position != Vector3.Zero && i.Position.DistanceTo(me.Position) < 50f))
                ScriptHost.Print($"Interior: {inside.Id}, entity sets: {string.Join(", ", inside.EntitySets.OrderBy(n => n))}" +
                    (inside.Tints.Count > 0 ? $"; tints: {string.Join(", ", inside.Tints.Select(t => t.Key + "=" + t.Value))}" : ""));
            foreach (Blip blip in World.State.Blips) ScriptHost.Print("Blip: " + blip);
            foreach (Vehicle v in World.GetAllVehicles().Where(v => v != car && v.Position.DistanceTo(me.Position) < 100f).OrderBy(v => v.Position.DistanceTo(me.Position)))
                ScriptHost.Print($"Vehicle: {Describe(v)}, {v.Position.DistanceTo(me.Position):0.#} m away");
            foreach (Ped p in World.GetNearbyPeds(me, 100f).OrderBy(p => p.Position.DistanceTo(me.Position)))
                ScriptHost.Print($"Ped: {p.Model} at {p.Position}" + (p.CurrentVehicle != null ? $" in {p.CurrentVehicle.DisplayName}" : "") +
                    (p.Tasks.Count > 0 ? $", task: {p.Tasks[0].Name}" : "") + (p.IsDead ? ", dead" : ""));
        }

        static string Describe(Vehicle v)
        {
            var m = v.Mods;
            string who = v.Driver == null ? "" : v.Driver.IsPlayer ? "" : $", driven by {v.Driver.Model}";
            return $"{v.DisplayName} ({v.LocalizedName}) plate {m.LicensePlate.Trim()}, colour {(int)m.PrimaryColor}/{(int)m.SecondaryColor}" +
                (v.IsConsideredDestroyed ? ", destroyed" : v.HasDamageDecals ? ", damaged" : "") + $" at {v.Position}{who}";
        }
    }
}
