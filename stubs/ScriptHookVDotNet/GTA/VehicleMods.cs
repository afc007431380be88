// Stand-in for the game's vehicle mod texts: the names of the mod slots, the text labels of each catalogue model's
// mods, rims (per wheel type) and liveries, and the game text a label stands for. The tuning menu reads them by hash:
// a slot name by (vehicle, slot), a mod's label by (vehicle, slot, index), a livery's label by (vehicle, index),
// a label's text by (label), which reads "NULL" for a label with no text; whether a label has text by (label).
// The third rim of each wheel type has no text.
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    internal static class ModTexts
    {
        /// <summary>Slot number to its name, then the names of the parts it offers (as many as a model's count).</summary>
        static readonly Dictionary<int, string[]> Slots = new Dictionary<int, string[]>
        {
            { 0, new[] { "Spoiler", "Lip Spoiler", "Ducktail", "Race Wing" } },
            { 1, new[] { "Front Bumper", "Splitter Bumper", "Vented Bumper" } },
            { 2, new[] { "Rear Bumper", "Diffuser Bumper", "Tow Bumper" } },
            { 3, new[] { "Side Skirt", "Low Skirts", "Wide Skirts" } },
            { 4, new[] { "Exhaust", "Twin Tips", "Side Pipes" } },
            { 7, new[] { "Hood", "Vented Hood", "Scoop Hood", "Carbon Hood" } },
            { 23, new[] { "Front Wheels" } },
            { 24, new[] { "Back Wheels" } },
        };

        static readonly string[] RimCategories = { "Sport", "Muscle", "Lowrider", "SUV", "Offroad", "Tuner", "Bike", "Luxury", "Classic", "Custom", "Open", "Street", "Track" };
        static readonly string[] RimStyles = { "Blade", "Spoke", null, "Star", "Split", "Dish", "Turbine", "Razor", "Twin", "Cross" };

        /// <summary>Liveries with a name, by model; a null leaves that livery without text.</summary>
        static readonly Dictionary<string, string[]> Liveries = new Dictionary<string, string[]>
        {
            { "thunder", new[] { "Flame Job", "Racing Stripes", null } },
        };

        /// <summary>Game text by label.</summary>
        static readonly Dictionary<string, string> Text = new Dictionary<string, string>();

        static ModTexts()
        {
            foreach (ModelInfo model in ModelInfo.All.Where(m => m.IsVehicle))
            {
                foreach (KeyValuePair<int, int> slot in model.ModCounts.Where(s => s.Key != 23 && s.Key != 24 && Slots.ContainsKey(s.Key)))
                    for (int k = 0; k < slot.Value; k++) Text[Label(model, slot.Key, k)] = Slots[slot.Key][k + 1];
                if (Liveries.TryGetValue(model.Name, out string[] names))
                    for (int k = 0; k < names.Length; k++) if (names[k] != null) Text[LiveryLabel(model, k)] = names[k];
            }
            for (int type = 0; type < RimCategories.Length; type++)
                for (int k = 0; k < RimStyles.Length; k++) if (RimStyles[k] != null) Text[RimLabel(type, k)] = RimCategories[type] + " " + RimStyles[k];
        }

        static string Label(ModelInfo model, int slot, int index) => $"{model.DisplayName}_MOD{slot}_{index}";
        static string RimLabel(int wheelType, int index) => $"WHEEL{wheelType}_{index}";
        static string LiveryLabel(ModelInfo model, int index) => $"{model.DisplayName}_LIV{index}";

        /// <summary>The slot's name, empty for a slot the game gives no name.</summary>
        internal static string SlotName(int slot) => Slots.TryGetValue(slot, out string[] names) ? names[0] : "";

        /// <summary>A mod's label; rims are named by the car's current wheel type.</summary>
        internal static string ModLabel(Vehicle car, int slot, int index) =>
            slot == 23 || slot == 24 ? RimLabel((int)car.Mods.WheelType, index) : Label(car.Info, slot, index);

        internal static string LiveryLabel(Vehicle car, int index) => LiveryLabel(car.Info, index);

        internal static bool Exists(string label) => label != null && Text.ContainsKey(label);

        internal static string TextOf(string label) => Exists(label) ? Text[label] : "NULL";
    }
}

namespace GTA.Native
{
    internal static partial class Natives
    {
        const ulong ModSlotName = 0x51F0FEB9F6AE98C0; // (vehicle, slot): the slot's name
        const ulong LabelText = 0x7B5280EBA9840C72;   // (label): the game text of a label

        static void VehicleModTexts()
        {
            On(ModSlotName, a => ModTexts.SlotName(a.Int(1)));
            On(Hash.GET_MOD_TEXT_LABEL, a => ModTexts.ModLabel(a.Vehicle(0), a.Int(1), a.Int(2)));
            On(Hash.GET_LIVERY_NAME, a => ModTexts.LiveryLabel(a.Vehicle(0), a.Int(1)));
            On(Hash.DOES_TEXT_LABEL_EXIST, a => ModTexts.Exists(a.Str(0)));
            On(LabelText, a => ModTexts.TextOf(a.Str(0)));
        }
    }
}
