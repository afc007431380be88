// Stand-in for the game's script host API: GTA.Vehicle, a car made from a catalogue model, with its whole look in Mods.
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
            ModelInfo info = model.Info;
            Mods = new VehicleModCollection(this);
            Mods.PrimaryColor = (VehicleColor)info.Primary;
            Mods.SecondaryColor = (VehicleColor)info.Secondary;
            Mods.LicensePlate = World.RandomPlate();
            if (info.IsBike) Mods.WheelType = VehicleWheelType.BikeWheels;
            foreach (int extra in info.Extras) Extras[extra] = extra == info.Extras[0];
        }

        internal ModelInfo Info => Model.Info;
        internal Dictionary<VehicleSeat, Ped> Occupants = new Dictionary<VehicleSeat, Ped>();
        /// <summary>Extras the model has, and whether each is on.</summary>
        internal Dictionary<int, bool> Extras = new Dictionary<int, bool>();
        internal bool Destroyed;

        public VehicleModCollection Mods { get; }
        public string DisplayName => Info.DisplayName;
        public string LocalizedName => Info.LocalizedName;
        public VehicleClass ClassType => Info.Class;
        public bool IsBike => Info.IsBike;
        public Ped Driver => Occupants.TryGetValue(VehicleSeat.Driver, out Ped p) ? p : null;

        public bool IsEngineRunning { get; set; }
        /// <summary>Metres per second; set while a ped drives it somewhere.</summary>
        public float Speed { get; internal set; }
        public bool IsStopped => Speed == 0f;
        public bool IsConsideredDestroyed => Destroyed;
        public bool HasDamageDecals { get; internal set; }
        public float DirtLevel { get; set; }
        public VehicleLockStatus LockStatus { get; set; } = VehicleLockStatus.Unlocked;
        public bool NeedsToBeHotwired { get; set; }
        public bool IsAlarmSet { get; set; }
        public bool IsAlarmSounding { get; private set; }
        public bool AreLightsOn { get; set; }
        public bool IsAxlesStrong { get; set; }
        public RadioStation RadioStation { get; set; }

        public bool ExtraExists(int extra) => Extras.ContainsKey(extra);
        public bool IsExtraOn(int extra) => Extras.TryGetValue(extra, out bool on) && on;
        public void ToggleExtra(int extra, bool on) { if (Extras.ContainsKey(extra)) Extras[extra] = on; }

        public void Wash() => DirtLevel = 0f;
        public void Repair() { HasDamageDecals = false; Health = 1000; }
        /// <summary>
        /// In this stub the horn never sounds. The game sounds the horn for the given duration.
        /// </summary>
        public void SoundHorn(int duration) { }
        public void StartAlarm() { if (IsAlarmSet) IsAlarmSounding = true; }

        /// <summary>The stand-in's world is flat and every road is a street: the car stays where it stands.</summary>
        public void PlaceOnGround() { }
        public void PlaceOnNextStreet() { }

        public override void Delete()
        {
            foreach (Ped ped in new List<Ped>(Occupants.Values)) ped.LeaveVehicleNow();
            base.Delete();
        }
    }

    /// <summary>A vehicle's look: mods and toggles, colours, extras aside (they live on the vehicle), neons, plate, tint, wheels, tyres.</summary>
    public sealed class VehicleModCollection
    {
        internal VehicleModCollection(Vehicle vehicle) { this.vehicle = vehicle; for (int i = 0; i < ModSlots.Length; i++) ModSlots[i] = -1; }

        readonly Vehicle vehicle;
        internal bool KitInstalled;
        internal int[] ModSlots = new int[54];
        /// <summary>Custom tyres on the wheel slots (23 front, 24 rear).</summary>
        internal HashSet<int> CustomTyres = new HashSet<int>();
        internal HashSet<int> Toggles = new HashSet<int>();
        internal int[] CustomPrimary, CustomSecondary;
        internal bool[] Neons = new bool[4];
        internal int[] NeonColor = { 255, 0, 255 };
        internal int[] TyreSmokeColor = { 255, 255, 255 };
        internal int XenonColor = 255;
        internal bool TyresCanBurst = true;

        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public VehicleColor TrimColor { get; set; }
        public VehicleColor DashboardColor { get; set; }
        public string LicensePlate { get; set; } = "";
        public LicensePlateStyle LicensePlateStyle { get; set; }
        public VehicleWheelType WheelType { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public int LiveryCount => vehicle.Info.LiveryCount;
        int livery = -1;
        public int Livery { get => livery; set { if (value >= -1 && value < LiveryCount) livery = value; } }

        /// <summary>Mods can only be fitted once a mod kit is on the car.</summary>
        public void InstallModKit() => KitInstalled = true;

        public bool IsNeonLightsOn(VehicleNeonLight light) => Neons[(int)light];
        public void SetNeonLightsOn(VehicleNeonLight light, bool on) => Neons[(int)light] = on;

        internal int ModCount(int slot) => vehicle.Info.ModCounts.TryGetValue(slot, out int n) ? n : 0;

        internal void SetMod(int slot, int index, bool customTyres)
        {
            if (!KitInstalled || slot < 0 || slot >= ModSlots.Length || index < -1 || index >= ModCount(slot)) return;
            ModSlots[slot] = index;
            if (slot == 23 || slot == 24) { if (customTyres) CustomTyres.Add(slot); else CustomTyres.Remove(slot); }
        }

        internal void ToggleMod(int slot, bool on)
        {
            if (!KitInstalled) return;
            if (on) Toggles.Add(slot); else Toggles.Remove(slot);
        }
    }
}
