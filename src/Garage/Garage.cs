/*
 * Manages one enterable garage in the game world: it prepares the interior when constructed,
 * places a map blip, and moves peds and vehicles between the entrance outside and the interior.
 * Stored cars live in two INI stores. The shared PlayerVehicles.ini has one CAR{n} section per
 * car, holding position, heading and GARAGE_ID, and each car{n}.ini holds that car's model,
 * colours and mods. When the player enters, LoadVehiclesIntoGarage clears everything near the
 * interior and respawns each car whose GARAGE_ID equals this garage's id, tracking them in the
 * parallel cars and car_ids lists. Leaving saves those lists back and deletes the spawned cars,
 * while AutoSaveTick repeats the save during a stay.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garage
{
    /// <summary>
    /// Each instance holds one garage's coordinates, sale and ownership data, its blip and the
    /// parallel cars/car_ids lists. Index i of cars is the spawned vehicle whose save number is
    /// car_ids[i], and every add or remove in this class changes both lists together.
    /// </summary>
    public class Garage
    {
        public Vector3 entrance_position;
        /// <summary>
        /// The inside pair is where a car is placed on entry and where the obstruction check looks;
        /// the outside pair is where a car is placed when it drives out.
        /// </summary>
        public Vector3 car_entrance_position_inside;
        public Vector3 car_entrance_position_outside;
        public float car_entrance_inside_heading;
        public float car_entrance_outside_heading;
        public Vector3 exit_position;
        public Vector3 interior_position;
        /// <summary>
        /// Spawned vehicles currently tracked inside. UnloadVehiclesFromGarage replaces this list
        /// with a new one, so a reference to an older list held elsewhere stops being updated.
        /// </summary>
        public List<Vehicle> cars = new List<Vehicle>();
        public List<int> car_ids = new List<int>();
        /// <summary>Game time of the next autosave, or -1 while the player is not inside.</summary>
        private int autoSaveDue = -1;
        /// <summary>
        /// Milliseconds of game time between autosaves, compared against Game.GameTime; 90000 gives
        /// one save every 90 seconds while the player is inside.
        /// </summary>
        private int autoSaveInterval = 90000;
        public string interior_name;
        public string name;
        public int garage_id;
        public bool owned;
        public int price;
        public Blip blip;
        public List<Vector3> car_positions;
        /// <summary>
        /// Read only by AddBlip to pick the blip colour of an owned garage.
        /// </summary>
        public string owner;
        /// <summary>
        /// Interior handle used by the native interior calls. It starts as the table value for
        /// interior_name, or 0 when the name is missing, and LoadInterior replaces it with a
        /// coordinate lookup for several interiors.
        /// </summary>
        private int interiorID;

        /// <summary>
        /// Maps the interior_name given to the constructor to the id passed to LoadInterior. Keys
        /// must match exactly, so an unlisted name leaves the garage with no interior and no blip.
        /// </summary>
        private Dictionary<string, int> interior_id_dict = new Dictionary<string, int>()
        {
            { "casino_garage", 275457 },
            { "vinewood_car_club", 291841 },
            { "parking_garage", 293633 },
            { "casino_basement", 292865 },
            { "auto_shop", 285953 },
            { "garment_factory_garage", 298241 },
            { "warehouse", 289537 },
            { "luxury_garage", 290561 },
            { "nightclub_garage", 271873 },
            { "hangar", 260353 },
            { "chopshop", 293377 },
            { "freakshop", 290817 },

        };
        /// <summary>
        /// Shared store of CAR{n} sections. Several methods reload it from disk before use, and
        /// SaveVehicleConfig and ExitInVehicle write through this field, so whichever object it
        /// holds at that moment is the one saved.
        /// </summary>
        private ScriptSettings save_file = ScriptSettings.Load("scripts\\Garages&Dealerships\\PlayerVehicles.ini");

        public Garage(Vector3 entrance_position, Vector3 interior_position, Vector3 car_entrance_position_inside, Vector3 car_entrance_position_outside, float car_entrance_inside_heading, float car_entrance_outside_heading, string interior_name, string name, int garage_id, bool owned, int price, bool useBlip, string owner = "null", bool showOwnerColors = true)
        {
            this.entrance_position = entrance_position;
            // exit_position receives the interior position, the same point stored in
            // interior_position.
            this.exit_position = interior_position;
            this.car_entrance_position_inside = car_entrance_position_inside;
            this.car_entrance_position_outside = car_entrance_position_outside;
            this.car_entrance_inside_heading = car_entrance_inside_heading;
            this.car_entrance_outside_heading = car_entrance_outside_heading;
            this.interior_position = interior_position;
            this.interior_name = interior_name;
            this.name = name;
            this.garage_id = garage_id;
            this.owned = owned;
            this.price = price;
            this.owner = owner;

            // These three IPLs are requested for every garage, whatever interior_name is, before
            // the interior is looked up.
            Function.Call(Hash.REQUEST_IPL, "vw_casino_garage");
            Function.Call(Hash.REQUEST_IPL, "vw_casino_main");
            Function.Call(Hash.REQUEST_IPL, "vw_casino_penthouse");

            // TryGetValue leaves interiorID at 0 when the name is not a key, which sends the
            // constructor to the failure notification below.
            interior_id_dict.TryGetValue(interior_name, out interiorID);

            if (interiorID != 0)
            {
                // Only names found in the table reach this call, so the fallback "No interior
                // found" branch of LoadInterior is never reached from the constructor.
                LoadInterior(interiorID);

                // The blip needs both useBlip and a resolved interior; a garage whose interior
                // failed gets no blip even when useBlip is set.
                if (useBlip)
                {
                    AddBlip(showOwnerColors);
                }
            }
            else
            {
                GTA.UI.Notification.Show("~r~Failed to load interior " + this.interior_name);
            }
        }

        // Create custom blip
        public void AddBlip(bool ShowOwnerColor)
        {
            // The null check makes repeat calls do nothing, so a blip is not recoloured after a
            // sale or owner change unless blip is first set back to null.
            if (blip == null)
            {
                // Garages for sale get the for-sale sprite and keep the default colour; owned ones
                // get a garage sprite and may be tinted by owner.
                if (!owned)
                {
                    blip = World.CreateBlip(entrance_position);
                    blip.Sprite = BlipSprite.GarageForSale;
                    blip.Name = name;
                    blip.IsShortRange = true;
                }
                else
                {
                    blip = World.CreateBlip(entrance_position);
                    blip.Sprite = BlipSprite.Garage2;

                    if (ShowOwnerColor)
                    {
                        // Owner names are compared exactly and case-sensitively. Any other value,
                        // including the default "null" text, falls through to white.
                        if (owner == "Michael")
                        {
                            blip.Color = BlipColor.Michael;
                        }
                        else if (owner == "Trevor")
                        {
                            blip.Color = BlipColor.Trevor;
                        }
                        else if (owner == "Franklin")
                        {
                            blip.Color = BlipColor.Franklin;
                        }
                        else
                        {
                            blip.Color = BlipColor.White;
                        }
                    }
                    else
                    {
                        blip.Color = BlipColor.White;
                    }

                    blip.Name = name;
                    blip.IsShortRange = true;
                }
            }
        }

        // Autosave function, called by the script on every tick: saves once the period of game time has passed
        public void AutoSaveTick()
        {
            // A negative autoSaveDue means no stay is active, so nothing happens; otherwise the
            // tick waits until game time reaches the due time.
            if (autoSaveDue < 0 || Game.GameTime < autoSaveDue) return;
            // The next due time is set before saving, so each period is measured from the tick
            // that fired. Example: entry at 10000 ms sets due to 100000; a tick at 100016 saves
            // and moves due to 190016.
            autoSaveDue = Game.GameTime + autoSaveInterval;
            // Perform save operation
            GTA.UI.Notification.Show("Saving...");
            // Runs on the script's tick while the player is inside. It saves every car in the lists
            // in the same way as a manual exit does.
            SaveVehiclesFromGarage();
            GTA.UI.Notification.Show("~g~All vehicles saved!");
        }

        // Function to load all vehicles from its save file into the garage
        public void LoadVehiclesIntoGarage()
        {
            // FIRST, UNLOAD ALL VEHICLES
            UnloadVehiclesFromGarage();

            // Unloading first empties both lists and deletes every vehicle near the interior, so a
            // reload never duplicates cars. The fresh load picks up anything written to the file
            // since this object last read it.
            save_file = ScriptSettings.Load("scripts\\Garages&Dealerships\\PlayerVehicles.ini");
            // The bound is evaluated again on each pass, so getLastCarID rereads the file once per
            // iteration. Ids run from 1 up to and including the highest CAR number that has a
            // model, and the check below skips any gaps.
            for (int i = 1; i <= getLastCarID(); i++)
            {
                // Check if the car exists. If not, don't load it.
                if (save_file.GetValue("CAR" + i.ToString(), "VEHICLEMODEL", "") != "")
                {
                    // A missing or non-numeric GARAGE_ID parses to 0, the value ExitInVehicle
                    // writes for a car that has left, so such entries match only a garage whose
                    // garage_id is 0.
                    int.TryParse(save_file.GetValue<string>("CAR" + i.ToString(), "GARAGE_ID", ""), out int this_garage_id);
                    // If the car is stored in the current garage, load it into the garage
                    if (this_garage_id == garage_id)
                    {
                        // A position part or heading that fails to parse becomes 0, so a section
                        // missing POS_Z, for example, spawns its car at height 0.
                        float.TryParse(save_file.GetValue<string>("CAR" + i.ToString(), "POS_X", ""), out float x_pos);
                        float.TryParse(save_file.GetValue<string>("CAR" + i.ToString(), "POS_Y", ""), out float y_pos);
                        float.TryParse(save_file.GetValue<string>("CAR" + i.ToString(), "POS_Z", ""), out float z_pos);
                        float.TryParse(save_file.GetValue<string>("CAR" + i.ToString(), "HEADING", ""), out float heading);
                        Vector3 target_pos = new Vector3(x_pos, y_pos, z_pos);
                        // Each car's appearance lives in its own car{i}.ini, numbered like its
                        // CAR{i} section. LoadVehicleConfig spawns the car and adds it and i to
                        // the lists.
                        LoadVehicleConfig("scripts\\Garages&Dealerships\\SavedCars\\car" + i.ToString() + ".ini", target_pos, heading, i);
                    }
                }
            }
        }

        // Function used to save all the vehicles in the garage
        public void SaveVehiclesFromGarage()
        {
            // Reloading gives SaveVehicleConfig a current copy of the shared file to write
            // positions into. The loop assumes car_ids has an entry for each index of cars.
            // Example: cars [A, B] with car_ids [3, 8] writes car3.ini, car8.ini and the CAR3 and
            // CAR8 sections.
            save_file = ScriptSettings.Load("scripts\\Garages&Dealerships\\PlayerVehicles.ini");
            for (int i = 0; i < cars.Count; i++)
            {
                SaveVehicleConfig("scripts\\Garages&Dealerships\\SavedCars\\car" + car_ids[i].ToString() + ".ini", cars[i], car_ids[i]);
            }
        }

        // Function to unload all vehicles
        public void UnloadVehiclesFromGarage()
        {
            // New lists are created instead of cleared, so the tracked references are dropped
            // before the sweep below deletes the vehicles.
            cars = new List<Vehicle>();
            car_ids = new List<int>();
            // The sweep deletes every vehicle within 200 units of interior_position, tracked or
            // not. A vehicle that must survive has to be moved away first, which is why
            // ExitInVehicle places its car at the outside entrance before unloading.
            foreach (Vehicle veh in World.GetAllVehicles())
            {
                if (veh.Position.DistanceTo(interior_position) < 200)
                {
                    veh.Delete();
                }
            }
        }

        // Function to teleport a ped inside. If it is the player, the cars are also loaded and the cars with the given spawned IDs are removed from the
        // respective lists
        public void TeleportInsideOnFoot(Ped ped, List<int> SpawnedCarIDs)
        {
            // Only the player triggers loading and the autosave schedule; any other ped only gets
            // the interior refresh and the move below.
            if (ped == Game.Player.Character)
            {
                LoadVehiclesIntoGarage();

                // Remove cars with ID in the SpawnedCarIDs list
                foreach (int id in SpawnedCarIDs)
                {
                    // For each id in SpawnedCarIDs, the scan keeps the last matching index, then
                    // that car is removed from both lists and deleted. Example: car_ids [3, 5, 7]
                    // and SpawnedCarIDs [5] finds index 1, deletes cars[1], and leaves car_ids [3,
                    // 7].
                    int index_to_remove = -1;
                    bool removed = false;

                    for (int i = 0; i < car_ids.Count; i++)
                    {
                        if (car_ids[i] == id)
                        {
                            index_to_remove = i;
                            removed = true;
                        }
                    }

                    // removed and index_to_remove always change together, so either test alone
                    // decides; at most one entry is removed per id.
                    if (removed && index_to_remove != -1)
                    {
                        // Remove and delete the car with the given ID
                        var car_ref_to_delete = cars[index_to_remove];
                        // The reference is taken before the lists change, because RemoveAt shifts
                        // later entries; Delete runs only after neither list holds the car.
                        cars.Remove(car_ref_to_delete);
                        car_ids.RemoveAt(index_to_remove);
                        car_ref_to_delete.Delete();
                    }
                }

                // Starts the autosave clock for this stay, so the first AutoSaveTick save comes
                // one interval after entry.
                autoSaveDue = Game.GameTime + autoSaveInterval;
            }

            // Refreshes with the current interiorID, which for the interiors found by coordinates
            // is the handle LoadInterior stored, not the table value.
            Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            ped.Position = interior_position;
        }

        // Function to exit the garage as onFoot
        public void ExitOnFoot(Ped ped)
        {
            // Only save and unload the cars if the ped is the player
            if (ped == Game.Player.Character)
            {
                // Saving must come before unloading, because unloading replaces the lists
                // SaveVehiclesFromGarage walks and deletes the cars it reads from.
                SaveVehiclesFromGarage();
                UnloadVehiclesFromGarage();
                // Setting -1 stops AutoSaveTick until the next entry.
                autoSaveDue = -1;
            }
            ped.Position = entrance_position;
        }

        // Function used to teleport the user inside with a car.
        public bool EnterInVehicle(Vehicle car, int car_id, Ped ped, List<int> SpawnedCarIDs)
        {
            // For the player, the garage is first respawned from the save files and cleared of the
            // ids in SpawnedCarIDs, then checked for a clear entrance.
            if (ped == Game.Player.Character)
            {
                // First, update the cars in the garage with the latest version
                LoadVehiclesIntoGarage();

                // Remove cars with ID in the SpawnedCarIDs list
                foreach (int id in SpawnedCarIDs)
                {
                    int index_to_remove = -1;
                    bool removed = false;

                    for (int i = 0; i < car_ids.Count; i++)
                    {
                        if (car_ids[i] == id)
                        {
                            index_to_remove = i;
                            removed = true;
                        }
                    }

                    if (removed && index_to_remove != -1)
                    {
                        // Remove and delete the car with the given ID
                        var car_ref_to_delete = cars[index_to_remove];
                        cars.Remove(car_ref_to_delete);
                        car_ids.RemoveAt(index_to_remove);
                        car_ref_to_delete.Delete();
                    }
                }

                // Any tracked car within 2 units of the inside entrance aborts entry with false.
                // The cars just loaded stay spawned, the autosave is not started, and the incoming
                // car is not moved.
                foreach (Vehicle spawned_car in cars)
                {
                    if (spawned_car.Position.DistanceTo(car_entrance_position_inside) < 2)
                    {
                        GTA.UI.Notification.Show("~r~The garage entrance is obstructed (a car inside the garage is blocking the garage's entrance)");
                        return false;
                    }
                }

                // The car is moved before SaveVehicleConfig, so its stored position is the inside
                // entrance and its CAR section records this garage's id, provided that point lies
                // within 200 units of interior_position as the save requires.
                car.Position = car_entrance_position_inside;
                car.Heading = car_entrance_inside_heading;
                SaveVehicleConfig("scripts\\Garages&Dealerships\\SavedCars\\car" + car_id + ".ini", car, car_id);

                autoSaveDue = Game.GameTime + autoSaveInterval;
            }

            // These steps run for every ped; for the player they repeat the placement made above.
            // The car is appended last, so it is tracked like the loaded cars and saved with them
            // on exit.
            car.Position = car_entrance_position_inside;
            car.Heading = car_entrance_inside_heading;
            ped.SetIntoVehicle(car, VehicleSeat.Driver);
            cars.Add(car);
            car_ids.Add(car_id);

            return true;
        }

        // Function to exit the garage with a vehicle
        public int ExitInVehicle(Vehicle car, Ped ped)
        {
            // The stay ends here, so no autosave can run while the car leaves.
            autoSaveDue = -1;

            // Placing the car at the outside entrance first also keeps it out of the deletion
            // sweep that UnloadVehiclesFromGarage makes below, as long as that point is more than
            // 200 units from interior_position.
            car.Position = car_entrance_position_outside;
            car.Heading = car_entrance_outside_heading;
            ped.SetIntoVehicle(car, VehicleSeat.Driver);

            // Remove the car from the lists
            int car_id = -1;
            // When found, the car's CAR section gets GARAGE_ID 0 and is saved at once, so later
            // loads by any garage with a nonzero id skip it. The immediate Save matters because
            // SaveVehiclesFromGarage reloads the shared file from disk. Removing it from both
            // lists keeps the save below from recording it back into this garage.
            for (int i = 0; i < cars.Count; i++)
            {
                if (cars[i] == car)
                {
                    car_id = car_ids[i];
                    save_file.SetValue("CAR" + car_ids[i].ToString(), "GARAGE_ID", 0);
                    save_file.Save();
                    cars.RemoveAt(i);
                    car_ids.RemoveAt(i);
                }
            }

            SaveVehiclesFromGarage();
            UnloadVehiclesFromGarage();

            // Returns the car's save number, or -1 when this garage was not tracking the car.
            return car_id;
        }

        // Function to get the last used car ID in the general PlayerVehicles.ini file
        private int getLastCarID()
        {
            // The file is read twice, once as settings to look up sections and once as raw lines
            // only for the count.
            save_file = ScriptSettings.Load("scripts\\Garages&Dealerships\\PlayerVehicles.ini");
            int number_of_lines = File.ReadLines("scripts\\Garages&Dealerships\\PlayerVehicles.ini").Count();
            // Starting at 1 means an empty file, or one with no models, still yields 1, so the
            // load loop checks CAR1. A model of "-1" is not counted. The result is the highest
            // number with a model, not a count of cars.
            int lastCarId = 1;
            // Assumes about 8 lines per car section. The loop includes the upper bound: 41 lines
            // gives 41/8 = 5, so ids 1 to 5 are checked. The file must exist, or File.ReadLines
            // throws.
            for (int i = 1; i <= (number_of_lines / 8); i++)
            {
                string carModel = save_file.GetValue("CAR" + i.ToString(), "VEHICLEMODEL", "");
                if (carModel != "" && carModel != "-1") { lastCarId = i; }
            }

            return lastCarId;
        }

        // Function to load an interior based on the interior ID given
        public void LoadInterior(int id)
        {
            // Branches are chosen by the id argument, but the first five act on the interiorID
            // field, which the constructor set to the same table value. Later branches overwrite
            // interiorID with the handle found at fixed coordinates.
            if (id == 275457)
            {
                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 291841)
            {
                // vinewood_car_club: one entity set is switched on and two off before the refresh
                // applies them.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_plus");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_backdrop_frames");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_signs");

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 293633)
            {
                Function.Call(Hash.REFRESH_INTERIOR, interiorID);

            }
            else if (id == 292865)
            {
                Function.Call(Hash.REFRESH_INTERIOR, interiorID);

            }
            else if (id == 285953)
            {

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);

                // Only style set 3 is active after the loop: i equal to 3 activates it, and every
                // other i from 1 to 9 deactivates its set.
                int style_to_activate = 3;
                for (int i = 1; i <= 9; i++)
                {
                    if (i != style_to_activate)
                    {
                        Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_style_" + i.ToString());
                    }
                    else
                    {
                        Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_style_" + style_to_activate.ToString());
                    }
                }
                // Enable custom title colors
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_tints");
                // Enable red accent
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_tint_style_5");

                //Enable black title 
                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "entity_set_tints", 1);

                // A second refresh follows the set and tint changes, because the refresh at the
                // top of this branch runs before any of them.
                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 298241)
            {
                // garment_factory_garage: the handle comes from the interior at these coordinates
                // and replaces the table value in interiorID.
                Vector3 j = new Vector3(750.8952f, -1000.079f, -66.74992f);

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);

            }
            else if (id == 289537)
            {
                Vector3 j = new Vector3(795.7976f, -3003.019f, -68.9998f);

                // The IPL that holds the warehouse is requested before the id lookup, which finds
                // no interior there without it.
                Function.Call(Hash.REQUEST_IPL, "reh_int_placement_sum2_interior_0_dlc_int_03_sum2_milo_");

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
                // Warehouse: all three light options are switched on, along with the tint options,
                // and the office set is switched off.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_light_option_1");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_light_option_2");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_light_option_3");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_tint_options");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_office");

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 290561) // luxury_garage
            {

                Vector3 j = new Vector3(522.4654f, -2632.928f, -48.99989f);

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                // luxury_garage: shell 02 is used in place of shells 01 and 03, and its tint set
                // gets index 3.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_shell_02");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_tint_01");

                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_shell_01");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "entity_set_shell_03");

                int tint_level = 3;

                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "entity_set_tint_01", tint_level);

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 271873)
            {
                Vector3 j = new Vector3(-1516.697f, -2997.55f, -82.20734f);

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                // nightclub_garage: the blocker and floor sets are switched on and the truck set
                // off.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "Int02_ba_garage_blocker");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "Int02_ba_floor01");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "Int02_ba_truckmod");


                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 260353) // Hangar
            {
                Vector3 j = new Vector3(-1266.317f, -2969.229f, -48.48948f);

                // The IPL is requested before the id lookup, which finds no interior there
                // without it.
                Function.Call(Hash.REQUEST_IPL, "sm_smugdlc_interior_placement_interior_0_smugdlc_int_01_milo_");

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                // Hangar: the sets come in alternatives, such as lighting a on with b and c off,
                // floor 2 on with floor 1 off, and the basic office on with the modern and
                // traditional ones off.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_tint_shell");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_floor_2");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_crane_tint");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_lighting_tint_props");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_lighting_hangar_a");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_lighting_wall_tint03");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_office_basic");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_modarea");

                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_lighting_hangar_b");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_lighting_hangar_c");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_floor_1");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_office_modern");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_office_traditional");

                // The same tint index 9 goes to the shell, mod area and crane sets, while the
                // lighting props set gets 2.
                int color = 9;

                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "set_tint_shell", color);
                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "set_modarea", color);
                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "set_crane_tint", color);
                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "set_lighting_tint_props", 2);

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 293377) // ChopShop
            {
                Vector3 j = new Vector3(1088.0f, -2275.0f, -48.99994f);

                interiorID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

                // ChopShop: three sets are switched on, all four car-lift states are switched off,
                // and the tint set gets index 1.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_tint_b");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_mechanic_upgrade");
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_safe_upgrade");

                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_car_lift_01_up");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_car_lift_01_down");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_car_lift_02_up");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, interiorID, "set_car_lift_02_down");

                int shell = 1;

                Function.Call(Hash.SET_INTERIOR_ENTITY_SET_TINT_INDEX, interiorID, "set_tint_b", shell);

                Function.Call(Hash.REFRESH_INTERIOR, interiorID);
            }
            else if (id == 290817) // FreakShop
            {
                // FreakShop: uses the id argument instead of interiorID; the two are equal when
                // called from the constructor.
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, id, "entity_set_roller_door_closed");
                Function.Call(Hash.REFRESH_INTERIOR, id);
            }
            else
            {
                // Reached only for an id without a branch; the constructor never passes such an
                // id.
                GTA.UI.Notification.Show("~r~No interior found.");
            }
        }

        /// <summary>
        /// Separate loader that leaves interiorID alone. It looks up the interior at fixed
        /// coordinates and shows the handle as a notification. On a nonzero handle it applies the
        /// same sets as the vinewood_car_club branch and teleports the player there.
        /// </summary>
        public void LoadVinewoodCarClub()
        {
            Vector3 j = new Vector3(1202.407f, -3251.251f, -50.0f);

            int vinewoodCarClubID = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);
            GTA.UI.Notification.Show(vinewoodCarClubID.ToString());
            if (vinewoodCarClubID != 0)
            {
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, vinewoodCarClubID, "entity_set_plus");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, vinewoodCarClubID, "entity_set_backdrop_frames");
                Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, vinewoodCarClubID, "entity_set_signs");

                Function.Call(Hash.REFRESH_INTERIOR, vinewoodCarClubID);
                Game.Player.Character.Position = j;
            }
            else
            {
                GTA.UI.Notification.Show("No interior found at coords");
            }
        }

        /// <summary>
        /// Uses a fixed handle instead of a coordinate lookup, then refreshes it and teleports the
        /// player to the given point.
        /// </summary>
        public void LoadCartelGarage()
        {
            Vector3 j = new Vector3(1220.133f, -2277.844f, -50.0f);

            int cartelGarage = 293633;

            if (cartelGarage != 0)
            {
                Function.Call(Hash.REFRESH_INTERIOR, cartelGarage);
                Game.Player.Character.Position = j;
            }
            else
            {
                GTA.UI.Notification.Show("No interior found at coords");
            }
        }

        /// <summary>
        /// Looks up the interior at these coordinates and shows the handle. Only on a nonzero
        /// handle does it refresh the interior and teleport the player there.
        /// </summary>
        public void LoadCasinoBasement()
        {

            Vector3 j = new Vector3(858.0f, -2275f, -50f);

            int casinoBasementId = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

            GTA.UI.Notification.Show(casinoBasementId.ToString());

            if (casinoBasementId != 0)
            {
                Function.Call(Hash.REFRESH_INTERIOR, casinoBasementId);
                Game.Player.Character.Position = j;
            }
            else
            {
                GTA.UI.Notification.Show("No interior found at coords");
            }

        }

        /// <summary>
        /// Same lookup pattern for the auto shop, activating style 3 and the two tint sets as
        /// LoadInterior does, but without the tint index call.
        /// </summary>
        public void LoadAutoShop()
        {
            Vector3 j = new Vector3(-1350f, 160f, -100f);

            int autoShopId = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, j.X, j.Y, j.Z);

            GTA.UI.Notification.Show(autoShopId.ToString());

            if (autoShopId != 0)
            {
                Function.Call(Hash.REFRESH_INTERIOR, autoShopId);

                int style_to_activate = 3;
                for (int i = 1; i <= 9; i++)
                {
                    if (i != style_to_activate)
                    {
                        Function.Call(Hash.DEACTIVATE_INTERIOR_ENTITY_SET, autoShopId, "entity_set_style_" + i.ToString());
                    }
                    else
                    {
                        Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, autoShopId, "entity_set_style_" + style_to_activate.ToString());
                    }
                }
                // Enable custom title colors
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, autoShopId, "entity_set_tints");
                // Enable red accent
                Function.Call(Hash.ACTIVATE_INTERIOR_ENTITY_SET, autoShopId, "entity_set_tint_style_5");



                Function.Call(Hash.REFRESH_INTERIOR, autoShopId);
                Game.Player.Character.Position = j;
            }
            else
            {
                GTA.UI.Notification.Show("No interior found at coords");
            }

        }

        // Save a vehicle's mods in a file
        private void SaveVehicleConfig(string filePath, Vehicle playerVehicle, int car_id)
        {
            Vehicle playerCar = playerVehicle;
            // The mod kit is installed before any mod or colour is read from the car.
            playerCar.Mods.InstallModKit();

            string plate = playerCar.Mods.LicensePlate;
            int model = playerCar.Model.Hash;
            int primaryColor = (int)playerCar.Mods.PrimaryColor;
            int secondaryColor = (int)playerCar.Mods.SecondaryColor;
            int livery = playerCar.Mods.Livery;
            int rimColor = (int)playerCar.Mods.RimColor;

            // Check if the vehicle parameters are valid before saving
            if ((playerVehicle != null) && (playerVehicle.Exists()) && (playerCar.Model.IsValid))
            {
                // Only a car within 200 units of interior_position is saved; a car further away
                // gets the invalid-position notification and neither file is written.
                if (playerVehicle.Position.DistanceTo(interior_position) <= 200)
                {
                    // Two files are written: this car{id}.ini receives the [Vehicle] appearance
                    // keys, while the shared save_file field receives position, heading and
                    // GARAGE_ID under CAR{id}. Example: car_id 4 writes car4.ini and section CAR4.
                    ScriptSettings saveFile = ScriptSettings.Load(filePath);
                    int wheelType = (int)playerCar.Mods.WheelType;
                    // Existing data
                    saveFile.SetValue("Vehicle", "Model", model);
                    saveFile.SetValue("Vehicle", "Color", primaryColor);
                    saveFile.SetValue("Vehicle", "SecondaryColor", secondaryColor);
                    saveFile.SetValue("Vehicle", "Livery", livery);
                    saveFile.SetValue("Vehicle", "RimColor", rimColor);
                    saveFile.SetValue("Vehicle", "Plate", plate);
                    saveFile.SetValue("Vehicle", "WheelType", wheelType);
                    // Rim copies mod 23; LoadVehicleConfig reuses it for both slot 23 and slot 24
                    // when custom tyres are restored.
                    int RimMod = Function.Call<int>(Hash.GET_VEHICLE_MOD, playerCar, 23);
                    saveFile.SetValue("Vehicle", "Rim", RimMod);

                    int Mod18V = Function.Call<int>(Hash.GET_VEHICLE_MOD, playerCar, 18);
                    saveFile.SetValue("Vehicle", "Mod18", Mod18V);

                    // Loop through all the mods
                    for (int i = 0; i < 54; i++)
                    {
                        // Mod0 to Mod53 are written. For slots 17 to 22, a toggle that is on
                        // overwrites the value with 1, while one that is off keeps whatever
                        // GET_VEHICLE_MOD returned. Loading reads back only Mod0 to Mod49.
                        int value = Function.Call<int>(Hash.GET_VEHICLE_MOD, playerCar.Handle, i);

                        // Save each mod
                        saveFile.SetValue("Vehicle", "Mod" + i.ToString(), value);

                        // Check extras off/on separately
                        if (i >= 17 && i <= 22)
                        {
                            bool isToggled = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, playerCar.Handle, i);
                            if (isToggled)
                            {
                                saveFile.SetValue("Vehicle", "Mod" + i.ToString(), 1);
                            }
                        }
                    }

                    List<bool> extrasStatesList = new List<bool>();
                    // Get the extras' states
                    for (int i = 0; i <= 19; i++)
                    {
                        bool extraIsOn = playerCar.IsExtraOn(i);
                        extrasStatesList.Add(extraIsOn);
                    }

                    // Save each extra's state (on/off)
                    int extraIndex = 0;
                    foreach (bool extra in extrasStatesList)
                    {
                        saveFile.SetValue("Vehicle", "Extra" + extraIndex.ToString(), extra);
                        extraIndex++;
                    }
                    // The CAR section is saved here, before the rest of the car file is filled.
                    // The car file reaches disk only at the final Save, so a failure in between
                    // leaves the position updated but not the appearance.
                    save_file.SetValue("CAR" + car_id.ToString(), "POS_X", playerVehicle.Position.X);
                    save_file.SetValue("CAR" + car_id.ToString(), "POS_Y", playerVehicle.Position.Y);
                    save_file.SetValue("CAR" + car_id.ToString(), "POS_Z", playerVehicle.Position.Z);
                    save_file.SetValue("CAR" + car_id.ToString(), "HEADING", playerVehicle.Heading);
                    save_file.SetValue("CAR" + car_id.ToString(), "GARAGE_ID", garage_id);
                    save_file.Save();




                    // Mod18 is written three times in all. This last write wins, leaving 1 when
                    // toggle 18 is on and 0 otherwise, which is the value LoadVehicleConfig
                    // checks.
                    if (Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, playerCar.Handle, 18))
                    {
                        saveFile.SetValue("Vehicle", "Mod18", 1);
                    }
                    else
                    {
                        saveFile.SetValue("Vehicle", "Mod18", 0);
                    }
                    // Plate Type
                    int plateType = Function.Call<int>(Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, playerCar.Handle);
                    saveFile.SetValue("Vehicle", "PlateType", plateType);

                    // Custom Tires
                    bool customTiresFront = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, playerCar.Handle, 23);
                    bool customTiresBack = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, playerCar.Handle, 24);
                    saveFile.SetValue("Vehicle", "CustomTiresFront", customTiresFront);
                    saveFile.SetValue("Vehicle", "CustomTiresBack", customTiresBack);

                    // Bulletproof Tires
                    bool bulletproofTires = Function.Call<bool>(Hash.GET_VEHICLE_TYRES_CAN_BURST, playerCar.Handle);
                    // A car whose tyres cannot burst is stored as True, and LoadVehicleConfig
                    // turns True back into can-burst false.
                    saveFile.SetValue("Vehicle", "BulletproofTires", !bulletproofTires); // ! because on/off are reversed

                    // Neon Lights
                    bool neonLeft = Function.Call<bool>(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 0);
                    bool neonRight = Function.Call<bool>(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 1);
                    bool neonFront = Function.Call<bool>(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 2);
                    bool neonBack = Function.Call<bool>(Hash.GET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 3);
                    saveFile.SetValue("Vehicle", "NeonLeft", neonLeft);
                    saveFile.SetValue("Vehicle", "NeonRight", neonRight);
                    saveFile.SetValue("Vehicle", "NeonFront", neonFront);
                    saveFile.SetValue("Vehicle", "NeonBack", neonBack);

                    // Window Tint
                    int windowTint = Function.Call<int>(Hash.GET_VEHICLE_WINDOW_TINT, playerCar.Handle);
                    saveFile.SetValue("Vehicle", "WindowTint", windowTint);

                    // Xenon Lights
                    bool xenonLights = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, playerCar.Handle, 22);
                    saveFile.SetValue("Vehicle", "XenonLights", xenonLights);

                    // The neon colour comes back through three output arguments, one per channel,
                    // which hold their values only after the call fills them.
                    OutputArgument outRedA = new OutputArgument();
                    OutputArgument outGreenA = new OutputArgument();
                    OutputArgument outBlueA = new OutputArgument();

                    Function.Call(Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR, playerCar.Handle, outRedA, outGreenA, outBlueA);

                    int outRed = outRedA.GetResult<int>();
                    int outGreen = outGreenA.GetResult<int>();
                    int outBlue = outBlueA.GetResult<int>();

                    saveFile.SetValue("Vehicle", "NeonLightR", outRed);
                    saveFile.SetValue("Vehicle", "NeonLightG", outGreen);
                    saveFile.SetValue("Vehicle", "NeonLightB", outBlue);

                    // Define OutputArguments for the pearlescent and wheel colors
                    OutputArgument pearlescentArg = new OutputArgument(); // Default States
                    OutputArgument wheelColorArg = new OutputArgument();

                    // The first output holds the pearlescent colour, saved further down.
                    Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, playerCar.Handle, pearlescentArg, wheelColorArg);

                    // Primary Color
                    OutputArgument pr = new OutputArgument();
                    OutputArgument pg = new OutputArgument();
                    OutputArgument pb = new OutputArgument();

                    // Secondary Color
                    OutputArgument sr = new OutputArgument();
                    OutputArgument sg = new OutputArgument();
                    OutputArgument sb = new OutputArgument();

                    // The custom RGB values for both paint layers are read into six outputs and
                    // saved as PrimaryR/G/B and SecondaryR/G/B.
                    Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, playerCar.Handle, pr, pg, pb);
                    Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, playerCar.Handle, sr, sg, sb);

                    int priR = pr.GetResult<int>();
                    int priG = pg.GetResult<int>();
                    int priB = pb.GetResult<int>();

                    saveFile.SetValue("Vehicle", "PrimaryR", priR);
                    saveFile.SetValue("Vehicle", "PrimaryG", priG);
                    saveFile.SetValue("Vehicle", "PrimaryB", priB);

                    int secR = sr.GetResult<int>();
                    int secG = sg.GetResult<int>();
                    int secB = sb.GetResult<int>();

                    saveFile.SetValue("Vehicle", "SecondaryR", secR);
                    saveFile.SetValue("Vehicle", "SecondaryG", secG);
                    saveFile.SetValue("Vehicle", "SecondaryB", secB);

                    // Pearlescent
                    int pearlescentVal = pearlescentArg.GetResult<int>();
                    saveFile.SetValue("Vehicle", "Pearlescent", pearlescentVal);

                    // Xenon Color
                    int xenonColor = Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHTS_COLOR, playerCar.Handle);
                    saveFile.SetValue("Vehicle", "XenonColor", xenonColor);

                    // Smoke color
                    OutputArgument rSmoke = new OutputArgument();
                    OutputArgument gSmoke = new OutputArgument();
                    OutputArgument bSmoke = new OutputArgument();

                    Function.Call(Hash.GET_VEHICLE_TYRE_SMOKE_COLOR, playerCar.Handle, rSmoke, gSmoke, bSmoke);
                    int r_smoke = rSmoke.GetResult<int>();
                    int g_smoke = gSmoke.GetResult<int>();
                    int b_smoke = bSmoke.GetResult<int>();

                    saveFile.SetValue("Vehicle", "SmokeR", r_smoke);
                    saveFile.SetValue("Vehicle", "SmokeG", g_smoke);
                    saveFile.SetValue("Vehicle", "SmokeB", b_smoke);

                    // Interior & Dashboard Colors
                    OutputArgument interior = new OutputArgument();
                    OutputArgument dashboard = new OutputArgument();

                    Function.Call(Hash.GET_VEHICLE_INTERIOR_COLOUR, playerCar.Handle, interior);
                    Function.Call(Hash.GET_VEHICLE_DASHBOARD_COLOUR, playerCar.Handle, dashboard);

                    int interior_color = interior.GetResult<int>();
                    int dashboard_color = dashboard.GetResult<int>();

                    saveFile.SetValue("Vehicle", "InteriorColor", interior_color);
                    saveFile.SetValue("Vehicle", "DashboardColor", dashboard_color);

                    // All [Vehicle] keys reach disk only with this Save.
                    saveFile.Save();
                }
                else
                {
                    GTA.UI.Notification.Show("~r~Error saving vehicle: Invalid position");
                }
            }
            else
            {
                GTA.UI.Notification.Show("~r~Error saving vehicle: Vehicle doesn't exist");
            }
        }


        // Spawn car in the garage
        private void LoadVehicleConfig(string filePath, Vector3 position, float heading, int car_id)
        {
            // Reads the car{id}.ini written by SaveVehicleConfig. Model, Color, SecondaryColor,
            // Livery, RimColor, Rim and WheelType go through int.Parse, so a missing or
            // non-numeric value throws before any car is created.
            ScriptSettings saveFile = ScriptSettings.Load(filePath);

            // Read the saved vehicle data
            Model modelHash = (Model)int.Parse(saveFile.GetValue<string>("Vehicle", "Model", ""));
            string primaryColor = saveFile.GetValue<string>("Vehicle", "Color", "");
            string secondaryColor = saveFile.GetValue<string>("Vehicle", "SecondaryColor", "");
            string livery = saveFile.GetValue<string>("Vehicle", "Livery", "");
            string rimColor = saveFile.GetValue<string>("Vehicle", "RimColor", "");
            int primaryColorVal = int.Parse(primaryColor);
            int secColorVal = int.Parse(secondaryColor);
            int liveryVal = int.Parse(livery);
            int rimColorVal = int.Parse(rimColor);

            string licensePlate = saveFile.GetValue<string>("Vehicle", "Plate", "");
            string wheelTypeString = saveFile.GetValue<string>("Vehicle", "WheelType", "");

            int rimMod = int.Parse(saveFile.GetValue<string>("Vehicle", "Rim", ""));

            int wheelType = int.Parse(wheelTypeString);

            // A model that is not in the game files or not valid stops here with a notification,
            // so nothing is spawned or tracked for that id.
            if (modelHash.IsInCdImage && modelHash.IsValid)
            {
                // Request the model and wait until it's available
                while (!modelHash.IsLoaded)
                {
                    // Requests the model and yields 10 ms per pass until it is loaded, with no
                    // time limit.
                    modelHash.Request();
                    Script.Wait(10);
                }
            }
            else
            {
                GTA.UI.Notification.Show("~r~Error: Invalid vehicle model");
                return;
            }

            // The car is created with heading 0 and then turned to the saved heading.
            Vehicle playerCar = World.CreateVehicle(modelHash, position, 0f);
            playerCar.Heading = heading;

            // Set the colors and other properties
            playerCar.Mods.PrimaryColor = (VehicleColor)primaryColorVal;
            playerCar.Mods.SecondaryColor = (VehicleColor)secColorVal;
            playerCar.Mods.Livery = liveryVal;
            playerCar.Mods.LicensePlate = licensePlate;

            // Mod kit 0 is set before the wheel type and before every SET_VEHICLE_MOD call below.
            Function.Call(Hash.SET_VEHICLE_MOD_KIT, playerCar, 0);
            Function.Call(Hash.SET_VEHICLE_WHEEL_TYPE, playerCar, wheelType);

            playerCar.Mods.RimColor = (VehicleColor)rimColorVal;

            // Loop through all the mods
            for (int i = 0; i < 50; i++)
            {
                // Mod0 to Mod49 are restored and missing keys are skipped. Slots 17 to 22 go
                // through bool.TryParse, which accepts only True or False text, so a stored number
                // such as 1 toggles the slot off. Slots 18, 20 and 22 are switched back on by the
                // Mod18, smoke and XenonLights steps further down. All other slots need integer
                // text, or int.Parse throws.
                string data = saveFile.GetValue<string>("Vehicle", "Mod" + i.ToString(), "");
                if (data != "")
                {
                    if (i >= 17 && i <= 22)
                    {
                        bool val = false; // Default value
                        bool.TryParse(data, out val);
                        Function.Call<bool>(Hash.TOGGLE_VEHICLE_MOD, playerCar.Handle, i, val);
                    }
                    else
                    {
                        var val = int.Parse(data);
                        Function.Call(Hash.SET_VEHICLE_MOD, playerCar.Handle, i, val, false);
                    }
                }
            }

            // Loop through each extra
            for (int i = 0; i < 20; i++)
            {
                // All twenty extras must be present as True or False text, since bool.Parse throws
                // on a missing or other value.
                string data = saveFile.GetValue<string>("Vehicle", "Extra" + i.ToString(), "");
                bool val = bool.Parse(data);
                playerCar.ToggleExtra(i, val);
            }

            // Switches slot 18 on when the saved Mod18 is 1; a 0 leaves the state set by the loop
            // above.
            if (saveFile.GetValue<string>("Vehicle", "Mod18", "") == "1")
            {
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, playerCar.Handle, 18, true);
            }

            string plateTypeStr = saveFile.GetValue<string>("Vehicle", "PlateType", "");
            if (plateTypeStr != "")
            {
                int plateType = int.Parse(plateTypeStr);
                Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, playerCar.Handle, plateType);
            }

            string customTiresFrontStr = saveFile.GetValue<string>("Vehicle", "CustomTiresFront", "");
            string customTiresBackStr = saveFile.GetValue<string>("Vehicle", "CustomTiresBack", "");

            // Custom tyres reuse the saved Rim value for both slot 23 and slot 24, with the
            // custom-tyre flag set.
            if (customTiresFrontStr == "True")
            {
                Function.Call(Hash.SET_VEHICLE_MOD, playerCar.Handle, 23, rimMod, true);
            }
            if (customTiresBackStr == "True")
            {
                Function.Call(Hash.SET_VEHICLE_MOD, playerCar.Handle, 24, rimMod, true);
            }

            // Only the exact text "True", the way .NET writes a true bool, counts as set; any
            // other value falls to the burstable branch.
            if (saveFile.GetValue<string>("Vehicle", "BulletproofTires", "") == "True")
            {
                Function.Call(Hash.SET_VEHICLE_TYRES_CAN_BURST, playerCar.Handle, false);
            }
            else
            {
                Function.Call(Hash.SET_VEHICLE_TYRES_CAN_BURST, playerCar.Handle, true);
            }

            // Neon Lights
            if (saveFile.GetValue<string>("Vehicle", "NeonLeft", "") == "True")
            {
                // A neon side is only switched on when saved as True; a side saved as off keeps
                // the new car's default.
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 0, true);
            }

            if (saveFile.GetValue<string>("Vehicle", "NeonRight", "") == "True")
            {
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 1, true);
            }

            if (saveFile.GetValue<string>("Vehicle", "NeonFront", "") == "True")
            {
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 2, true);
            }

            if (saveFile.GetValue<string>("Vehicle", "NeonBack", "") == "True")
            {
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, playerCar.Handle, 3, true);
            }

            // Xenon Lights
            if (saveFile.GetValue<string>("Vehicle", "XenonLights", "") == "True")
            {
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, playerCar.Handle, 22, true);
            }

            // Window Tint
            string windowTintStr = saveFile.GetValue<string>("Vehicle", "WindowTint", "");
            if (windowTintStr != "")
            {
                int windowTint = int.Parse(windowTintStr);
                Function.Call(Hash.SET_VEHICLE_WINDOW_TINT, playerCar.Handle, windowTint);
            }

            // Neon Color
            string neonRStr = saveFile.GetValue<string>("Vehicle", "NeonLightR", "");
            string neonGStr = saveFile.GetValue<string>("Vehicle", "NeonLightG", "");
            string neonBStr = saveFile.GetValue<string>("Vehicle", "NeonLightB", "");
            // A colour is applied only when all three channels are present; if one channel is
            // missing, the whole colour is skipped.
            if (neonRStr != "" && neonGStr != "" && neonBStr != "")
            {
                int neonR = int.Parse(neonRStr);
                int neonG = int.Parse(neonGStr);
                int neonB = int.Parse(neonBStr);
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, playerCar.Handle, neonR, neonG, neonB);
            }

            // Primary Colors
            string primaryR = saveFile.GetValue<string>("Vehicle", "PrimaryR", "");
            string primaryG = saveFile.GetValue<string>("Vehicle", "PrimaryG", "");
            string primaryB = saveFile.GetValue<string>("Vehicle", "PrimaryB", "");

            if (primaryR != "" && primaryG != "" && primaryB != "" && primaryR != "" && primaryG != "" && primaryB != "")
            {
                int primaryRVal = int.Parse(primaryR);
                int primaryGVal = int.Parse(primaryG);
                int primaryBVal = int.Parse(primaryB);
                Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, playerCar.Handle, primaryRVal, primaryGVal, primaryBVal);
            }

            // Secondary Colors
            string secondaryR = saveFile.GetValue<string>("Vehicle", "SecondaryR", "");
            string secondaryG = saveFile.GetValue<string>("Vehicle", "SecondaryG", "");
            string secondaryB = saveFile.GetValue<string>("Vehicle", "SecondaryB", "");
            if (secondaryR != "" && secondaryG != "" && secondaryB != "")
            {
                int secondaryRVal = int.Parse(secondaryR);
                int secondaryGVal = int.Parse(secondaryG);
                int secondaryBVal = int.Parse(secondaryB);
                Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, playerCar.Handle, secondaryRVal, secondaryGVal, secondaryBVal);
            }

            // Smoke
            string smokeR = saveFile.GetValue<string>("Vehicle", "SmokeR", "");
            string smokeG = saveFile.GetValue<string>("Vehicle", "SmokeG", "");
            string smokeB = saveFile.GetValue<string>("Vehicle", "SmokeB", "");
            if (smokeR != "" && smokeG != "" && smokeB != "")
            {
                // A saved smoke colour also switches on toggle slot 20 before the colour is set.
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, playerCar.Handle, 20, true);
                int smokeRVal = int.Parse(smokeR);
                int smokeGVal = int.Parse(smokeG);
                int smokeBVal = int.Parse(smokeB);
                Function.Call(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, playerCar.Handle, smokeRVal, smokeGVal, smokeBVal);
            }

            // Xenon Color
            if (saveFile.GetValue<string>("Vehicle", "XenonColor", "") != "")
            {
                int xColor = int.Parse(saveFile.GetValue<string>("Vehicle", "XenonColor", ""));
                Function.Call(Hash.SET_VEHICLE_XENON_LIGHTS_COLOR, playerCar.Handle, xColor);
            }

            // Pearlescent
            if (saveFile.GetValue<string>("Vehicle", "Pearlescent", "") != "")
            {
                int pearlescent = int.Parse(saveFile.GetValue<string>("Vehicle", "Pearlescent", ""));
                // The rim colour read at the top is passed as the wheel colour alongside the
                // pearlescent value.
                Function.Call(Hash.SET_VEHICLE_EXTRA_COLOURS, playerCar.Handle, pearlescent, rimColorVal);
            }

            // Interior
            string interiorColor = saveFile.GetValue<string>("Vehicle", "InteriorColor", "");
            if (interiorColor != "")
            {
                int interiorVal = int.Parse(interiorColor);
                Function.Call(Hash.SET_VEHICLE_INTERIOR_COLOUR, playerCar.Handle, interiorVal);
            }

            // Dashboard
            string dashboardColor = saveFile.GetValue<string>("Vehicle", "DashboardColor", "");
            if (dashboardColor != "")
            {
                int dashboardVal = int.Parse(dashboardColor);
                Function.Call(Hash.SET_VEHICLE_DASHBOARD_COLOUR, playerCar.Handle, dashboardVal);
            }

            // Wash the car so that no dirty decals are visible
            playerCar.Wash();
            playerCar.RadioStation = RadioStation.RadioOff;
            // Adding the car to both lists is what lets SaveVehiclesFromGarage, the spawned-id
            // removal and ExitInVehicle find it later.
            cars.Add(playerCar);
            car_ids.Add(car_id);
        }
    }
}
