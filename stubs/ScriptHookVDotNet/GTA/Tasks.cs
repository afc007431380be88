// Stand-in for the game's script host API: ped tasks (GTA.TaskInvoker, TaskSequence). A ped works through its
// tasks in order as game time passes (World.Advance): walking to and entering vehicles, leaving them, going to an entity,
// driving to a point, wandering and fleeing.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    /// <summary>One task: Step runs it for the given milliseconds and says whether it is done.</summary>
    internal sealed class PedTask
    {
        public string Name;
        public Func<Ped, int, bool> Step;
    }

    public sealed class TaskSequence : IDisposable
    {
        internal List<PedTask> Tasks = new List<PedTask>();

        public TaskInvoker AddTask => new TaskInvoker(null, this);
        public void Close() { }
        public void Dispose() { }
    }

    /// <summary>Gives tasks to a ped (replacing what it was doing) or adds them to a sequence.</summary>
    public sealed class TaskInvoker
    {
        readonly Ped ped;
        readonly TaskSequence sequence;

        internal TaskInvoker(Ped ped, TaskSequence sequence) { this.ped = ped; this.sequence = sequence; }

        void Give(string name, Func<Ped, int, bool> step)
        {
            var task = new PedTask { Name = name, Step = step };
            if (sequence != null) { sequence.Tasks.Add(task); return; }
            ped.Tasks.Clear();
            ped.Tasks.Add(task);
        }

        public void PerformSequence(TaskSequence taskSequence)
        {
            ped.Tasks.Clear();
            ped.Tasks.AddRange(taskSequence.Tasks);
        }

        public void ClearAll() => ped.Tasks.Clear();

        /// <summary>Walks to the vehicle (1.5 m/s) until within 1 m, then gets in; a player can't get into a car locked for players.</summary>
        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat, int timeout = -1) =>
            Give("enter vehicle", (p, ms) =>
            {
                if (!vehicle.Exists() || (p.IsPlayer && vehicle.LockStatus == VehicleLockStatus.LockedForPlayer)) return true;
                Vector3 to = vehicle.Position - p.Position;
                float step = 1.5f * ms / 1000f, left = to.Length() - 1f;
                if (left > step) { p.Position = p.Position + to * (step / to.Length()); return false; }
                p.SetIntoVehicle(vehicle, seat);
                return true;
            });

        public void LeaveVehicle(LeaveVehicleFlags flags = LeaveVehicleFlags.None) => Give("leave vehicle", (p, ms) => { p.LeaveVehicleNow(); return true; });

        public void LeaveVehicle(Vehicle vehicle, bool closeDoor) => Give("leave vehicle", (p, ms) => { if (p.IsInVehicle(vehicle)) p.LeaveVehicleNow(); return true; });

        public void GoTo(Entity target, Vector3 offset) => Give("go to", (p, ms) => { if (target.Exists()) p.Position = target.Position + offset; return true; });

        /// <summary>Drives the vehicle (if the ped is in it) toward the point at the speed, until within the radius.</summary>
        public void DriveTo(Vehicle vehicle, Vector3 target, float speed, VehicleDrivingFlags flags, float radius) =>
            Give("drive to", (p, ms) =>
            {
                if (!vehicle.Exists() || !p.IsInVehicle(vehicle)) return true;
                Vector3 to = target - vehicle.Position;
                float step = speed * ms / 1000f, left = to.Length();
                if (left <= radius) { vehicle.Speed = 0f; return true; }
                if (left <= step) { vehicle.Position = target; vehicle.Speed = 0f; return true; }
                vehicle.Position = vehicle.Position + to * (step / left);
                vehicle.Speed = speed;
                return false;
            });

        public void WanderAround() => Give("wander", (p, ms) => false);

        public void FleeFrom(Ped from) =>
            Give("flee", (p, ms) =>
            {
                Vector3 away = p.Position - from.Position;
                float length = away.Length();
                if (length > 0) p.Position = p.Position + away * (5f * ms / 1000f / length);
                return false;
            });
    }
}
