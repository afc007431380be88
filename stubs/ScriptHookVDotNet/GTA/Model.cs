// Stand-in for the game's script host API: GTA.Model and the stand-in's small model catalogue.
// A model is named by a hash; a name hashes to it (case does not matter). Only catalogue models are valid.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GTA
{
    public struct Model
    {
        public int Hash { get; }

        public Model(int hash) { Hash = hash; }
        public Model(string name) { Hash = HashName(name); }
        public Model(PedHash hash) { Hash = (int)hash; }

        public static implicit operator Model(int hash) => new Model(hash);
        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator Model(PedHash hash) => new Model(hash);

        internal ModelInfo Info => ModelInfo.Find(Hash);
        public bool IsValid => Info != null;
        public bool IsInCdImage => Info != null;
        public bool IsVehicle => Info?.IsVehicle == true;
        public bool IsPed => Info != null && !Info.IsVehicle;
        public bool IsLoaded => World.State.LoadedModels.Contains(Hash);

        /// <summary>Streams the model in; the stand-in has it at once.</summary>
        public void Request() { if (IsValid) World.State.LoadedModels.Add(Hash); }
        /// <summary>
        /// The timeout is ignored and the answer comes at once, whereas the host library yields
        /// frame by frame until the model loads or the timeout runs out.
        /// </summary>
        public bool Request(int timeout) { Request(); return IsLoaded; }
        public void MarkAsNoLongerNeeded() => World.State.LoadedModels.Remove(Hash);

        public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
        public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;
        public override bool Equals(object obj) => obj is Model m && m.Hash == Hash;
        public override int GetHashCode() => Hash;
        /// <summary>
        /// Catalogue models print by name here; the host library's Model prints its hash in
        /// hexadecimal.
        /// </summary>
        public override string ToString() => Info?.Name ?? "0x" + Hash.ToString("X8");

        /// <summary>The name hash: a one-at-a-time hash of the lower-case name.</summary>
        internal static int HashName(string name)
        {
            uint h = 0;
            foreach (byte c in Encoding.UTF8.GetBytes((name ?? "").ToLowerInvariant()))
            {
                h += c; h += h << 10; h ^= h >> 6;
            }
            h += h << 3; h ^= h >> 11; h += h << 15;
            return (int)h;
        }
    }

    /// <summary>One catalogue entry: a vehicle (with its class, extras, mod slots and default look) or a ped.</summary>
    internal class ModelInfo
    {
        public string Name;
        public int Hash;
        public bool IsVehicle;
        public string LocalizedName;
        public VehicleClass Class;
        public bool IsBike;
        public int[] Extras = new int[0];
        /// <summary>Mod slot number to the number of mods for it.</summary>
        public Dictionary<int, int> ModCounts = new Dictionary<int, int>();
        public int LiveryCount;
        public int Primary, Secondary;

        public string DisplayName => Name.ToUpperInvariant();

        static readonly Dictionary<int, int> CarMods = new Dictionary<int, int>
        {
            { 0, 3 }, { 1, 2 }, { 2, 2 }, { 3, 2 }, { 4, 2 }, { 7, 3 }, { 11, 4 }, { 12, 3 }, { 13, 3 }, { 15, 4 }, { 16, 5 }, { 23, 10 }
        };
        static readonly Dictionary<int, int> BikeMods = new Dictionary<int, int>
        {
            { 4, 2 }, { 11, 4 }, { 12, 3 }, { 13, 3 }, { 15, 4 }, { 16, 5 }, { 23, 8 }, { 24, 8 }
        };

        static ModelInfo Car(string name, string localized, VehicleClass cls, int primary, int secondary, int[] extras, int liveries = 0) =>
            new ModelInfo { Name = name, Hash = Model.HashName(name), IsVehicle = true, LocalizedName = localized, Class = cls, Extras = extras, ModCounts = CarMods, LiveryCount = liveries, Primary = primary, Secondary = secondary };

        static ModelInfo Ped(string name, int hash) => new ModelInfo { Name = name, Hash = hash };

        internal static readonly List<ModelInfo> All = new List<ModelInfo>
        {
            Car("kestrel", "Kestrel", VehicleClass.Sports, 27, 0, new[] { 1 }),
            Car("zephyr", "Zephyr", VehicleClass.Super, 111, 0, new int[0]),
            Car("vireo", "Vireo", VehicleClass.Sedans, 4, 4, new[] { 1, 2 }),
            Car("bramble", "Bramble", VehicleClass.Compacts, 64, 111, new[] { 1 }),
            Car("granite", "Granite", VehicleClass.SUVs, 0, 0, new[] { 1, 2 }),
            Car("thunder", "Thunder", VehicleClass.Muscle, 38, 0, new int[0], 3),
            Car("hauler", "Hauler", VehicleClass.Vans, 111, 111, new[] { 2, 5 }),
            new ModelInfo { Name = "sparrow", Hash = Model.HashName("sparrow"), IsVehicle = true, LocalizedName = "Sparrow", Class = VehicleClass.Motorcycles, IsBike = true, ModCounts = BikeMods, Primary = 0, Secondary = 0 },
            Ped("michael", (int)PedHash.Michael),
            Ped("franklin", (int)PedHash.Franklin),
            Ped("trevor", (int)PedHash.Trevor),
            // The salesmen and the mechanic the script creates by number.
            Ped("salesman_a", 691061163), Ped("salesman_b", -1589423867), Ped("salesman_c", 776079908), Ped("salesman_d", -1755309778),
            Ped("salesman_e", -1280051738), Ped("salesman_f", -2063996617), Ped("salesman_g", 1704428387),
            Ped("mechanic", 1476581877),
        };

        internal static ModelInfo Find(int hash) => All.FirstOrDefault(m => m.Hash == hash);
    }
}
