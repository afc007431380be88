// Stand-in for the game's functions called by hash: what each one does to the world, worked out from its callers.
// Getters and setters of the same value read and write the same state (a vehicle's look in its Mods, the IPLs,
// the interiors' entity sets). A hash no caller has needed yet throws NotImplementedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    internal static partial class Natives
    {
        /// <summary>The arguments of one call, read by position.</summary>
        internal sealed class Args
        {
            readonly InputArgument[] a;
            public Args(InputArgument[] a) { this.a = a ?? new InputArgument[0]; }
            public int Count => a.Length;
            object V(int i) => i < a.Length ? a[i]?.Value : null;
            public int Int(int i) => Convert.ToInt32(V(i), CultureInfo.InvariantCulture);
            public float Float(int i) => Convert.ToSingle(V(i), CultureInfo.InvariantCulture);
            public bool Bool(int i) => Convert.ToBoolean(V(i), CultureInfo.InvariantCulture);
            public string Str(int i) => V(i) as string;
            public Vector3 Vec(int i) => new Vector3(Float(i), Float(i + 1), Float(i + 2));
            public void Out(int i, object value) => ((OutputArgument)a[i]).Set(value);
            public Entity Entity(int i) => World.State.Entities.FirstOrDefault(e => e.Handle == Int(i));
            public Vehicle Vehicle(int i) => Entity(i) as Vehicle;
            public VehicleModCollection Mods(int i) => Vehicle(i)?.Mods;
            public Ped Ped(int i) => Entity(i) as Ped;
        }

        // Raw hashes whose meaning comes from their callers.
        const ulong HelpBegin = 0x8509B634FBE7DA11, HelpAddText = 0x6C188BE134E074AA, HelpEnd = 0x238FFE5C7B0498A6;
        const ulong PropIndex = 0x898CC20EA75BACD8; // (ped, slot): the prop worn there, -1 for none (slot 0: a mask)
        const ulong ShowroomCar = 0x3E8C8727991A8A0B; // (vehicle, bool): set on showroom cars, cleared when bought
        const ulong MansionStreamA = 0x07503F7948F491A7, MansionStreamB = 0x4448EB75B4904BDB; // (x, y, z) after a mansion's IPLs change

        static readonly Dictionary<ulong, Func<Args, object>> table = new Dictionary<ulong, Func<Args, object>>();

        static void On(Hash hash, Func<Args, object> f) => table[(ulong)hash] = f;
        static void On(ulong hash, Func<Args, object> f) => table[hash] = f;
        static void Do(Hash hash, Action<Args> f) => table[(ulong)hash] = a => { f(a); return null; };
        static void Do(ulong hash, Action<Args> f) => table[hash] = a => { f(a); return null; };

        internal static object Invoke(Hash hash, InputArgument[] arguments)
        {
            // Any hash with no entry in the table throws here. The game would run its native
            // instead.
            if (!table.TryGetValue((ulong)hash, out Func<Args, object> f))
                throw new NotImplementedException("Game function " + (Enum.IsDefined(typeof(Hash), hash) ? hash.ToString() : "0x" + ((ulong)hash).ToString("X16")));
            return f(new Args(arguments));
        }

        static WorldState S => World.State;

        static Interior InteriorById(int id)
        {
            if (!S.Interiors.TryGetValue(id, out Interior interior)) S.Interiors[id] = interior = new Interior { Id = id };
            return interior;
        }

        static int[] Rgb(Args a, int first) => new[] { a.Int(first), a.Int(first + 1), a.Int(first + 2) };
        static void OutRgb(Args a, int first, int[] rgb)
        {
            rgb = rgb ?? new[] { 0, 0, 0 };
            for (int i = 0; i < 3; i++) a.Out(first + i, rgb[i]);
        }

        static Natives()
        {
            // The game and its map
            Do(Hash.ON_ENTER_SP, a => S.SinglePlayer = true);
            Do(Hash.SET_INSTANCE_PRIORITY_MODE, a => S.InstancePriorityMode = a.Bool(0));
            Do(Hash.REQUEST_IPL, a => S.Ipls.Add(a.Str(0)));
            Do(Hash.REMOVE_IPL, a => S.Ipls.Remove(a.Str(0)));
            On(Hash.IS_IPL_ACTIVE, a => S.Ipls.Contains(a.Str(0)));
            Do(MansionStreamA, a => { });
            Do(MansionStreamB, a => { });
            On(Hash.GET_INTERIOR_AT_COORDS, a =>
            {
                Vector3 p = a.Vec(0);
                // The game finds the interior that holds the point. Here it is the first listed
                // interior within 50 m whose IPL, if it has one, is loaded, and 0 when there is
                // none.
                return S.Interiors.Values.Where(i => i.Position != Vector3.Zero && (i.Ipl == null || S.Ipls.Contains(i.Ipl)) && i.Position.DistanceTo(p) < 50f)
                    .Select(i => i.Id).FirstOrDefault();
            });
            // In this stub this does nothing. Entity set changes are read straight from the
            // Interior, while the game needs this call to show them.
            Do(Hash.REFRESH_INTERIOR, a => { });
            Do(Hash.ACTIVATE_INTERIOR_ENTITY_SET, a => InteriorById(a.Int(0)).EntitySets.Add(a.Str(1)));
            Do(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, a => InteriorById(a.Int(0)).EntitySets.Remove(a.Str(1)));
            Do(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, a => InteriorById(a.Int(0)).Tints[a.Str(1)] = a.Count > 2 ? a.Int(2) : 0);
            On(Hash.GET_RANDOM_INT_IN_RANGE, a => World.Random.Next(a.Int(0), a.Int(1)));
            Do(Hash.CLEAR_AREA_OF_VEHICLES, a =>
            {
                Vector3 p = a.Vec(0);
                float radius = a.Float(3);
                foreach (Vehicle v in World.GetAllVehicles())
                    if (v.Position.DistanceTo(p) <= radius && !v.IsPersistent && v.Occupants.Count == 0) v.Delete();
            });

            // What is drawn this frame
            Do(HelpBegin, a => S.HelpBeingBuilt = "");
            Do(HelpAddText, a => S.HelpBeingBuilt = (S.HelpBeingBuilt ?? "") + a.Str(0));
            Do(HelpEnd, a => { S.HelpThisFrame = S.HelpBeingBuilt; S.HelpBeingBuilt = null; });
            // Only the type, the position, the X scale (argument 10) and the red, green and blue
            // values (13 to 15) are kept. The game also uses the direction, rotation, the other
            // scales, alpha and the flags.
            Do(Hash.DRAW_MARKER, a => S.MarkersThisFrame.Add(new Marker
            {
                Type = a.Int(0), Position = a.Vec(1), Scale = a.Float(10), Color = $"{a.Int(13)},{a.Int(14)},{a.Int(15)}"
            }));

            // Peds
            On(PropIndex, a => a.Ped(0) != null && a.Ped(0).Props.TryGetValue(a.Int(1), out int index) ? index : -1);

            // A vehicle's mods
            Do(ShowroomCar, a => { if (a.Vehicle(0) != null) a.Vehicle(0).Flags[ShowroomCar] = a.Bool(1); });
            // The kit index argument is ignored, and any call installs the kit. The game fits the
            // kit with the given index.
            Do(Hash.SET_VEHICLE_MOD_KIT, a => a.Mods(0).InstallModKit());
            On(Hash.GET_NUM_VEHICLE_MODS, a => a.Mods(0).ModCount(a.Int(1)));
            On(Hash.GET_VEHICLE_MOD, a => a.Mods(0).ModSlots[a.Int(1)]);
            Do(Hash.SET_VEHICLE_MOD, a => a.Mods(0).SetMod(a.Int(1), a.Int(2), a.Count > 3 && a.Bool(3)));
            On(Hash.GET_VEHICLE_MOD_VARIATION, a => a.Mods(0).CustomTyres.Contains(a.Int(1)));
            On(Hash.IS_TOGGLE_MOD_ON, a => a.Mods(0).Toggles.Contains(a.Int(1)));
            On(Hash.TOGGLE_VEHICLE_MOD, a => { a.Mods(0).ToggleMod(a.Int(1), a.Bool(2)); return true; });
            Do(Hash.SET_VEHICLE_WHEEL_TYPE, a => a.Mods(0).WheelType = (VehicleWheelType)a.Int(1));
            On(Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, a => (int)a.Mods(0).LicensePlateStyle);
            Do(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, a => a.Mods(0).LicensePlateStyle = (LicensePlateStyle)a.Int(1));
            On(Hash.GET_VEHICLE_TYRES_CAN_BURST, a => a.Mods(0).TyresCanBurst);
            Do(Hash.SET_VEHICLE_TYRES_CAN_BURST, a => a.Mods(0).TyresCanBurst = a.Bool(1));
            On(Hash.GET_VEHICLE_WINDOW_TINT, a => (int)a.Mods(0).WindowTint);
            Do(Hash.SET_VEHICLE_WINDOW_TINT, a => a.Mods(0).WindowTint = (VehicleWindowTint)a.Int(1));
            On(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, a => a.Mods(0).Neons[a.Int(1)]);
            Do(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, a => a.Mods(0).Neons[a.Int(1)] = a.Bool(2));
            Do(Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR, a => OutRgb(a, 1, a.Mods(0).NeonColor));
            Do(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, a => a.Mods(0).NeonColor = Rgb(a, 1));
            On(Hash.GET_VEHICLE_XENON_LIGHTS_COLOR, a => a.Mods(0).XenonColor);
            Do(Hash.SET_VEHICLE_XENON_LIGHTS_COLOR, a => a.Mods(0).XenonColor = a.Int(1));
            Do(Hash.GET_VEHICLE_TYRE_SMOKE_COLOR, a => OutRgb(a, 1, a.Mods(0).TyreSmokeColor));
            Do(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, a => a.Mods(0).TyreSmokeColor = Rgb(a, 1));

            // A vehicle's colours: a custom colour reads 0,0,0 until one is set
            Do(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, a => OutRgb(a, 1, a.Mods(0).CustomPrimary));
            Do(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, a => a.Mods(0).CustomPrimary = Rgb(a, 1));
            Do(Hash.CLEAR_VEHICLE_CUSTOM_PRIMARY_COLOUR, a => a.Mods(0).CustomPrimary = null);
            Do(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, a => OutRgb(a, 1, a.Mods(0).CustomSecondary));
            Do(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, a => a.Mods(0).CustomSecondary = Rgb(a, 1));
            Do(Hash.CLEAR_VEHICLE_CUSTOM_SECONDARY_COLOUR, a => a.Mods(0).CustomSecondary = null);
            Do(Hash.GET_VEHICLE_EXTRA_COLOURS, a => { a.Out(1, (int)a.Mods(0).PearlescentColor); a.Out(2, (int)a.Mods(0).RimColor); });
            Do(Hash.SET_VEHICLE_EXTRA_COLOURS, a => { a.Mods(0).PearlescentColor = (VehicleColor)a.Int(1); a.Mods(0).RimColor = (VehicleColor)a.Int(2); });
            Do(Hash.GET_VEHICLE_INTERIOR_COLOUR, a => a.Out(1, (int)a.Mods(0).TrimColor));
            Do(Hash.SET_VEHICLE_INTERIOR_COLOUR, a => a.Mods(0).TrimColor = (VehicleColor)a.Int(1));
            Do(Hash.GET_VEHICLE_DASHBOARD_COLOUR, a => a.Out(1, (int)a.Mods(0).DashboardColor));
            Do(Hash.SET_VEHICLE_DASHBOARD_COLOUR, a => a.Mods(0).DashboardColor = (VehicleColor)a.Int(1));
            VehicleModTexts();
        }
    }
}
