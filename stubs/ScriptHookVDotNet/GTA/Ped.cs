// Stand-in for the game's script host API: GTA.Ped, a person in the world, and the player (GTA.Player).
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading) { Health = 200; }

        internal List<PedTask> Tasks = new List<PedTask>();
        /// <summary>Props worn, by slot (slot 0 is the head: a mask).</summary>
        internal Dictionary<int, int> Props = new Dictionary<int, int>();
        internal VehicleSeat Seat;

        public bool IsPlayer => this == World.State.PlayerPed;
        public Vehicle CurrentVehicle { get; internal set; }
        public bool IsInVehicle() => CurrentVehicle != null;
        public bool IsInVehicle(Vehicle vehicle) => CurrentVehicle != null && CurrentVehicle == vehicle;
        public bool IsOnFoot => CurrentVehicle == null;
        public bool CanBeTargetted { get; set; } = true;
        public bool IsEnemy { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public TaskInvoker Task => new TaskInvoker(this, null);

        /// <summary>In a vehicle a ped is where the vehicle is; moving a ped takes it out of its vehicle.</summary>
        public override Vector3 Position
        {
            get => CurrentVehicle != null ? CurrentVehicle.Position : base.Position;
            set { LeaveVehicleNow(); base.Position = value; }
        }

        /// <summary>Puts the ped straight into the seat; whoever sat there gets out.</summary>
        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            if (vehicle == null || !vehicle.Exists()) return;
            LeaveVehicleNow();
            if (vehicle.Occupants.TryGetValue(seat, out Ped other)) other.LeaveVehicleNow();
            vehicle.Occupants[seat] = this;
            CurrentVehicle = vehicle;
            Seat = seat;
            Tasks.Clear();
        }

        /// <summary>Gets out and stands beside the vehicle (on the seat's side).</summary>
        internal void LeaveVehicleNow()
        {
            Vehicle vehicle = CurrentVehicle;
            if (vehicle == null) return;
            vehicle.Occupants.Remove(Seat);
            CurrentVehicle = null;
            Vector3 side = vehicle.RightVector * (Seat == VehicleSeat.Driver ? -2f : 2f);
            base.Position = vehicle.Position + side;
            Heading = vehicle.Heading;
        }

        public override void Delete()
        {
            LeaveVehicleNow();
            base.Delete();
        }
    }

    public sealed class Player
    {
        public Ped Character => World.State.PlayerPed;
        public int Money { get; set; }
        public int WantedLevel { get; set; }
    }
}
