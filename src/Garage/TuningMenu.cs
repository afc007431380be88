/*
 * Builds a LemonUI menu tree in which the player buys performance, bodywork, wheel, paint,
 * lighting and extra upgrades for one vehicle, paying from Game.Player.Money. The constructor
 * creates the menus up front in one ObjectPool. It wires events so that opening a child hides its
 * parent and closing the child shows the parent again; rim menus are built on demand. Option menus
 * come from GenerateModificationSubMenu and paint menus from the two color builders. These preview
 * a choice on the car as soon as it is highlighted, remember the last paid value and write that
 * value back on close. Update must run every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

using LemonUI;
using LemonUI.Menus;

namespace Garage
{
    /// <summary>
    /// Each instance serves only the vehicle handed to its constructor. Every event handler
    /// registered below reaches that vehicle through the car field and reaches the shared menus
    /// through the fields of this instance.
    /// </summary>
    class TuningMenu
    {
        /// <summary>
        /// Pool that holds every menu of this tree; Update calls Process on it each frame, and the
        /// rim menus are added to it and removed from it while the game runs.
        /// </summary>
        ObjectPool MainObjectPool;
        Vehicle veh;
        public NativeMenu MainMenu;
        NativeMenu PerformanceMenu;
        NativeMenu BodyworkMenu;
        NativeMenu WheelsMenu;
        NativeMenu ResprayMenu;
        NativeMenu LightingMenu;

        NativeItem PerformanceButton;
        NativeItem BodyworkButton;
        NativeItem WheelsButton;
        NativeItem ResprayButton;
        NativeItem LightingButton;
        NativeItem EngineButton;
        NativeMenu EngineMenu;
        List<NativeItem> EngineOptions;
        NativeItem TurboButton;
        NativeMenu TurboMenu;
        List<NativeItem> TurboOptions;
        NativeItem TransmissionButton;
        NativeMenu GearboxMenu;
        List<NativeItem> GearboxOptions;
        NativeItem BrakesButton;
        NativeMenu BrakesMenu;
        List<NativeItem> BrakesOptions;
        NativeItem SuspensionButton;
        NativeMenu SuspensionMenu;
        List<NativeItem> SuspensionOptions;
        NativeItem ArmorButton;
        NativeMenu ArmorMenu;
        List<NativeItem> ArmorOptions;
        NativeItem TintButton;
        NativeMenu TintMenu;
        List<NativeItem> TintOptions;
        NativeItem PlateTypeButton;
        NativeMenu PlateTypeMenu;
        List<NativeItem> PlateTypeOptions;
        NativeItem PlateText;
        List<NativeItem> BodyModButtons;
        List<NativeMenu> BodyModMenus;
        NativeItem RimsButton;
        NativeMenu RimsMenu;
        List<NativeItem> RimCategoriesButtons;
        NativeItem TiresButton;
        NativeMenu TiresMenu;
        NativeItem CustomTiresButton;
        NativeMenu CustomTiresMenu;
        List<NativeItem> CustomTiresButtons;
        NativeItem BulletproofTiresButton;
        NativeMenu BulletproofTiresMenu;
        List<NativeItem> BulletproofTiresButtons;
        NativeItem TireSmokeButton;
        NativeMenu TireSmokeMenu;
        List<NativeItem> TireSmokeButtons;
        NativeItem PrimaryColorButton;
        NativeMenu PrimaryColorMenu;
        List<NativeItem> PrimaryColorOptions;
        NativeItem SecondaryColorButton;
        NativeMenu SecondaryColorMenu;
        List<NativeItem> SecondaryColorOptions;
        NativeItem PearlescentColorButton;
        NativeMenu PearlescentColorMenu;
        List<NativeItem> PearlescentColorOptions;
        NativeItem RimColorButton;
        NativeMenu RimColorMenu;
        List<NativeItem> RimColorOptions;
        NativeItem TrimColorButton;
        NativeMenu TrimColorMenu;
        List<NativeItem> TrimColorOptions;
        NativeItem DashboardColorButton;
        NativeMenu DashboardColorMenu;
        List<NativeItem> DashboardColorOptions;
        NativeListItem LiveryItem;
        NativeItem TireSmokeColorButton;
        NativeMenu TireSmokeColorMenu;
        List<NativeItem> TireSmokeColorOptions;

        NativeItem UnderglowButton;
        NativeItem HeadlightButton;
        NativeMenu XenonLightsMenu;

        NativeItem ExtrasButton;
        List<NativeItem> ExtrasOptions;
        NativeItem RepairItem;

        /// <summary>
        /// The vehicle being tuned; every native call, Mods read and Mods write in this class goes
        /// through this field.
        /// </summary>
        Vehicle car;
        string DisplayName;

        /// <summary>
        /// Price steps for the ranked upgrade menus. GenerateModificationSubMenu charges base × row
        /// position, so with the engine base of 3000 the rows Stock, Basic, Upgraded, Advanced and
        /// Proffessional cost $0, $3000, $6000, $9000 and $12000.
        /// </summary>
        int EngineUpgradeBaseValue = 3000;
        int GearboxUpgradeBaseValue = 5000;
        int TurboUpgradeBaseValue = 15000;
        int BrakesUpgradeBaseValue = 2000;
        int SuspensionUpgradeBaseValue = 1000;
        int ArmorUpgradeBaseValue = 7000;
        int TintUpgradeBaseValue = 250;
        int BodyworkUpgradeBaseValue = 500;
        int PlateStyleUpgradeBaseValue = 200;

        /// <summary>
        /// Set while a loop-built bodywork mod menu or a rim menu is open. The parent Closed
        /// handlers read these flags because those child menus are created inside loops, and no
        /// named field exists whose Visible state could be tested instead.
        /// </summary>
        bool isBodyworkSubMenuOpen = false;
        bool isWheelSubMenuOpen = false;

        /// <summary>
        /// Rim color names mapped to paint indices; GenerateFixedColorSubMenu in "rims" mode shows
        /// these keys as list entries and writes the chosen value to car.Mods.RimColor.
        /// </summary>
        Dictionary<string, int> rimsColors = new Dictionary<string, int>()
        {
            {"Alloy", 156}, {"Black", 0}, {"Carbon Black", 1}, {"Anthracite Black", 11}, {"Black Steel", 2},
            {"Stone Silver", 8}, {"Frost White", 122}, {"Red", 27}, {"Blaze Red", 30}, {"Garnet Red", 45},
            {"Candy Red", 35}, {"Sunset Red", 33}, {"Salmon Pink", 136}, {"Hot Pink", 135}, {"Sunrise Orange", 36},
            {"Orange", 41}, {"Bright Orange", 138}, {"Gold", 37}, {"Straw Brown", 99}, {"Dark Copper", 90},
            {"Dark Ivory", 95}, {"Dark Brown", 115}, {"Bronze", 109}, {"Dark Earth", 153}, {"Desert Tan", 154},
            {"Yellow", 88}, {"Race Yellow", 89}, {"Yellow Bird", 91}, {"Lime Green", 55}, {"Pea Green", 125}, {"Green", 53},
            {"Dark Green", 56}, {"Olive Green", 151}, {"Midnight Blue", 82}, {"Royal Blue", 64}, {"Baby Blue", 87},
            {"Bright Blue", 70}, {"Fluorescent Blue", 140}, {"Slate Blue", 81}, {"Schafter Purple", 145}, {"Midnight Purple", 142},
        };
        /// <summary>
        /// Trim color names mapped to paint indices; the "interior" fixed color menu lists these
        /// keys and writes the chosen value to car.Mods.TrimColor.
        /// </summary>
        Dictionary<string, int> interiorColors = new Dictionary<string, int>()
        {
            {"Black", 0}, {"Graphite", 1}, {"Anthracite Black", 11}, {"Black Steel", 2}, {"Dark Steel", 3}, {"Bluish Silver", 5},
            {"Rolled Steel", 6}, {"Shadow Silver", 7}, {"Stone Silver", 8}, {"Midnight Silver", 9}, {"Cast Iron Silver", 10}, {"Red", 27},
            {"Torino Red", 28}, {"Lava Red", 150}, {"Blaze Red", 30}, {"Grace Red", 31}, {"Garnet Red", 32},
            {"Sunset Red", 33}, {"Cabernet Red", 34}, {"Wine Red", 143}, {"Candy Red", 35}, {"Pfister Pink", 137},
            {"Salmon Pink", 136}, {"Sunrise Orange", 36}, {"Orange", 38}, {"Bright Orange", 138}, {"Bronze", 90}, {"Yellow", 88},
            {"Race Yellow", 89}, {"Dew Yellow", 91}, {"Dark Green", 49}, {"Racing Green", 50}, {"Sea Green", 51},
            {"Olive Green", 52}, {"Bright Green", 53}, {"Gasoline Green", 54}, {"Lime Green", 92}, {"Midnight Blue", 141},
            {"Galaxy Blue", 61}, {"Dark Blue", 62}, {"Saxon Blue", 63}, {"Mariner Blue", 65}, {"Harbor Blue", 66}, {"Diamond Blue", 67},
            {"Surf Blue", 68}, {"Nautical Blue", 69}, {"Racing Blue", 73}, {"Ultra Blue", 70}, {"Light Blue", 74},
            {"Chocolate Brown", 96}, {"Bison Brown", 101}, {"Creek Brown", 95}, {"Feltzer Brown", 94}, {"Maple Brown", 97},
            {"Beechwood Brown", 103}, {"Sienna Brown", 104}, {"Saddle Brown", 98}, {"Moss Brown", 100}, {"Woodbeech Brown", 102},
            {"Straw Brown", 99}, {"Sandy Brown", 105}, {"Bleached Brown", 106}, {"Spinnaker Purple", 72}, {"Midnight Purple", 146},
            {"Bright Purple", 145}, {"Cream", 107}, {"Ice White", 111}, {"Frost White", 112},
        };
        /// <summary>
        /// Dashboard color names mapped to paint indices; the "dashboard" fixed color menu lists
        /// these keys and writes the chosen value to car.Mods.DashboardColor.
        /// </summary>
        Dictionary<string, int> dashColors = new Dictionary<string, int>()
        {
            {"Silver", 4}, {"Bluish Silver", 5}, {"Rolled Steel", 6}, {"Shadow Silver", 7}, {"Ice White", 111}, {"Frost White", 112},
            {"Cream", 107}, {"Sienna Brown", 104}, {"Saddle Brown", 98}, {"Moss Brown", 100}, {"Woodbeech Brown", 102}, {"Straw Brown", 99},
            {"Sandy Brown", 105}, {"Bleached Brown", 106}, {"Gold", 37}, {"Bronze", 90}, {"Yellow", 88}, {"Race Yellow", 89},
            {"Dew Yellow", 91}, {"Orange", 38}, {"Bright Orange", 138}, {"Sunrise Orange", 36}, {"Red", 27}, {"Torino Red", 28},
            {"Formula Red", 29}, {"Lava Red", 150}, {"Blaze Red", 30}, {"Grace Red", 31}, {"Garnet Red", 32}, {"Candy Red", 35},
            {"Hot Pink", 135}, {"Pfister Pink", 137}, {"Salmon Pink", 136}, {"Schafter Purple", 71}, {"Bright Purple", 145},
            {"Saxon Blue", 63}, {"Blue", 64}, {"Mariner Blue", 65}, {"Harbor Blue", 66}, {"Diamond Blue", 67}, {"Surf Blue", 68},
            {"Nautical Blue", 69}, {"Racing Blue", 73}, {"Ultra Blue", 70}, {"Light Blue", 74}, {"Sea Green", 51}, {"Bright Green", 53},
            {"Gasoline Green", 54}, {"Lime Green", 92},
        };
        /// <summary>
        /// Preset paint table shared by the pearlescent menu and the preset lists of the primary
        /// and secondary menus. Some names share one index: 'Gold' and 'Straw Brown' both map to
        /// 99. Reverse lookups keep only the first name seen, so a car with index 99 is shown as
        /// 'Gold'.
        /// </summary>
        Dictionary<string, int> metalic_preset_colors = new Dictionary<string, int>()
        {
            {"Black", 0}, {"Carbon Black", 147}, {"Graphite", 1}, {"Anhracite Black", 11}, {"Black Steel", 2}, {"Dark Steel", 3},
            {"Silver", 4}, {"Bluish Silver", 5}, {"Rolled Steel", 6}, {"Shadow Silver", 7}, {"Stone Silver", 8}, {"Midnight Silver", 9},
            {"Cast Iron Silver", 10}, {"Red", 27}, {"Torino Red", 28}, {"Formula Red", 29}, {"Lava Red", 150}, {"Blaze Red", 30},
            {"Grace Red", 31}, {"Garnet Red", 32}, {"Sunset Red", 33}, {"Cabernet Red", 34},
            {"Wine Red", 143}, {"Candy Red", 35}, {"Hot Pink", 135}, {"Pfsiter Pink", 137}, {"Salmon Pink", 136},
            {"Sunrise Orange", 36}, {"Orange", 38}, {"Bright Orange", 138}, {"Gold", 99}, {"Bronze", 90}, {"Yellow", 88},
            {"Race Yellow", 89}, {"Dew Yellow", 91}, {"Dark Green", 49}, {"Racing Green", 50}, {"Sea Green", 51},
            {"Olive Green", 52}, {"Bright Green", 53}, {"Gasoline Green", 54}, {"Lime Green", 92}, {"Midnight Blue", 141},
            {"Galaxy Blue", 61}, {"Dark Blue", 62}, {"Saxon Blue", 63}, {"Blue", 64}, {"Mariner Blue", 65}, {"Harbor Blue", 66},
            {"Diamond Blue", 67}, {"Surf Blue", 68}, {"Nautical Blue", 69}, {"Racing Blue", 73}, {"Ultra Blue", 70}, {"Light Blue", 74},
            {"Chocolate Brown", 96}, {"Bison Brown", 101}, {"Creek Brown", 95}, {"Feltzer Brown", 94}, {"Maple Brown", 97},
            {"Beechwood Brown", 103}, {"Sienna Brown", 104}, {"Saddle Brown", 98}, {"Moss Brown", 100}, {"Woodbeech Brown", 102},
            {"Straw Brown", 99}, {"Sandy Brown", 105}, {"Bleached Brown", 106}, {"Schafter Purple", 71}, {"Spinnaker Purple", 72},
            {"Midnight Purple", 142}, {"Bright Purple", 145}, {"Cream", 107}, {"Ice White", 111}, {"Frost White", 112}
        };

        /// <summary>
        /// Owning script; SaveGarageCars reads its is_player_in_garage, current_garage and Garages
        /// members.
        /// </summary>
        Main script;

        /// <summary>
        /// Builds the whole tree at once. The repair row, bodywork mod rows, livery list, neon
        /// labels and extras reflect the car as it is at construction time, so later changes to the
        /// car are only picked up by a new TuningMenu. A null obj_pool gives this menu a pool of
        /// its own.
        /// </summary>
        public TuningMenu(Vehicle veh, string DisplayName, Main script, ObjectPool obj_pool = null)
        {
            this.script = script;
            // With a shared pool, processing and hiding in Update act on every menu in that pool,
            // not only on the menus built here.
            if (obj_pool != null) { MainObjectPool = obj_pool; }
            else { MainObjectPool = new ObjectPool(); }
            car = veh;
            this.DisplayName = DisplayName;
            MainMenu = new NativeMenu("Tuning", "Customize your " + car.LocalizedName);
            MainObjectPool.Add(MainMenu);
            // Mouse input is switched off on every menu in this class, so menus are driven by
            // keyboard or controller only.
            MainMenu.UseMouse = false;

            // The repair row is only offered while the car shows damage decals. It costs $500.
            // When the player can't pay, activation does nothing and shows no message; after
            // paying, the car is repaired and washed and the row removes itself from the main
            // menu.
            if (car.HasDamageDecals)
            {
                RepairItem = new NativeItem("Repair", "Repair your vehicle");
                RepairItem.AltTitle = "$500";
                RepairItem.Activated += (sender, e) =>
                {
                    if(Game.Player.Money >= 500)
                    {
                        Game.Player.Money = Game.Player.Money - 500;
                        Game.DoAutoSave();
                        car.Repair();
                        car.Wash();
                        RepairItem.Enabled = false;
                        RepairItem.AltTitle = "";
                        MainMenu.Remove(RepairItem);
                    }
                };
                MainMenu.Add(RepairItem);
            }

            // PERFORMANCE

            PerformanceMenu = new NativeMenu("Performance", "Get some extra horsepower");
            // Each performance entry below follows one pattern. A button goes into this menu and a
            // generated submenu covers one mod slot. The button shows the submenu before hiding
            // this menu, and the submenu's Closed handler shows this menu again.
            MainObjectPool.Add(PerformanceMenu);
            PerformanceMenu.UseMouse = false;

            EngineButton = new NativeItem("Engine Tunes");
            PerformanceMenu.Add(EngineButton);
            EngineOptions = new List<NativeItem>() { new NativeItem("Stock"), new NativeItem("Basic") ,
                new NativeItem("Upgraded"), new NativeItem("Advanced"), new NativeItem("Proffessional") };
            // The engine menu reads and writes mod slot 11. The stock row stands for mod value -1
            // and each later row for the next value from 0.
            EngineMenu = GenerateModificationSubMenu(EngineOptions, "Engine", "Engine upgrades",
                11, EngineUpgradeBaseValue);
            MainObjectPool.Add(EngineMenu);
            EngineMenu.UseMouse = false;
            // The child is made visible before this parent is hidden, so the parent's Closed guard
            // already sees an open child.
            EngineButton.Activated += (s, e) => { EngineMenu.Visible = true; PerformanceMenu.Visible = false; };
            EngineMenu.Closed += (s, e) => { PerformanceMenu.Visible = true; EngineMenu.Visible = false; };

            TurboButton = new NativeItem("Turbo");
            PerformanceMenu.Add(TurboButton);
            TurboOptions = new List<NativeItem>() { new NativeItem("No Turbo"), new NativeItem("Turbocharged") };
            // Turbo is a toggle mod on slot 18 with two rows: 'No Turbo' is free and
            // 'Turbocharged' costs the base of 15000.
            TurboMenu = GenerateModificationSubMenu(TurboOptions, "Turbo", "Install a turbocharger",
                18, TurboUpgradeBaseValue, true);
            MainObjectPool.Add(TurboMenu);
            TurboMenu.UseMouse = false;
            TurboButton.Activated += (s, e) => { TurboMenu.Visible = true; PerformanceMenu.Visible = false; };
            TurboMenu.Closed += (s, e) => { PerformanceMenu.Visible = true; TurboMenu.Visible = false; };

            TransmissionButton = new NativeItem("Gearbox");
            PerformanceMenu.Add(TransmissionButton);
            GearboxOptions = new List<NativeItem>() { new NativeItem("Stock"), new NativeItem("Basic") ,
                new NativeItem("Advanced"), new NativeItem("Proffessional") };
            // Gearbox uses slot 13 with four rows; at 5000 per step 'Proffessional' (row 3) costs
            // $15000.
            GearboxMenu = GenerateModificationSubMenu(GearboxOptions, "Gearbox", "Gearbox upgrades",
                13, GearboxUpgradeBaseValue);
            MainObjectPool.Add(GearboxMenu);
            GearboxMenu.UseMouse = false;
            TransmissionButton.Activated += (s, e) => { GearboxMenu.Visible = true; PerformanceMenu.Visible = false; };
            GearboxMenu.Closed += (s, e) => { PerformanceMenu.Visible = true; GearboxMenu.Visible = false; };

            BrakesButton = new NativeItem("Brakes");
            PerformanceMenu.Add(BrakesButton);
            BrakesOptions = new List<NativeItem>() { new NativeItem("Stock"), new NativeItem("Basic") ,
                new NativeItem("Advanced"), new NativeItem("Proffessional") };
            BrakesMenu = GenerateModificationSubMenu(BrakesOptions, "Brakes", "Brake upgrades",
                12, BrakesUpgradeBaseValue);
            MainObjectPool.Add(BrakesMenu);
            BrakesMenu.UseMouse = false;
            BrakesButton.Activated += (s, e) => { BrakesMenu.Visible = true; PerformanceMenu.Visible = false; };
            BrakesMenu.Closed += (s, e) => { BrakesMenu.Visible = false; PerformanceMenu.Visible = true; };

            SuspensionButton = new NativeItem("Suspension");
            PerformanceMenu.Add(SuspensionButton);
            SuspensionOptions = new List<NativeItem>() { new NativeItem("Stock"), new NativeItem("Lowered") ,
                new NativeItem("Sport"), new NativeItem("Race"), new NativeItem("Slammed") };
            // Suspension uses slot 15; at 1000 per step 'Slammed' (row 4) costs $4000.
            SuspensionMenu = GenerateModificationSubMenu(SuspensionOptions, "Suspension", "Suspension upgrades",
                15, SuspensionUpgradeBaseValue);
            MainObjectPool.Add(SuspensionMenu);
            SuspensionMenu.UseMouse = false;
            SuspensionButton.Activated += (s, e) => { SuspensionMenu.Visible = true; PerformanceMenu.Visible = false; };
            SuspensionMenu.Closed += (s, e) => { PerformanceMenu.Visible = true; SuspensionMenu.Visible = false; };

            PerformanceButton = new NativeItem("Performance");
            MainMenu.Add(PerformanceButton);
            PerformanceButton.Activated += (s, e) => { MainMenu.Visible = false; PerformanceMenu.Visible = true; };
            // Brings the main menu back only when the player really leaves this menu. The guard
            // returns while any child menu is visible. Because every child button above shows its
            // child before hiding this menu, hiding this menu to open a child never reopens the
            // main menu over that child.
            PerformanceMenu.Closed += (s, e) =>
            {
                if (SuspensionMenu.Visible || BrakesMenu.Visible || GearboxMenu.Visible || TurboMenu.Visible || EngineMenu.Visible) { return; }
                PerformanceMenu.Visible = false; MainMenu.Visible = true;
            };

            // BODYWORK

            BodyworkMenu = new NativeMenu("Bodywork", "Change the appearance");
            MainObjectPool.Add(BodyworkMenu);
            BodyworkMenu.UseMouse = false;

            // The plate row shows the current plate text, trimmed, as its blue alt title.
            PlateText = new NativeItem("License Plate Text");
            PlateText.AltTitle = "~b~" + car.Mods.LicensePlate.Trim();
            BodyworkMenu.Add(PlateText);
            // Asks for up to 7 characters, with the current plate as the default text. A cancelled
            // prompt returns null and changes nothing.
            PlateText.Activated += (sender, e) =>
            {
                string defaultText = car.Mods.LicensePlate.Trim();
                string caption = Game.GetUserInput(WindowTitle.EnterMessage20, defaultText, 7);
                if (caption == null) { return; }
                // Every character must be uppercase A–Z, a digit or a space. 'AB 123' is accepted,
                // while 'ab' or 'A-1' stops at the first bad character with a message and leaves
                // the plate unchanged.
                foreach (char c in caption)
                {
                    if (!("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 ".Contains(c)))
                    {
                        Notification.Show("~r~Invalid Plate Text.");
                        return;
                    }
                }
                // The new text is free and is not saved to the garage here.
                car.Mods.LicensePlate = caption;
                PlateText.AltTitle = "~b~" + caption;
                Notification.Show("~g~Plate text updated!");
            };

            PlateTypeButton = new NativeItem("License Plate Style");
            BodyworkMenu.Add(PlateTypeButton);
            // Row order gives the plate index. The "plate_style" mode subtracts 1 when reading and
            // adds 1 when writing, so row r stands for plate index r. With base 200, 'Black &
            // Yellow' (row 1) costs $200 and 'Sprunk' (row 12) costs $2400.
            PlateTypeOptions = new List<NativeItem>() {
                new NativeItem("White & Blue 1"), new NativeItem("Black & Yellow"),
                new NativeItem("Blue & Yellow"), new NativeItem("White & Blue 2"),
                new NativeItem("SA Exempt"), new NativeItem("North Yankton"),
                new NativeItem("ECola"), new NativeItem("Las Venturas"),
                new NativeItem("Liberty City"), new NativeItem("LS Car Meet"),
                new NativeItem("LS Panic"), new NativeItem("LS Pounders"),
                new NativeItem("Sprunk")
            };
            // In "plate_style" mode the slot argument -1 is not read; all reads and writes go
            // through the number plate index natives.
            PlateTypeMenu = GenerateModificationSubMenu(PlateTypeOptions, "Plate Style",
                "License Plate Style", -1, PlateStyleUpgradeBaseValue, false, "plate_style");
            MainObjectPool.Add(PlateTypeMenu);
            PlateTypeMenu.UseMouse = false;
            PlateTypeButton.Activated += (s, e) => { PlateTypeMenu.Visible = true; BodyworkMenu.Visible = false; };
            PlateTypeMenu.Closed += (s, e) => { BodyworkMenu.Visible = true; PlateTypeMenu.Visible = false; };

            ArmorButton = new NativeItem("Armor");
            BodyworkMenu.Add(ArmorButton);
            // Armor uses slot 16; at 7000 per step 'Tank armor' (row 5) costs $35000.
            ArmorOptions = new List<NativeItem>() { new NativeItem("None"), new NativeItem("Basic") ,
                new NativeItem("Upgraded"), new NativeItem("Bulletproof"), new NativeItem("Stops a .50 Cal"), new NativeItem("Tank armor") };
            ArmorMenu = GenerateModificationSubMenu(ArmorOptions, "Armor", "Armor upgrades",
                16, ArmorUpgradeBaseValue);
            MainObjectPool.Add(ArmorMenu);
            ArmorMenu.UseMouse = false;
            ArmorButton.Activated += (s, e) => { ArmorMenu.Visible = true; BodyworkMenu.Visible = false; };
            ArmorMenu.Closed += (s, e) => { BodyworkMenu.Visible = true; ArmorMenu.Visible = false; };

            // Slots in this list get no generic bodywork menu. Slots 11, 12, 13, 15, 16, 18, 22
            // and 23 are edited by the dedicated menus in this constructor, and slot 24 is written
            // together with slot 23 on bikes.
            List<int> mods_to_skip = new List<int>() { 11, 12, 13, 14, 15, 16, 17, 18, 20, 22, 23, 24, 48 };
            BodyModButtons = new List<NativeItem>();
            BodyModMenus = new List<NativeMenu>();
            // Scans mod slots 0–49. A slot gets a button only if the car reports at least one mod
            // for it and the slot name is non-empty. Its menu has a 'Stock <name>' row followed by
            // one row per mod value, each priced at 500 × its row position, so the third mod (row
            // 3) costs $1500.
            for (int i = 0; i < 50; i++)
            {
                if (!mods_to_skip.Contains(i))
                {
                    // The mod count comes from the car as built now; a slot with no mods for this
                    // model is skipped.
                    int modCount = Function.Call<int>(Hash.GET_NUM_VEHICLE_MODS, car, i);
                    // The slot name comes from a native called by its raw hash; a null result
                    // falls back to 'Unknown Mod'.
                    string modName = (Function.Call<string>((Hash)5904499186143762624, car, i) ?? "Unknown Mod");

                    if (modName != null && modName != "" && modCount > 0)
                    {
                        BodyModButtons.Add(new NativeItem(modName));
                        // Row 0 is the stock row, which keeps row k + 1 tied to mod value k when
                        // GenerateModificationSubMenu turns rows into values.
                        List<NativeItem> modMenuItems = new List<NativeItem> { new NativeItem("Stock " + modName) };

                        for (int k = 0; k < modCount; k++)
                        {
                            // Each mod's text label is passed through a second raw-hash native,
                            // and the result becomes the row title.
                            string labelName = Function.Call<string>(Hash.GET_MOD_TEXT_LABEL, car.Handle, i, k);
                            string displayName = Function.Call<string>((Hash)8886306764405083250, labelName);

                            Function.Call<bool>(Hash.DOES_TEXT_LABEL_EXIST, labelName);

                            modMenuItems.Add(new NativeItem(displayName));
                        }

                        // The slot number i is passed so that previews, purchases and the
                        // close-time restore all act on this slot.
                        NativeMenu newMenu = GenerateModificationSubMenu(modMenuItems, modName, modName + " options",
                            i, BodyworkUpgradeBaseValue);
                        MainObjectPool.Add(newMenu);
                        newMenu.UseMouse = false;

                        // The button just added is the last one in the list. The lambdas below
                        // capture this iteration's newMenu, so each button opens its own menu.
                        BodyworkMenu.Add(BodyModButtons[BodyModButtons.Count - 1]);

                        // Raises the shared flag so the Bodywork Closed guard does not bring back
                        // the main menu while this child is open.
                        BodyModButtons[BodyModButtons.Count - 1].Activated += (sender, e) =>
                        {
                            newMenu.Visible = true;
                            isBodyworkSubMenuOpen = true;
                            BodyworkMenu.Visible = false;
                        };
                        // Clears the flag before showing Bodywork again, so a later real exit from
                        // Bodywork returns to the main menu.
                        newMenu.Closed += (sender, e) =>
                        {
                            isBodyworkSubMenuOpen = false;
                            newMenu.Visible = false;
                            BodyworkMenu.Visible = true;
                        };
                    }
                }
            }

            TintButton = new NativeItem("Window Tint");
            BodyworkMenu.Add(TintButton);
            // The tint list starts empty. The "tint" mode of GenerateModificationSubMenu fills it
            // with four rows and ties each row to a tint id itself. The slot argument 16 is not
            // read in that mode.
            TintOptions = new List<NativeItem>() {};
            TintMenu = GenerateModificationSubMenu(TintOptions, "Window Tint", "Window Tint options",
                16, TintUpgradeBaseValue, false, "tint");
            MainObjectPool.Add(TintMenu);
            TintMenu.UseMouse = false;
            TintButton.Activated += (s, e) => { TintMenu.Visible = true; BodyworkMenu.Visible = false; };
            TintMenu.Closed += (s, e) => { BodyworkMenu.Visible = true; TintMenu.Visible = false; };

            BodyworkButton = new NativeItem("Bodywork");
            MainMenu.Add(BodyworkButton);
            BodyworkButton.Activated += (s, e) => { MainMenu.Visible = false; BodyworkMenu.Visible = true; };
            // Same guard as Performance, plus the flag for the loop-built mod menus, since those
            // are not held in fields.
            BodyworkMenu.Closed += (s, e) =>
            {
                if (ArmorMenu.Visible || TintMenu.Visible || PlateTypeMenu.Visible || isBodyworkSubMenuOpen) { return; }
                BodyworkMenu.Visible = false; MainMenu.Visible = true;
            };

            // WHEELS

            WheelsMenu = new NativeMenu("Wheels", "Wheel options");
            MainObjectPool.Add(WheelsMenu);
            WheelsMenu.UseMouse = false;

            WheelsButton = new NativeItem("Wheels");
            MainMenu.Add(WheelsButton);

            RimsButton = new NativeItem("Rims");
            WheelsMenu.Add(RimsButton);

            RimsMenu = new NativeMenu("Rims", "Rim categories");
            MainObjectPool.Add(RimsMenu);
            RimsMenu.UseMouse = false;

            // The position of each category in this list is used directly as the wheel type:
            // 'Sport' sets type 0, 'Tuner' type 5 and 'Track' type 12.
            RimCategoriesButtons = new List<NativeItem>() { new NativeItem("Sport"), new NativeItem("Muscle"), new NativeItem("Lowrider"),
             new NativeItem("SUV"), new NativeItem("Offroad"), new NativeItem("Tuner"), new NativeItem("Bike"), new NativeItem("High-End"),
             new NativeItem("Benny's Original"), new NativeItem("Benny's Bespoke"), new NativeItem("F1"), new NativeItem("Street"), new NativeItem("Track")};

            for (int i = 0; i < RimCategoriesButtons.Count; i++)
            {
                RimsMenu.Add(RimCategoriesButtons[i]);
                // Per-iteration copy of the loop variable, so each handler keeps its own category
                // number.
                int current_i = i;

                // 'Bike' is enabled only on bikes, and every other category only on cars that are
                // not bikes.
                if (RimCategoriesButtons[i].Title == "Bike" && !car.IsBike) { RimCategoriesButtons[i].Enabled = false; }
                else if (RimCategoriesButtons[i].Title != "Bike" && car.IsBike) { RimCategoriesButtons[i].Enabled = false; }

                // Remembers the wheel type in use, switches the car to this category and then
                // builds a fresh rim menu from slot 23 of that type. The original type is handed
                // on so the rim menu can tell whether the fitted rims belong to this category and
                // can put the old type back if the player leaves without buying.
                RimCategoriesButtons[i].Activated += (sender, e) =>
                {
                    int originalwheeltype = (int)car.Mods.WheelType;
                    Function.Call(Hash.SET_VEHICLE_MOD_KIT, car.Handle, 0);
                    Function.Call(Hash.SET_VEHICLE_WHEEL_TYPE, car.Handle, current_i);
                    car.Mods.WheelType = (VehicleWheelType)current_i;

                    // Rim row k + 1 holds mod value k. With the fixed step of 200, rim k costs 200
                    // × (k + 1), so the third rim (k = 2) costs $600 and 'Stock Rims' is free.
                    int modcount = Function.Call<int>(Hash.GET_NUM_VEHICLE_MODS, car.Handle, 23);
                    string modName = (Function.Call<string>((Hash)5904499186143762624, car.Handle, 23));
                    List<NativeItem> modMenuItems = new List<NativeItem> { new NativeItem("Stock Rims") };
                    for (int k = 0; k < modcount; k++)
                    {
                        string labelName = Function.Call<string>(Hash.GET_MOD_TEXT_LABEL, car.Handle, 23, k);
                        string displayName = Function.Call<string>((Hash)8886306764405083250, labelName);

                        bool labelExists = Function.Call<bool>(Hash.DOES_TEXT_LABEL_EXIST, labelName);
                        // A rim with no text keeps its row, because the row number is the rim's mod index.
                        modMenuItems.Add(new NativeItem(labelExists ? displayName : "Rim " + (k + 1).ToString()));

                    }

                    // A new menu is made on every activation and added to the pool; its Closed
                    // handler removes it again, so rim menus do not pile up in the pool.
                    NativeMenu rimMenu = GenerateModificationSubMenu(modMenuItems, RimCategoriesButtons[current_i].Title
                        + " Rims", "Apply some new rims", 23, 200, false, "standard", originalwheeltype);
                    MainObjectPool.Add(rimMenu);
                    rimMenu.UseMouse = false;
                    rimMenu.Visible = true;
                    isWheelSubMenuOpen = true;

                    RimsMenu.Visible = false;
                    // The generated menu subscribed its own Closed handler first. By the time this
                    // one runs, the recorded rims, and when needed the old wheel type, are already
                    // back on the car.
                    rimMenu.Closed += (sender1, e1) =>
                    {
                        MainObjectPool.Remove(rimMenu);
                        isWheelSubMenuOpen = false;
                        rimMenu.Visible = false;
                        RimsMenu.Visible = true;
                    };
                };
            }

            RimsButton.Activated += (s, e) => { RimsMenu.Visible = true; WheelsMenu.Visible = false; };
            // While a rim menu is open, hiding the category list must not send the player back to
            // Wheels.
            RimsMenu.Closed += (s, e) =>
            {
                if (isWheelSubMenuOpen) { return; }
                RimsMenu.Visible = false;
                WheelsMenu.Visible = true;
            };

            TiresMenu = new NativeMenu("Tires", "Customize your tires");
            MainObjectPool.Add(TiresMenu);
            TiresMenu.UseMouse = false;


            CustomTiresButton = new NativeItem("Custom Tires");
            WheelsMenu.Add(CustomTiresButton);

            // Custom tires toggle: 'Stock Tires' is free and 'Custom Tires' costs $3000. The
            // toggle branch keeps the rim currently on slot 23 and only flips its custom-tire
            // variation flag.
            CustomTiresButtons = new List<NativeItem>() { new NativeItem("Stock Tires"), new NativeItem("Custom Tires") };
            CustomTiresMenu = GenerateModificationSubMenu(CustomTiresButtons, "Custom Tires", "Equip custom tires",
                23, 3000, true, "custom_tires");
            MainObjectPool.Add(CustomTiresMenu);
            CustomTiresMenu.UseMouse = false;
            CustomTiresButton.Activated += (s, e) => { CustomTiresMenu.Visible = true; WheelsMenu.Visible = false; };
            CustomTiresMenu.Closed += (s, e) => { CustomTiresMenu.Visible = false; WheelsMenu.Visible = true; };

            BulletproofTiresButton = new NativeItem("Bulletproof Tires");
            WheelsMenu.Add(BulletproofTiresButton);

            // Bulletproof tires: the menu treats tires that cannot burst as enabled, and buying
            // the second row makes them unable to burst for $5000. The slot argument -1 is not
            // read in this mode.
            BulletproofTiresButtons = new List<NativeItem>() { new NativeItem("Stock Tires"), new NativeItem("Bulletproof Tires") };
            BulletproofTiresMenu = GenerateModificationSubMenu(BulletproofTiresButtons, "Bulletproof Tires", "Equip bulletproof tires",
                -1, 5000, true, "strong_tires");
            MainObjectPool.Add(BulletproofTiresMenu);
            BulletproofTiresMenu.UseMouse = false;
            BulletproofTiresButton.Activated += (s, e) => { BulletproofTiresMenu.Visible = true; WheelsMenu.Visible = false; };
            BulletproofTiresMenu.Closed += (s, e) => { BulletproofTiresMenu.Visible = false; WheelsMenu.Visible = true; };

            WheelsButton.Activated += (s, e) => { MainMenu.Visible = false; WheelsMenu.Visible = true; };
            // Returns to the main menu only when neither a wheel submenu nor a rim menu is
            // showing.
            WheelsMenu.Closed += (s, e) =>
            {
                if (RimsMenu.Visible || CustomTiresMenu.Visible || BulletproofTiresMenu.Visible || isWheelSubMenuOpen) { return; }
                WheelsMenu.Visible = false;
                MainMenu.Visible = true;
            };

            // RESPRAY

            ResprayButton = new NativeItem("Colors");
            MainMenu.Add(ResprayButton);

            ResprayMenu = new NativeMenu("Colors", "Respray your vehicle");
            MainObjectPool.Add(ResprayMenu);
            ResprayMenu.UseMouse = false;

            PrimaryColorButton = new NativeItem("Primary Color");
            ResprayMenu.Add(PrimaryColorButton);

            // Primary and secondary each get their own color menu and their own custom RGB
            // submenu. No Closed handler is added here, because the generated menus show
            // ResprayMenu themselves when they close.
            PrimaryColorMenu = GenerateColorSubMenu("Primary Color", "The main color", "primary");
            MainObjectPool.Add(PrimaryColorMenu);
            PrimaryColorMenu.UseMouse = false;

            PrimaryColorButton.Activated += (s, e) => { PrimaryColorMenu.Visible = true; ResprayMenu.Visible = false; };

            SecondaryColorButton = new NativeItem("Secondary Color");
            ResprayMenu.Add(SecondaryColorButton);
            SecondaryColorMenu = GenerateColorSubMenu("Secondary Color", "The secondary color", "secondary");

            MainObjectPool.Add(SecondaryColorMenu);
            SecondaryColorMenu.UseMouse = false;

            SecondaryColorButton.Activated += (s, e) => { SecondaryColorMenu.Visible = true; ResprayMenu.Visible = false; };

            PearlescentColorButton = new NativeItem("Pearlescent Color");
            ResprayMenu.Add(PearlescentColorButton);
            // The four fixed color menus read the car's current value once, at construction, and
            // preselect the matching name.
            PearlescentColorMenu = GenerateFixedColorSubMenu("Pearlescent Color", "The pearlescent color", "pearl");
            MainObjectPool.Add(PearlescentColorMenu);
            PearlescentColorMenu.UseMouse = false;
            PearlescentColorButton.Activated += (s, e) =>
            {
                PearlescentColorMenu.Visible = true; ResprayMenu.Visible = false;
            };

            RimColorButton = new NativeItem("Rim Color");
            ResprayMenu.Add(RimColorButton);
            RimColorMenu = GenerateFixedColorSubMenu("Rim Color", "The rim color", "rims");
            MainObjectPool.Add(RimColorMenu);
            RimColorMenu.UseMouse = false;
            RimColorButton.Activated += (s, e) => { RimColorMenu.Visible = true; ResprayMenu.Visible = false; };

            TrimColorButton = new NativeItem("Trim Color");
            ResprayMenu.Add(TrimColorButton);
            TrimColorMenu = GenerateFixedColorSubMenu("Trim Color", "The interior color", "interior");
            MainObjectPool.Add(TrimColorMenu);
            TrimColorMenu.UseMouse = false;
            TrimColorButton.Activated += (s, e) => { TrimColorMenu.Visible = true; ResprayMenu.Visible = false; };


            DashboardColorButton = new NativeItem("Dashboard Color");
            ResprayMenu.Add(DashboardColorButton);
            DashboardColorMenu = GenerateFixedColorSubMenu("Dashboard Color", "The Dashboard color", "dashboard");
            MainObjectPool.Add(DashboardColorMenu);
            DashboardColorMenu.UseMouse = false;
            DashboardColorButton.Activated += (s, e) => { DashboardColorMenu.Visible = true; ResprayMenu.Visible = false; };

            // Livery rows are 'No livery' plus one row per livery, so row r stands for livery r −
            // 1. Changing the value applies it at once, free of charge, and nothing is saved.
            int livery_count = car.Mods.LiveryCount;
            int equipped_livery = car.Mods.Livery;
            // A count of 0 still builds the item, holding only 'No livery'.
            if (livery_count > -1)
            {
                List<string> liverynames = new List<string>() { "No livery" };
                for (int k = 0; k < livery_count; k++)
                {
                    Function.Call(Hash.SET_VEHICLE_MOD_KIT, car.Handle, 0);
                    string labelName = Function.Call<string>(Hash.GET_LIVERY_NAME, car.Handle, k);
                    string displayName = Function.Call<string>((Hash)8886306764405083250, labelName);
                    // Liveries whose label resolves to 'NULL' are shown by their number, counted
                    // from 1.
                    if (displayName == "NULL") { displayName = (k+1).ToString(); }
                    liverynames.Add(displayName);
                }
                NativeListItem<string> LiveryItem = new NativeListItem<string>("Livery", "", liverynames.ToArray());
                ResprayMenu.Add(LiveryItem);
                // Preselection works only when the equipped livery's row title is its number. For
                // example, equipped livery 2 selects row '3' only if livery 2 had no label of its
                // own.
                if (liverynames.Contains((equipped_livery+1).ToString()))
                {
                    LiveryItem.SelectedItem = (equipped_livery + 1).ToString();
                }
                // Row 0 yields livery -1 and row r yields livery r − 1.
                LiveryItem.ItemChanged += (sender, e) =>
                {
                    car.Mods.Livery = LiveryItem.SelectedIndex-1;
                };
            }

            // Shows the main menu only when no color submenu is open, which covers the case where
            // this menu is hidden to open one of them.
            ResprayMenu.Closed += (s, e) =>
            {
                if (PrimaryColorMenu.Visible || SecondaryColorMenu.Visible || PearlescentColorMenu.Visible ||
                    RimColorMenu.Visible || TrimColorMenu.Visible || DashboardColorMenu.Visible) { return; }
                MainMenu.Visible = true;
            };

            // Declared outside the Opening handler so they survive between openings; a non-null
            // value marks an item that was already added.
            NativeListItem<string> HeadlightColor = null;
            NativeListItem<string> UnderglowColor = null;
            // Runs each time the Colors menu opens and adds each light color list the first time
            // its condition holds: toggle slot 22 on for headlights, at least one of the four
            // neons on for underglow. Once added, an item stays even if the xenons or neons are
            // removed later.
            ResprayMenu.Opening += (sender, e) =>
            {

                if (Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, car.Handle, 22) && HeadlightColor == null)
                {
                    int hc = (int)Function.Call<int>(Hash.GET_XENON_LIGHTS_COLOR, car.Handle);

                    // 'Default' stands for the value 255. The reverse map finds the row that
                    // matches the car's current xenon color; a value missing from the table leaves
                    // the list's own default selection.
                    Dictionary<string, int> headlight_colors = new Dictionary<string, int>()
                    {
                        {"Default", 255}, {"White", 0}, {"Blue", 1}, {"Electric Blue", 2}, {"Mint Green", 3},
                        {"Lime Green", 4}, {"Yellow", 5}, {"Golden Shower", 6}, {"Orange", 7}, {"Red", 8},
                        {"Pony Pink ", 9}, {"Hot Pink", 10}, {"Purple", 11}, {"Blacklight", 12}
                    };
                    Dictionary<int, string> reverse_headlight_colors = new Dictionary<int, string>();

                    foreach (KeyValuePair<string, int> pair in headlight_colors)
                    {
                        if (!reverse_headlight_colors.ContainsKey(pair.Value))
                        {
                            reverse_headlight_colors.Add(pair.Value, pair.Key);
                        }
                    }

                    HeadlightColor = new NativeListItem<string>("Headlights color",
                        "The color of the headlights. You need to have Xenon headlights for this to take effect",
                        headlight_colors.Keys.ToArray());

                    if (reverse_headlight_colors.ContainsKey(hc))
                    {
                        HeadlightColor.SelectedItem = reverse_headlight_colors[hc];
                    }

                    ResprayMenu.Add(HeadlightColor);

                    // Each change is written to the car at once and costs nothing.
                    HeadlightColor.ItemChanged += (sender1, e1) =>
                    {
                        Function.Call(Hash.SET_XENON_LIGHTS_COLOR, car.Handle, headlight_colors[HeadlightColor.SelectedItem]);
                    };

                }

                // The four neon positions are checked; any one being on is enough.
                bool atleast_one_neon = false;
                for (int i = 0; i < 4; i++)
                {
                    atleast_one_neon = atleast_one_neon || car.Mods.IsNeonLightsOn((VehicleNeonLight)i);
                }

                if (atleast_one_neon && UnderglowColor == null)
                {
                    OutputArgument Red = new OutputArgument();
                    OutputArgument Green = new OutputArgument();
                    OutputArgument Blue = new OutputArgument();

                    // The current neon RGB is read from the car so the matching preset can be
                    // preselected.
                    Function.Call(Hash.GET_VEHICLE_NEON_COLOUR, car.Handle, Red, Green, Blue);
                    int red = Red.GetResult<int>();
                    int green = Green.GetResult<int>();
                    int blue = Blue.GetResult<int>();

                    Dictionary<string, List<int>> neon_colors = new Dictionary<string, List<int>>()
                    {
                        { "White",  new List<int> {222, 222, 255} },
                        { "Blue", new List<int> {2, 21, 255} },
                        { "Electric Blue",  new List<int> {3, 83, 255} },
                        { "Mint Green", new List<int> {0, 255, 140} },
                        { "Lime Green", new List<int> {94, 255, 1} },
                        { "Yellow", new List<int> {255, 255, 0} },
                        { "Golden Shower", new List<int> {255, 150, 0} },
                        { "Orange", new List<int> {255, 62, 0} },
                        { "Red", new List<int> {255, 1, 1} },
                        { "Pony Pink ", new List<int> {255, 50, 100} },
                        { "Hot Pink", new List<int> {255, 5, 190} },
                        { "Purple", new List<int> {35, 1, 255} },
                        { "Blacklight", new List<int> {15, 3, 255} }
                    };
                    Dictionary<List<int>, string> reverse_neon_colors = new Dictionary<List<int>, string>();

                    // 'White' is the fallback when the car's RGB matches no preset exactly. For
                    // example, a car reading 255, 62, 0 shows 'Orange', while 255, 62, 1 shows
                    // 'White'.
                    string equipped_neon = "White";
                    foreach (KeyValuePair<string, List<int>> pair in neon_colors)
                    {
                        if (!reverse_neon_colors.ContainsKey(pair.Value))
                        {
                            reverse_neon_colors.Add(pair.Value, pair.Key);
                        }
                        if (pair.Value[0] == red && pair.Value[1] == green && pair.Value[2] == blue)
                        {
                            equipped_neon = pair.Key;
                        }
                    }

                    UnderglowColor = new NativeListItem<string>("Underglow color",
                        "The color of the underglow. You need to have at least one neon equipped for this to take effect",
                        neon_colors.Keys.ToArray());

                    if (neon_colors.ContainsKey(equipped_neon))
                    {
                        UnderglowColor.SelectedItem = equipped_neon;
                    }

                    ResprayMenu.Add(UnderglowColor);

                    // The three channels of the chosen preset are written in one call, at once and
                    // without charge.
                    UnderglowColor.ItemChanged += (sender1, e1) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_NEON_COLOUR, car.Handle,
                            neon_colors[UnderglowColor.SelectedItem][0],
                            neon_colors[UnderglowColor.SelectedItem][1],
                            neon_colors[UnderglowColor.SelectedItem][2]);
                    };

                }

            };

            // LIGHTING

            LightingButton = new NativeItem("Lighting");
            MainMenu.Add(LightingButton);

            NativeMenu LightsMenu = new NativeMenu("Lighting", "Vehicle Light Options");
            MainObjectPool.Add(LightsMenu);
            LightsMenu.UseMouse = false;

            HeadlightButton = new NativeItem("Xenon Lights");
            LightsMenu.Add(HeadlightButton);

            List<NativeItem> LightingOptions = new List<NativeItem>() {
                new NativeItem("Stock Headlights"), new NativeItem("Xenon Headlights")
            };
            // Xenon headlights use toggle slot 22, the same slot the Colors menu checks before
            // offering a headlight color; 'Xenon Headlights' costs $5000.
            XenonLightsMenu = GenerateModificationSubMenu(LightingOptions, "Xenon Lights", "Xenon Headlights",
                22, 5000, true);
            MainObjectPool.Add(XenonLightsMenu);
            XenonLightsMenu.UseMouse = false;
            HeadlightButton.Activated += (s, e) => { XenonLightsMenu.Visible = true; LightsMenu.Visible = false; };
            XenonLightsMenu.Closed += (s, e) => { LightsMenu.Visible = true; };

            UnderglowButton = new NativeItem("Underglow");
            LightsMenu.Add(UnderglowButton);

            NativeMenu UnderglowMenu = new NativeMenu("Underglow", "Add some underglow");
            MainObjectPool.Add(UnderglowMenu);
            UnderglowMenu.UseMouse = false;

            // Neon state is sampled once here to set each row's first label; the handlers re-read
            // the car, so the toggle follows the car's real state.
            List<bool> neons_equipped = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                bool neonEquipped = car.Mods.IsNeonLightsOn((VehicleNeonLight)i);
                neons_equipped.Add(neonEquipped);
            }

            // Row n toggles the neon cast from the number n in the loop below, so this order must
            // match those casts.
            List<string> neon_names = new List<string>()
            {
                "Left Neon", "Right Neon", "Front Neon", "Rear Neon"
            };

            int neonIndex = 0;
            foreach (bool isEquipped in neons_equipped)
            {
                NativeItem extraItem = new NativeItem(neon_names[neonIndex]);
                if (isEquipped) { extraItem.AltTitle = "~g~Equipped"; }
                else { extraItem.AltTitle = "$1000"; }
                int current_idx = neonIndex;
                // Removing a neon is free and refunds nothing. Fitting one costs $1000 and saves
                // the garage once it is fitted.
                extraItem.Activated += (sender, e) =>
                {
                    // The car is asked again on each activation, so the label is only a display
                    // and never decides what happens.
                    if (car.Mods.IsNeonLightsOn((VehicleNeonLight)current_idx))
                    {
                        extraItem.AltTitle = "$1000";
                        car.Mods.SetNeonLightsOn((VehicleNeonLight)current_idx, false);
                    }
                    else if (Game.Player.Money >= 1000)
                    {
                        Game.Player.Money = Game.Player.Money - 1000;
                        Game.DoAutoSave();
                        extraItem.AltTitle = "~g~Equipped";
                        car.Mods.SetNeonLightsOn((VehicleNeonLight)current_idx, true);
                        SaveGarageCars();
                        Notification.Show("~g~Upgrade Purchased for $" + 1000.ToString());
                    }
                    else { Notification.Show("~r~You can't afford this upgrade"); }
                };
                UnderglowMenu.Add(extraItem);
                neonIndex += 1;
            }
            UnderglowButton.Activated += (s, e) => { UnderglowMenu.Visible = true; LightsMenu.Visible = false; };
            UnderglowMenu.Closed += (s, e) => { LightsMenu.Visible = true; };

            LightingButton.Activated += (s, e) => { MainMenu.Visible = false; LightsMenu.Visible = true; };
            LightsMenu.Closed += (s, e) =>
            {
                if (XenonLightsMenu.Visible || UnderglowMenu.Visible) { return; }
                MainMenu.Visible = true;
            };

            // Extra ids 0–19 are probed. extraOptions and extraIds stay parallel, so entry n of
            // one belongs to entry n of the other.
            List<bool> extraOptions = new List<bool>();
            List<int> extraIds = new List<int>();
            for (int i = 0; i < 20; i++)
            {
                if (car.ExtraExists(i))
                {
                    bool extraEquipped = car.IsExtraOn(i);
                    extraOptions.Add(extraEquipped);
                    extraIds.Add(i);
                }
            }

            // The Extras menu is added only when the car has two or more extras.
            if (extraOptions.Count > 1)
            {

                ExtrasButton = new NativeItem("Extras");
                NativeMenu ExtrasMenu = new NativeMenu("Extras", "Vehicle extras");
                MainMenu.Add(ExtrasButton);

                MainObjectPool.Add(ExtrasMenu);
                ExtrasMenu.UseMouse = false;

                // Rows are numbered from 1 in the order found, so 'Extra 1' is the lowest existing
                // id.
                int extraIndex = 1;
                foreach (bool isEquipped in extraOptions)
                {
                    NativeItem extraItem = new NativeItem("Extra " + extraIndex.ToString());
                    if (isEquipped) { extraItem.AltTitle = "~g~On"; }
                    else { extraItem.AltTitle = "~r~Off"; }
                    // The row toggles the extra it was made for; the game's extra ids can have gaps.
                    int current_idx = extraIds[extraIndex - 1];
                    extraItem.Activated += (sender, e) =>
                    {

                        // Toggling is free and not saved; the state is read from the car each time
                        // rather than from the label.
                        if (car.IsExtraOn(current_idx))
                        {
                            extraItem.AltTitle = "~r~Off";
                            car.ToggleExtra(current_idx, false);
                        }
                        else
                        {
                            extraItem.AltTitle = "~g~On";
                            car.ToggleExtra(current_idx, true);
                        }
                    };
                    ExtrasMenu.Add(extraItem);
                    extraIndex += 1;
                }

                ExtrasButton.Activated += (s, e) => { ExtrasMenu.Visible = true; MainMenu.Visible = false; };
                ExtrasMenu.Closed += (s, e) => { MainMenu.Visible = true; ExtrasMenu.Visible = false; };
            }

            // Wired last. The Colors button shows ResprayMenu, and its Opening handler then adds
            // the light color lists when they apply.
            ResprayButton.Activated += (s, e) => { MainMenu.Visible = false; ResprayMenu.Visible = true; };
        }

        /// <summary>
        /// Must be called once per frame; without it the menus are neither drawn nor respond to
        /// input.
        /// </summary>
        public void Update()
        {
            if (MainObjectPool != null) { MainObjectPool.Process(); }

            // Leaving the vehicle hides every menu in the pool at once, so the menus only stay up
            // while the player sits in a vehicle.
            if (!Game.Player.Character.IsInVehicle()) { MainObjectPool.HideAll(); }

            // While any menu is up, the look and camera-change controls are enabled for this frame
            // so the player can still turn the view around the car.
            if (MainObjectPool.AreAnyVisible)
            {
                Game.EnableControlThisFrame(GTA.Control.LookLeftRight);
                Game.EnableControlThisFrame(GTA.Control.LookUpDown);
                Game.EnableControlThisFrame(GTA.Control.NextCamera);
            }
        }

        /// <summary>
        /// Does nothing unless the player is in a garage. Otherwise every garage whose id equals
        /// the current one saves its vehicles, so changes made outside a garage are not written to
        /// any garage.
        /// </summary>
        private void SaveGarageCars()
        {
            if (script.is_player_in_garage)
            {
                foreach (Garage g in script.Garages)
                {
                    if (g.garage_id == script.current_garage)
                    {
                        g.SaveVehiclesFromGarage();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one option menu for the property picked by upgrade_type: "standard" uses mod slot
        /// modIndex, "plate_style" the plate index and "tint" the window tint. With isToggleMod the
        /// menu has two rows (off, on) instead of a ranked list. Rows preview on Selected, charge
        /// on Activated only when their label holds a '$', and the paid value is restored on
        /// Closed. originalwheeltype is -1 except for rim menus.
        /// </summary>
        NativeMenu GenerateModificationSubMenu(List<NativeItem> options, string menuname, string menudescription,
            int modIndex, int baseUpgradeValue, 
            bool isToggleMod = false, string upgrade_type = "standard", int originalwheeltype = -1)
        {
            NativeMenu OutputMenu = new NativeMenu(menuname, menudescription);

            if (!isToggleMod)
            {
                // index starts at -1 so that row 0 stands for value -1 (stock) and row r for value
                // r − 1; SelectedIndex later uses equipped_tune + 1 for the same reason. An
                // equipped engine value of 2 selects row 3, 'Advanced'.
                int index = -1;
                int equipped_tune = -1;
                // Whether slot 23 carries the custom-tire variation, read once when the menu is
                // built. It is passed as the last argument of every SET_VEHICLE_MOD below, so
                // previews and purchases keep that state.
                bool CustomTires = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, car.Handle, 23);
                // Reads the value that is paid for now, in the same numbering each mode writes
                // with.
                if (upgrade_type == "standard")
                {
                    equipped_tune = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, modIndex);
                }
                else if (upgrade_type == "plate_style")
                {
                    equipped_tune = Function.Call<int>(Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, car.Handle) - 1;
                }
                else if (upgrade_type == "tint")
                {
                    equipped_tune = Function.Call<int>(Hash.GET_VEHICLE_WINDOW_TINT, car.Handle);
                }

                // The tint mode builds its own rows further down, so the caller's options are only
                // walked here for the other modes.
                if (upgrade_type != "tint")
                {
                    foreach (NativeItem item in options)
                    {
                        OutputMenu.Add(item);
                        // Copy of the row's value, captured per row so each handler writes its own
                        // value.
                        int currentIndex = index;
                        // The row matching the equipped value is marked Equipped, except in a rim
                        // menu opened for a category other than the fitted wheel type. There the
                        // matching number belongs to another wheel type, so the row keeps its
                        // price.
                        if (index == equipped_tune)
                        {
                            if (originalwheeltype != -1)
                            {
                                if (originalwheeltype == (int)car.Mods.WheelType)
                                {
                                    item.AltTitle = "~b~Equipped";
                                }
                                else
                                {
                                    item.AltTitle = "$" + (baseUpgradeValue * (index + 1)).ToString();
                                }
                            }
                            else
                            {
                                item.AltTitle = "~b~Equipped";
                            }
                        }
                        else
                        {
                            item.AltTitle = "$" + (baseUpgradeValue * (index + 1)).ToString();
                        }

                        // Only rows whose label contains '$' can be bought, so activating the
                        // Equipped row does nothing. The price is recomputed as base ×
                        // (currentIndex + 1). When money is short, a message is shown and nothing
                        // is written, which leaves the preview on the car until the menu closes.
                        item.Activated += (sender, e) =>
                        {
                            if (item.AltTitle.Contains("$"))
                            {
                                int price = baseUpgradeValue * (currentIndex + 1);
                                if (Game.Player.Money >= price)
                                {
                                    Game.Player.Money = Game.Player.Money - price;
                                    SaveGarageCars();
                                    Notification.Show("Bought upgrade for ~g~$" + price.ToString());
                                    Game.DoAutoSave();
                                }
                                else
                                {
                                    Notification.Show("~r~You can't afford this upgrade!");
                                    return;
                                }

                                if (upgrade_type == "standard")
                                {
                                    Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, modIndex, currentIndex, CustomTires);
                                    if (originalwheeltype != -1)
                                    {
                                        // Buying a rim from another category makes that category
                                        // the recorded wheel type, so the Closed handler stops
                                        // putting the old type back.
                                        originalwheeltype = (int)car.Mods.WheelType;
                                    }
                                }
                                else if (upgrade_type == "plate_style")
                                {
                                    Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, car.Handle, currentIndex + 1);
                                }

                                // The Closed handler writes this value back, so recording it is
                                // what makes the purchase stay after the menu closes.
                                equipped_tune = currentIndex;

                                // Relabels every other row with the same row-to-price rule, then
                                // marks this row Equipped, so only one row shows Equipped at a
                                // time.
                                int innerindex = -1;
                                foreach (NativeItem innerItem in options)
                                {
                                    if (item != innerItem) { innerItem.AltTitle = "$" + (baseUpgradeValue * (innerindex + 1)).ToString(); }
                                    innerindex++;
                                }
                                item.AltTitle = "~b~Equipped";
                            }
                        };
                        // Highlighting a row applies its value straight away as a preview. For
                        // bikes, a rim preview also writes the same value to slot 24.
                        item.Selected += (sender, e) =>
                        {
                            if (upgrade_type == "standard")
                            {
                                Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, modIndex, currentIndex, CustomTires);
                                if (car.IsBike && modIndex == 23) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, currentIndex, CustomTires); }
                            }
                            else if (upgrade_type == "plate_style")
                            {
                                Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, car.Handle, currentIndex + 1);
                            }
                        };

                        index++;
                    }
                }
                else if (upgrade_type == "tint")
                {
                    // Rows are built here in a fixed order, each tied to a tint id by name. The
                    // price is base × row position, so with base 250 the rows cost None $0, Light
                    // Smoke $250, Dark Smoke $500 and Limo $750.
                    Dictionary<string, int> name_to_id = new Dictionary<string, int>()
                    {
                        {"None", 4}, {"Light Smoke", 3}, {"Dark Smoke", 2}, {"Limo", 1}
                    };

                    // Each new row is also appended to the caller's options list, which the
                    // relabel loop after a purchase walks.
                    for (int i = 0; i < 4; i++)
                    {
                        string name = "None";
                        if (i == 0) { name = "None"; }
                        else if (i == 1) { name = "Light Smoke"; }
                        else if (i == 2) { name = "Dark Smoke"; }
                        else if (i == 3) { name = "Limo"; }

                        NativeItem item = new NativeItem(name);
                        options.Add(item);

                        OutputMenu.Add(item);

                        // In tint mode equipped_tune is a raw tint id, so it is compared with the
                        // row's id and not with its position.
                        if (name_to_id[name] == equipped_tune)
                        {
                            item.AltTitle = "~b~Equipped";
                        }
                        else
                        {
                            item.AltTitle = "$" + (baseUpgradeValue * i).ToString();
                        }

                        int currentIndex = i;
                        string current_name = name;

                        item.Activated += (sender, e) =>
                        {
                            if (item.AltTitle.Contains("$"))
                            {
                                int price = baseUpgradeValue * currentIndex;
                                if (Game.Player.Money >= price)
                                {
                                    Game.Player.Money = Game.Player.Money - price;
                                    SaveGarageCars();
                                    Notification.Show("Bought upgrade for ~g~$" + price.ToString());
                                    Game.DoAutoSave();
                                }
                                else
                                {
                                    Notification.Show("~r~You can't afford this upgrade!");
                                    return;
                                }

                                // The tint id, not the row position, is written and recorded,
                                // which is what the Closed handler restores.
                                Function.Call(Hash.SET_VEHICLE_WINDOW_TINT, car.Handle, name_to_id[current_name]);
                                equipped_tune = name_to_id[current_name];

                                int innerindex = -1;
                                foreach (NativeItem innerItem in options)
                                {
                                    if (item != innerItem) { innerItem.AltTitle = "$" + (baseUpgradeValue * (innerindex + 1)).ToString(); }
                                    innerindex++;
                                }
                                item.AltTitle = "~b~Equipped";
                            }
                        };

                        item.Selected += (sender, e) =>
                        {
                            // A tint preview is applied as soon as the row is highlighted.
                            Function.Call(Hash.SET_VEHICLE_WINDOW_TINT, car.Handle, name_to_id[current_name]);
                        };
                    }
                }

                // The first clause preselects the equipped row in ranked menus other than tint,
                // whose equipped_tune is a tint id and not a row offset. The second covers rim
                // menus whose category is the car's original wheel type.
                if ((originalwheeltype == -1 && upgrade_type != "tint") || originalwheeltype == (int)car.Mods.WheelType) {
                    OutputMenu.SelectedIndex = equipped_tune+1;
                }

                // Writes back the last paid value so any unpaid preview is undone. For a rim menu
                // left in a foreign category, the old wheel type is set again first and the
                // recorded rim value is then applied to it.
                OutputMenu.Closed += (s, e) =>
                {
                    if (upgrade_type == "standard")
                    {
                        if ((originalwheeltype != -1 && originalwheeltype == (int)car.Mods.WheelType) || originalwheeltype == -1)
                        {
                            Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, modIndex, equipped_tune, CustomTires);
                            if (car.IsBike && modIndex == 23) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, equipped_tune, CustomTires); }
                        }
                        else if (originalwheeltype != -1)
                        {
                            Function.Call(Hash.SET_VEHICLE_MOD_KIT, car.Handle, 0);
                            Function.Call(Hash.SET_VEHICLE_WHEEL_TYPE, car.Handle, originalwheeltype);
                            Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, modIndex, equipped_tune, CustomTires);
                            if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, equipped_tune, CustomTires); }
                        }
                    }
                    else if (upgrade_type == "plate_style")
                    {
                        Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, car.Handle, equipped_tune + 1);
                    }
                    else if (upgrade_type == "tint")
                    {
                        Function.Call(Hash.SET_VEHICLE_WINDOW_TINT, car.Handle, equipped_tune);
                    }

                };
            }
            else
            {
                // isEnabled holds the current on/off state, read through the native that matches
                // upgrade_type.
                bool isEnabled = false;
                if (upgrade_type == "standard")
                {
                    isEnabled = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, car.Handle, modIndex);
                }
                else if (upgrade_type == "custom_tires")
                {
                    isEnabled = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, car.Handle, 23);
                }
                else if(upgrade_type == "strong_tires")
                {
                    isEnabled = !Function.Call<bool>(Hash.GET_TYRES_CAN_BURST, car.Handle);
                }

                // Only the first two options are shown; row 0 means off and row 1 means on.
                OutputMenu.Add(options[0]);
                OutputMenu.Add(options[1]);

                // When the mod is on, the off row shows '$0', so it can still be activated to
                // switch back for free. When it is off, the on row shows the base price.
                if (isEnabled)
                {
                    options[0].AltTitle = "$0";
                    options[1].AltTitle = "~b~Equipped";
                    OutputMenu.SelectedIndex = 1;
                }
                else
                {
                    options[0].AltTitle = "~b~Equipped";
                    options[1].AltTitle = "$" + baseUpgradeValue.ToString();
                    OutputMenu.SelectedIndex = 0;
                }

                // index starts at -1, so row 0 costs base × 0 = 0 and row 1 costs base × 1; for
                // Xenon lights that is $0 and $5000.
                int index = -1;
                foreach (NativeItem item in options)
                {
                    int current_idx = index;
                    item.Activated += (sender, e) =>
                    {
                        if (item.AltTitle.Contains("$"))
                        {
                            int price = baseUpgradeValue * (current_idx + 1);
                            if (Game.Player.Money >= price)
                            {
                                Game.Player.Money = Game.Player.Money - price;
                                Notification.Show("Bought upgrade for ~g~$" + price.ToString());
                                Game.DoAutoSave();
                            }
                            else
                            {
                                Notification.Show("~r~You can't afford this upgrade!");
                                return;
                            }

                            // The rim now on slot 23 is applied again with the variation flag off
                            // or on. isEnabled is updated so the Closed handler keeps the bought
                            // state.
                            if(upgrade_type == "custom_tires")
                            {
                                if (current_idx == -1)
                                {
                                    int variation = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, 23);
                                    Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 23, variation, false);
                                    if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, variation, false); }
                                    isEnabled = false;
                                }
                                if (current_idx >= 0)
                                {
                                    int variation = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, 23);
                                    Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 23, variation, true);
                                    if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, variation, true); }
                                    isEnabled = true;
                                }
                            }
                            else if(upgrade_type == "strong_tires")
                            {
                                // Switching off lets the tires burst again; switching on stops
                                // them from bursting.
                                if (current_idx == -1)
                                {
                                    Function.Call(Hash.SET_VEHICLE_TYRES_CAN_BURST, car.Handle, true);
                                }
                                if (current_idx >= 0)
                                {
                                    Function.Call(Hash.SET_VEHICLE_TYRES_CAN_BURST, car.Handle, false);
                                }
                            }
                            else if(upgrade_type == "standard")
                            {
                                // For standard toggles the slot in modIndex is switched off or on.
                                if (current_idx == -1)
                                {
                                    Function.Call<bool>(Hash.TOGGLE_VEHICLE_MOD, car.Handle, modIndex, false);
                                }
                                if (current_idx >= 0)
                                {
                                    Function.Call<bool>(Hash.TOGGLE_VEHICLE_MOD, car.Handle, modIndex, true);
                                }
                            }
                            // The garage is saved after the change is written in this toggle
                            // branch.
                            SaveGarageCars();

                            int innerindex = -1;
                            foreach (NativeItem innerItem in options)
                            {
                                if (item != innerItem) { innerItem.AltTitle = "$" + (baseUpgradeValue * (innerindex + 1)).ToString(); }
                                innerindex++;
                            }
                            item.AltTitle = "~b~Equipped";
                        }
                    };

                    // Only the custom tires mode previews on highlight; the other toggles change
                    // the car only when bought.
                    item.Selected += (sender, e) =>
                    {
                        if (upgrade_type == "custom_tires")
                        {
                            if (current_idx == -1)
                            {
                                int variation = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, 23);
                                Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 23, variation, false);
                                if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, variation, false); }
                            }
                            if (current_idx >= 0)
                            {
                                int variation = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, 23);
                                Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 23, variation, true);
                                if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, variation, true); }
                            }
                        }
                    };

                    // Restores the custom-tire flag from isEnabled, which removes a preview that
                    // was not bought.
                    OutputMenu.Closed += (s, e) =>
                    {
                        if(upgrade_type == "custom_tires")
                        {
                            int variation = Function.Call<int>(Hash.GET_VEHICLE_MOD, car.Handle, 23);
                            Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 23, variation, isEnabled);
                            if (car.IsBike) { Function.Call(Hash.SET_VEHICLE_MOD, car.Handle, 24, variation, isEnabled); }
                        }
                    };

                    index++;
                }
            }

            return OutputMenu;
        }

        /// <summary>
        /// Builds a menu for one paint slot with a single preset list. "pearl" and "rims" read
        /// GET_VEHICLE_EXTRA_COLOURS, "interior" reads TrimColor and "dashboard" reads
        /// DashboardColor. Moving through the list paints the car at once. 'Apply Current Color'
        /// costs $1500 while the shown color differs from the paid one, and closing the menu paints
        /// the paid color back.
        /// </summary>
        NativeMenu GenerateFixedColorSubMenu(string menuname, string menudescription, string upgrade_type = "standard")
        {
            // Maps a paint index back to a name for preselection. When two names share an index
            // the first one stays, so 99 is shown as 'Gold' rather than 'Straw Brown' in the pearl
            // list.
            Dictionary<int, string> reverse_paint_finish_name_to_index = new Dictionary<int, string>();
            if (upgrade_type == "pearl")
            {
                foreach (KeyValuePair<string, int> pair in metalic_preset_colors)
                {
                    if (!reverse_paint_finish_name_to_index.ContainsKey(pair.Value))
                    {
                        reverse_paint_finish_name_to_index.Add(pair.Value, pair.Key);
                    }
                }
            }
            else if (upgrade_type == "rims")
            {
                foreach (KeyValuePair<string, int> pair in rimsColors)
                {
                    if (!reverse_paint_finish_name_to_index.ContainsKey(pair.Value))
                    {
                        reverse_paint_finish_name_to_index.Add(pair.Value, pair.Key);
                    }
                }
            }
            else if (upgrade_type == "interior")
            {
                foreach (KeyValuePair<string, int> pair in interiorColors)
                {
                    if (!reverse_paint_finish_name_to_index.ContainsKey(pair.Value))
                    {
                        reverse_paint_finish_name_to_index.Add(pair.Value, pair.Key);
                    }
                }
            }
            else if (upgrade_type == "dashboard")
            {
                foreach (KeyValuePair<string, int> pair in dashColors)
                {
                    if (!reverse_paint_finish_name_to_index.ContainsKey(pair.Value))
                    {
                        reverse_paint_finish_name_to_index.Add(pair.Value, pair.Key);
                    }
                }
            }

            NativeMenu OutputMenu = new NativeMenu(menuname, menudescription);

            string[] colors = null;
            if (upgrade_type == "pearl")
            {
                colors = metalic_preset_colors.Keys.ToArray();
            }
            else if (upgrade_type == "rims")
            {
                colors = rimsColors.Keys.ToArray();
            }
            else if (upgrade_type == "interior")
            {
                colors = interiorColors.Keys.ToArray();

            }
            else if (upgrade_type == "dashboard")
            {
                colors = dashColors.Keys.ToArray();
            }

            // The list shows the keys of the table chosen above, in that table's order.
            NativeListItem<string> metallicPresetColorsItem = new NativeListItem<string>("Color", "", colors);

            // Starts disabled and labelled Equipped, since nothing has been previewed yet.
            NativeItem PurchaseButton = new NativeItem("Apply Current Color");
            OutputMenu.Add(PurchaseButton);
            PurchaseButton.AltTitle = "~b~Equipped";
            PurchaseButton.Enabled = false;

            OutputMenu.Add(metallicPresetColorsItem);

            // Holds the paid color. It starts as the car's current value and changes only after a
            // purchase.
            int cached_paint_idx = -1;
            // Pearl takes the first output of GET_VEHICLE_EXTRA_COLOURS and rims the second.
            if (upgrade_type == "pearl")
            {
                OutputArgument cachedP = new OutputArgument();
                OutputArgument cachedWheel = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, car.Handle, cachedP, cachedWheel);
                cached_paint_idx = cachedP.GetResult<int>();
            }
            else if (upgrade_type == "rims")
            {
                OutputArgument cachedP = new OutputArgument();
                OutputArgument cachedWheel = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, car.Handle, cachedP, cachedWheel);
                cached_paint_idx = cachedWheel.GetResult<int>();
            }
            else if (upgrade_type == "interior")
            {
                cached_paint_idx = (int)car.Mods.TrimColor;
            }
            else if (upgrade_type == "dashboard")
            {
                cached_paint_idx = (int)car.Mods.DashboardColor;
            }

            // If the current value is not in the table, this code preselects nothing.
            if (reverse_paint_finish_name_to_index.ContainsKey(cached_paint_idx))
            {
                metallicPresetColorsItem.SelectedItem = reverse_paint_finish_name_to_index[cached_paint_idx];
            }

            // Charges $1500 and then reads the color back from the car. The car already wears the
            // previewed color, so the preview becomes the new paid value.
            PurchaseButton.Activated += (sender, e) =>
            {
                if (Game.Player.Money >= 1500)
                {
                    Game.Player.Money = Game.Player.Money - 1500;
                    Game.DoAutoSave();
                    SaveGarageCars();
                    if (upgrade_type == "pearl")
                    {
                        OutputArgument cachedP = new OutputArgument();
                        OutputArgument cachedWheel = new OutputArgument();
                        Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, car.Handle, cachedP, cachedWheel);
                        cached_paint_idx = cachedP.GetResult<int>();
                    }
                    else if (upgrade_type == "rims")
                    {
                        OutputArgument cachedP = new OutputArgument();
                        OutputArgument cachedWheel = new OutputArgument();
                        Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, car.Handle, cachedP, cachedWheel);
                        cached_paint_idx = cachedWheel.GetResult<int>();
                    }
                    else if (upgrade_type == "interior")
                    {
                        cached_paint_idx = (int)car.Mods.TrimColor;
                    }
                    else if (upgrade_type == "dashboard")
                    {
                        cached_paint_idx = (int)car.Mods.DashboardColor;
                    }
                    PurchaseButton.AltTitle = "~b~Equipped";
                    PurchaseButton.Enabled = false;
                    
                }
                else
                {
                    Notification.Show("You can't afford this upgrade");
                }
            };

            // Paints the paid color back and returns to the Colors menu. After a purchase this is
            // the bought color; otherwise it is the color the car had.
            OutputMenu.Closed += (s, e) =>
            {
                if (upgrade_type == "pearl")
                {
                    car.Mods.PearlescentColor = (VehicleColor)cached_paint_idx;
                }
                else if (upgrade_type == "rims")
                {
                    car.Mods.RimColor = (VehicleColor)cached_paint_idx;
                }
                else if (upgrade_type == "interior")
                {
                    car.Mods.TrimColor = (VehicleColor)cached_paint_idx;
                }
                else if (upgrade_type == "dashboard")
                {
                    car.Mods.DashboardColor = (VehicleColor)cached_paint_idx;
                }

                ResprayMenu.Visible = true;
            };

            // Paints the chosen entry at once and prices the apply row only while it differs from
            // the paid color.
            metallicPresetColorsItem.ItemChanged += (sender, e) =>
            {
                if (upgrade_type == "pearl")
                {
                    car.Mods.PearlescentColor = (VehicleColor)metalic_preset_colors[metallicPresetColorsItem.SelectedItem];
                    if ((int)car.Mods.PearlescentColor != cached_paint_idx)
                    {
                        PurchaseButton.AltTitle = "$1500";
                        PurchaseButton.Enabled = true;
                    }
                    else
                    {
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                }
                else if (upgrade_type == "rims")
                {
                    car.Mods.RimColor = (VehicleColor)rimsColors[metallicPresetColorsItem.SelectedItem];
                    if ((int)car.Mods.RimColor != cached_paint_idx)
                    {
                        PurchaseButton.AltTitle = "$1500";
                        PurchaseButton.Enabled = true;
                    }
                    else
                    {
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                }
                else if (upgrade_type == "interior")
                {
                    car.Mods.TrimColor = (VehicleColor)interiorColors[metallicPresetColorsItem.SelectedItem];
                    if ((int)car.Mods.TrimColor != cached_paint_idx)
                    {
                        PurchaseButton.AltTitle = "$1500";
                        PurchaseButton.Enabled = true;
                    }
                    else
                    {
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                }
                else if (upgrade_type == "dashboard")
                {
                    car.Mods.DashboardColor = (VehicleColor)dashColors[metallicPresetColorsItem.SelectedItem];
                    if ((int)car.Mods.DashboardColor != cached_paint_idx)
                    {
                        PurchaseButton.AltTitle = "$1500";
                        PurchaseButton.Enabled = true;
                    }
                    else
                    {
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                }
            };

            return OutputMenu;
        }

        /// <summary>
        /// Builds the primary or secondary paint menu: an apply row, a paint finish list, a custom
        /// RGB submenu and the preset list. The slot's paint index and custom RGB are cached. Every
        /// control previews on the car and compares with the cache to price the apply row at $1500.
        /// Unless it is only giving way to the RGB submenu, closing the menu repaints from the
        /// cache.
        /// </summary>
        NativeMenu GenerateColorSubMenu(string menuname, string menudescription, string upgrade_type = "standard")
        {

            // Finish names mapped to paint indices; the reverse table below is used to preselect
            // the car's current finish.
            Dictionary<string, int> paint_finish_name_to_idx = new Dictionary<string, int>()
            {
                {"Standard Metallic", 2}, {"Dark Metallic", 0}, {"Bright Metallic", 111}, {"Matte", 12}, {"Util", 15},
                {"Worn", 21}, {"Brushed Metal", 117}, {"Pure Chrome", 120}, {"Colored Chrome", 158}, {"Satin", 159}
            };
            Dictionary<int, string> reverse_paint_finish_name_to_idx = new Dictionary<int, string> { 
                { 2, "Standard Metallic" },
                { 0, "Dark Metallic" },
                { 111, "Bright Metallic" },
                { 12, "Matte" },
                { 15, "Util" },
                { 21, "Worn" },
                { 117, "Brushed Metal" },
                { 120, "Pure Chrome" },
                { 158, "Colored Chrome" },
                { 159, "Satin" }
            };
            // Preset index back to name; the first name wins when names share an index.
            Dictionary<int, string> reverse_paint_presets_name_to_idx = new Dictionary<int, string>();

            foreach (KeyValuePair<string, int> pair in metalic_preset_colors)
            {
                if (!reverse_paint_presets_name_to_idx.ContainsKey(pair.Value))
                {
                    reverse_paint_presets_name_to_idx.Add(pair.Value, pair.Key);
                }
            }

            NativeMenu OutputMenu = new NativeMenu(menuname, menudescription);
            // Each call makes its own RGB submenu and adds it to the pool, so primary and
            // secondary do not share sliders.
            NativeMenu CustomColorMenu = new NativeMenu("Custom Color", "Choose a color");
            MainObjectPool.Add(CustomColorMenu);
            CustomColorMenu.UseMouse = false;


            string[] preset_colors = metalic_preset_colors.Keys.ToArray();
            NativeListItem<string> metallicPresetColorsItem = new NativeListItem<string>("Preset Colors", "", preset_colors);

            // Only "primary" and "secondary" fill the menu; any other upgrade_type returns it
            // empty.
            if (upgrade_type == "primary" || upgrade_type == "secondary")
            {
                NativeItem PurchaseButton = new NativeItem("Apply Current Color");
                OutputMenu.Add(PurchaseButton);
                PurchaseButton.AltTitle = "~b~Equipped";
                PurchaseButton.Enabled = false;

                OutputArgument cachedR = new OutputArgument(), cachedG = new OutputArgument(), cachedB = new OutputArgument();

                if (upgrade_type == "primary")
                {
                    Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle, cachedR, cachedG, cachedB);
                }
                else if (upgrade_type == "secondary")
                {
                    Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle, cachedR, cachedG, cachedB);
                }

                int cachedRed = cachedR.GetResult<int>();
                int cachedGreen = cachedG.GetResult<int>();
                int cachedBlue = cachedB.GetResult<int>();
                // The paid paint index for this slot, read from the car once when the menu is
                // built.
                int cachedPaintFinish = upgrade_type == "secondary" ? (int)car.Mods.SecondaryColor : (int)car.Mods.PrimaryColor;


                // Charges $1500 and then re-reads the slot's custom RGB and paint index into the
                // caches, so whatever is previewed now becomes the restore target.
                PurchaseButton.Activated += (sender, e) =>
                {
                    if (Game.Player.Money >= 1500)
                    {
                        Game.Player.Money = Game.Player.Money - 1500;
                        Game.DoAutoSave();
                        SaveGarageCars();
                        cachedR = new OutputArgument();
                        cachedG = new OutputArgument();
                        cachedB = new OutputArgument();

                        if (upgrade_type == "primary")
                        {
                            Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle, cachedR, cachedG, cachedB);
                        }
                        else if (upgrade_type == "secondary")
                        {
                            Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle, cachedR, cachedG, cachedB);
                        }

                        cachedRed = cachedR.GetResult<int>();
                        cachedGreen = cachedG.GetResult<int>();
                        cachedBlue = cachedB.GetResult<int>();
                        if (upgrade_type == "primary")
                        {
                            cachedPaintFinish = (int)car.Mods.PrimaryColor;
                        }
                        else if (upgrade_type == "secondary")
                        {
                            cachedPaintFinish = (int)car.Mods.SecondaryColor;
                        }
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                    else
                    {
                        Notification.Show("You can't afford this upgrade");
                    }
                };

                NativeListItem<string> PaintTypeList = new NativeListItem<string>("Paint Finish", "",
                    new string[] { "Standard Metallic", "Dark Metallic", "Bright Metallic", "Matte", "Util",
                        "Worn", "Brushed Metal", "Pure Chrome", "Colored Chrome", "Satin"});

                // Selects the current finish when it is one of the finish indices. Index 120 shows
                // 'Pure Chrome', and a plain preset such as 27 (Red) shows 'Standard Metallic'.
                // Index 0 is both 'Dark Metallic' and preset 'Black', and the first check picks
                // 'Dark Metallic'.
                if (reverse_paint_finish_name_to_idx.Keys.Contains(cachedPaintFinish))
                {
                    PaintTypeList.SelectedItem = reverse_paint_finish_name_to_idx[cachedPaintFinish];
                }
                else if (reverse_paint_presets_name_to_idx.Keys.Contains(cachedPaintFinish))
                {
                    PaintTypeList.SelectedItem = "Standard Metallic";
                }

                // The custom RGB is read, cleared, the new paint index set and the same RGB
                // written back, so the custom color is kept across a finish change. A car with
                // custom RGB 200, 10, 10 switched to 'Matte' gets index 12 and still shows 200,
                // 10, 10.
                PaintTypeList.ItemChanged += (sender, e) =>
                {
                    int paintFinish = paint_finish_name_to_idx[PaintTypeList.SelectedItem];
                    OutputArgument N = new OutputArgument();
                    OutputArgument C = new OutputArgument();
                    OutputArgument PA = new OutputArgument();
                    int N_result = 0;
                    int C_result = 0;
                    int PA_result = 0;

                    if (upgrade_type == "primary")
                    {
                        Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle, N, C, PA);
                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle);
                        car.Mods.PrimaryColor = (VehicleColor)paintFinish;
                        N_result = N.GetResult<int>();
                        C_result = C.GetResult<int>();
                        PA_result = PA.GetResult<int>();
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle, N_result, C_result, PA_result);
                    }
                    else if (upgrade_type == "secondary")
                    {
                        Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle, N, C, PA);
                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle);
                        car.Mods.SecondaryColor = (VehicleColor)paintFinish;
                        N_result = N.GetResult<int>();
                        C_result = C.GetResult<int>();
                        PA_result = PA.GetResult<int>();
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle, N_result, C_result, PA_result);
                    }

                    // Any difference from the paid finish or RGB prices the apply row; returning
                    // to the paid values disables it again.
                    if (paintFinish != cachedPaintFinish || N_result != cachedRed ||
                        C_result != cachedGreen || PA_result != cachedBlue)
                    {
                        PurchaseButton.AltTitle = "$1500";
                        PurchaseButton.Enabled = true;
                    }
                    else
                    {
                        PurchaseButton.AltTitle = "~b~Equipped";
                        PurchaseButton.Enabled = false;
                    }
                    // Preset colors can only be chosen while the finish is 'Standard Metallic'.
                    if (PaintTypeList.SelectedItem != "Standard Metallic")
                    {
                        metallicPresetColorsItem.Enabled = false;
                        metallicPresetColorsItem.Description = "Select 'Standard Metallic' finish to use these colors";
                    }
                    else
                    {
                        metallicPresetColorsItem.Enabled = true;
                        metallicPresetColorsItem.Description = "Standard Metallic Colors";
                    }
                };

                OutputMenu.Add(PaintTypeList);

                // When the RGB submenu opens, it is shown before this menu is hidden, so this
                // guard skips the restore. The paid color is restored only on a real exit.
                OutputMenu.Closed += (s, e) =>
                {
                    if (!CustomColorMenu.Visible)
                    {
                        if (upgrade_type == "primary")
                        {
                            Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle);
                            car.Mods.PrimaryColor = (VehicleColor)cachedPaintFinish;
                            Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
                                car.Handle, cachedRed, cachedGreen, cachedBlue);
                        }
                        else if (upgrade_type == "secondary")
                        {
                            Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle);
                            car.Mods.SecondaryColor = (VehicleColor)cachedPaintFinish;
                            Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR,
                                car.Handle, cachedRed, cachedGreen, cachedBlue);
                        }
                        ResprayMenu.Visible = true;
                    }
                };

                NativeItem CustomColorButton = new NativeItem("Custom Color");
                OutputMenu.Add(CustomColorButton);

                // Closing the RGB submenu returns to this color menu; the slider preview stays on
                // the car because this menu's restore was skipped.
                CustomColorMenu.Closed += (s, e) => { OutputMenu.Visible = true; CustomColorMenu.Visible = false; };
                // Both color menus are hidden; only the one that opened the RGB submenu was
                // visible.
                CustomColorButton.Activated += (s, e) =>
                {
                    CustomColorMenu.Visible = true;
                    PrimaryColorMenu.Visible = false;
                    SecondaryColorMenu.Visible = false;
                };

                // The first slider positions come from the car's custom primary RGB. The Opening
                // handlers below read the matching slot again each time the RGB submenu opens.
                OutputArgument cachedEextraRed = new OutputArgument();
                OutputArgument cachedExtraGreen = new OutputArgument();
                OutputArgument cachedExtraBlue = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle,
                    cachedEextraRed, cachedExtraGreen, cachedExtraBlue);
                int extraR = cachedEextraRed.GetResult<int>();
                int extraG = cachedExtraGreen.GetResult<int>();
                int extraB = cachedExtraBlue.GetResult<int>();

                if (upgrade_type == "primary")
                {

                    // Values 0–255 sit at their own index, so SelectedIndex equals the channel
                    // value. The range checks stop an out-of-range read from moving a slider.
                    int[] color_range = new int[256];
                    for (int i = 0; i < 256; i++)
                    {
                        color_range[i] = i;
                    }
                    NativeListItem<int> RedList = new NativeListItem<int>("Red", "", color_range);


                    if (extraR >= 0 && extraR < 256)
                    {
                        RedList.SelectedIndex = extraR;
                    }

                    NativeListItem<int> GreenList = new NativeListItem<int>("Green", "", color_range);

                    if (extraG >= 0 && extraG < 256)
                    {
                        GreenList.SelectedIndex = extraG;
                    }

                    NativeListItem<int> BlueList = new NativeListItem<int>("Blue", "", color_range);

                    if (extraB >= 0 && extraB < 256)
                    {
                        BlueList.SelectedIndex = extraB;
                    }

                    // Reads the custom RGB, clears it and writes it back, then moves the sliders
                    // to match. The sliders therefore start from what the car shows now, including
                    // a finish preview.
                    CustomColorMenu.Opening += (sender, e) =>
                    {
                        OutputArgument N = new OutputArgument();
                        OutputArgument C = new OutputArgument();
                        OutputArgument PA = new OutputArgument();

                        Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle, N, C, PA);

                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle);
                        int extraRed = N.GetResult<int>();
                        int extraGreen = C.GetResult<int>();
                        int extraBlue = PA.GetResult<int>();
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
                                car.Handle, extraRed, extraGreen, extraBlue);

                        if (extraRed >= 0 && extraRed < 256)
                        {
                            RedList.SelectedIndex = extraRed;
                        }

                        if (extraGreen >= 0 && extraGreen < 256)
                        {
                            GreenList.SelectedIndex = extraGreen;
                        }

                        if (extraBlue >= 0 && extraBlue < 256)
                        {
                            BlueList.SelectedIndex = extraBlue;
                        }
                    };

                    // Each slider writes all three channels at once and compares them with the
                    // paid RGB to price the apply row.
                    RedList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if (RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                                    BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };

                    GreenList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if (RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                                    BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };

                    BlueList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if (RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                                    BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };

                    CustomColorMenu.Add(RedList);
                    CustomColorMenu.Add(GreenList);
                    CustomColorMenu.Add(BlueList);

                    // The preset list is added after the finish list and the Custom Color row, so
                    // it sits last in the menu.
                    OutputMenu.Add(metallicPresetColorsItem);

                    // The list is disabled when the paid paint index is not a preset; otherwise
                    // the matching name is preselected. The finish check after it sets Enabled
                    // again either way, so the finish list has the final say.
                    if (!metalic_preset_colors.Values.Contains(cachedPaintFinish))
                    {
                        metallicPresetColorsItem.Enabled = false;
                        metallicPresetColorsItem.Description = "Select 'Standard Metallic' finish to use these colors";
                    }
                    else
                    {
                        metallicPresetColorsItem.SelectedItem = reverse_paint_presets_name_to_idx[cachedPaintFinish];
                    }

                    if (PaintTypeList.SelectedItem != "Standard Metallic")
                    {
                        metallicPresetColorsItem.Enabled = false;
                        metallicPresetColorsItem.Description = "Select 'Standard Metallic' finish to use these colors";
                    }
                    else
                    {
                        metallicPresetColorsItem.Enabled = true;
                        metallicPresetColorsItem.Description = "Standard Metallic Colors";
                    }

                    // Choosing a preset clears the custom RGB and sets the paint index. Only the
                    // paint index is compared with the paid one.
                    metallicPresetColorsItem.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_PRIMARY_COLOUR, car.Handle);
                        car.Mods.PrimaryColor = (VehicleColor)metalic_preset_colors[metallicPresetColorsItem.SelectedItem];
                        if ((int)car.Mods.PrimaryColor != cachedPaintFinish)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };
                }
                else if (upgrade_type == "secondary")
                {
                    
                    // Same layout as the primary block, but every read and write targets the
                    // secondary slot. Unlike the primary block, it does not preselect the current
                    // preset name.
                    int[] color_range = new int[256];
                    for (int i = 0; i < 256; i++)
                    {
                        color_range[i] = i;
                    }
                    NativeListItem<int> RedList = new NativeListItem<int>("Red", "", color_range);

                    if (extraR >= 0 && extraR < 256)
                    {
                        RedList.SelectedIndex = extraR;
                    }

                    NativeListItem<int> GreenList = new NativeListItem<int>("Green", "", color_range);

                    if (extraG >= 0 && extraG < 256)
                    {
                        GreenList.SelectedIndex = extraG;
                    }

                    NativeListItem<int> BlueList = new NativeListItem<int>("Blue", "", color_range);

                    if (extraB >= 0 && extraB < 256)
                    {
                        BlueList.SelectedIndex = extraB;
                    }

                    // Re-syncs the sliders from the secondary custom RGB each time the RGB submenu
                    // opens.
                    CustomColorMenu.Opening += (sender, e) =>
                    {

                        OutputArgument N = new OutputArgument();
                        OutputArgument C = new OutputArgument();
                        OutputArgument PA = new OutputArgument();
                        Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle, N, C, PA);

                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle);


                        int extraRed = N.GetResult<int>();
                        int extraGreen = C.GetResult<int>();
                        int extraBlue = PA.GetResult<int>();
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR,
                                car.Handle, extraRed, extraGreen, extraBlue);

                        if (extraRed >= 0 && extraRed < 256)
                        {
                            RedList.SelectedIndex = extraRed;
                        }

                        if (extraGreen >= 0 && extraGreen < 256)
                        {
                            GreenList.SelectedIndex = extraGreen;
                        }

                        if (extraBlue >= 0 && extraBlue < 256)
                        {
                            BlueList.SelectedIndex = extraBlue;
                        }
                    };

                    // Secondary sliders write all three secondary channels together and compare
                    // them with the paid secondary RGB.
                    RedList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if(RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                            BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };
                    GreenList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if (RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                            BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };
                    BlueList.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR,
                            car.Handle, RedList.SelectedItem, GreenList.SelectedItem, BlueList.SelectedItem);
                        if (RedList.SelectedItem != cachedRed || GreenList.SelectedItem != cachedGreen ||
                            BlueList.SelectedItem != cachedBlue)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };
                    CustomColorMenu.Add(RedList);
                    CustomColorMenu.Add(GreenList);
                    CustomColorMenu.Add(BlueList);

                    OutputMenu.Add(metallicPresetColorsItem);

                    // A paid secondary index that is not a preset disables the preset list before
                    // the finish check runs.
                    if (!metalic_preset_colors.Values.Contains(cachedPaintFinish))
                    {
                        metallicPresetColorsItem.Enabled = false;
                        metallicPresetColorsItem.Description = "Select 'Standard Metallic' finish to use these colors";
                    }

                    if (PaintTypeList.SelectedItem != "Standard Metallic")
                    {
                        metallicPresetColorsItem.Enabled = false;
                        metallicPresetColorsItem.Description = "Select 'Standard Metallic' finish to use these colors";
                    }
                    else
                    {
                        metallicPresetColorsItem.Enabled = true;
                        metallicPresetColorsItem.Description = "Standard Metallic Colors";
                    }
                    // A secondary preset clears the custom secondary RGB and sets the secondary
                    // paint index, priced against the paid index only.
                    metallicPresetColorsItem.ItemChanged += (sender, e) =>
                    {
                        Function.Call(Hash.CLEAR_VEHICLE_CUSTOM_SECONDARY_COLOUR, car.Handle);
                        car.Mods.SecondaryColor = (VehicleColor)metalic_preset_colors[metallicPresetColorsItem.SelectedItem];
                        if ((int)car.Mods.SecondaryColor != cachedPaintFinish)
                        {
                            PurchaseButton.AltTitle = "$1500";
                            PurchaseButton.Enabled = true;
                        }
                        else
                        {
                            PurchaseButton.AltTitle = "~b~Equipped";
                            PurchaseButton.Enabled = false;
                        }
                    };
                }

            }
            // The caller adds the returned menu to the pool; the RGB submenu was already added
            // here.
            return OutputMenu;
        }
    }
}
