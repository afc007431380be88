/*
 * Runs one car dealership that exists in the world only while the player is near it: Update loads
 * or unloads it by distance and active missions, and while it is loaded DisplayInteractionHint
 * runs the salesman's order menu, the test-drive timer and the prompts at each showroom slot. The
 * first load (SetUpDealership) picks random models from DealerList.ini, spawns them and records
 * each one as a CachedVehicle, so later loads (LoadDealership) respawn the same cars. Every
 * showroom slot is one index shared by car_spawn_positions, car_rotations, cars, cachedVehicles,
 * purchased_status and CarMenus, so these lists must keep the same order and length. Buying,
 * test-driving and stealing a car all work through that index. Orders placed with the salesman
 * instead build a vehicle, pass it to the script's SaveNewVehicle for later delivery, and then
 * delete it.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Garage
{
    /// <summary>
    /// Holds one dealership's showroom, salesman and menus. Main supplies the settings, the shared
    /// menu pool menu1 and SaveNewVehicle.
    /// </summary>
    public class Dealership
    {
        /// <summary>
        /// Centre of the dealership: the blip, the salesman's spawn point and every load and unload
        /// distance check are measured from here.
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Each entry is one showroom slot. car_rotations holds the heading for the same index.
        /// </summary>
        public List<Vector3> car_spawn_positions;
        public List<float> car_rotations;
        /// <summary>
        /// One "For sale" menu per slot, in slot order. DisplayVehicleMenu opens CarMenus[i] for
        /// slot i.
        /// </summary>
        public List<NativeMenu> CarMenus = new List<NativeMenu> { };
        /// <summary>
        /// The constructor picks one of these at random as the salesman model.
        /// </summary>
        private List<PedHash> salesman_models = new List<PedHash> { (PedHash)691061163, unchecked((PedHash)(-1589423867)), (PedHash)776079908, unchecked((PedHash)(-1755309778)), unchecked((PedHash)(-1280051738)), unchecked((PedHash)(-2063996617)), (PedHash)1704428387 };
        public string name;
        public bool test_drive;
        private Ped salesman;
        private Model salesman_model;
        public Vehicle test_driven_car;
        public int test_driven_car_id;
        private int startTime;
        /// <summary>
        /// True when slot i should show no prompt: the car there was bought, stolen or is out on a
        /// test drive.
        /// </summary>
        public List<bool> purchased_status = new List<bool> { };
        /// <summary>
        /// The spawned showroom vehicle for each slot. A slot holds null once its car is bought or
        /// stolen, which keeps UnloadDealership from deleting the player's car.
        /// </summary>
        public List<Vehicle> cars = new List<Vehicle> { };
        /// <summary>
        /// Seconds to wait for the player and salesman to board a test-drive car before both are
        /// placed in their seats.
        /// </summary>
        public int timeout = 10;
        private Main script;
        public Blip blip;
        public bool isLoaded;
        /// <summary>
        /// Holds only the order menu. CreateOrderMenu replaces it, while the per-car menus live in
        /// the script's menu1.
        /// </summary>
        public ObjectPool menuPool = new ObjectPool();
        private NativeMenu orderMenu;
        private NativeItem modelInputItem;
        private NativeListItem vehicleColorList;
        private NativeCheckboxItem TuningToggle;
        private NativeCheckboxItem TintToggle;
        private NativeItem placeOrderItem;
        /// <summary>
        /// Matched by position to the names in the order menu's Color list, so selected_color
        /// indexes straight into this list. Both lists have ten entries and must stay in step.
        /// </summary>
        private List<VehicleColor> vehicleColors = new List<VehicleColor>() { VehicleColor.MetallicWhite, (VehicleColor)8, VehicleColor.MetallicBlack, VehicleColor.MetallicRed, VehicleColor.MetallicOrange, (VehicleColor)91, (VehicleColor)53, (VehicleColor)64, (VehicleColor)145, (VehicleColor)135 };
        /// <summary>
        /// False until SetUpDealership first runs. After that, nearing the dealership calls
        /// LoadDealership instead.
        /// </summary>
        private bool hasBeenInitialized;
        private string selected_model;
        /// <summary>
        /// Index into vehicleColors. It starts at 0, which is the first colour in the list.
        /// </summary>
        private int selected_color;
        /// <summary>
        /// Multiplier on list prices for salesman orders only. Showroom purchases charge the plain
        /// list price.
        /// </summary>
        private float priceModifier;
        /// <summary>
        /// Appearance of each showroom car, by slot index. A null entry marks a slot that
        /// LoadDealership leaves empty.
        /// </summary>
        private List<CachedVehicle> cachedVehicles = new List<CachedVehicle> { };
        /// <summary>
        /// In milliseconds. The default of 300000 is five minutes, and the timer shows it in whole
        /// minutes via /60000.
        /// </summary>
        public int test_drive_time = 300000;
        /// <summary>
        /// Opening hours are compared with the game clock's hour as open_time &lt;= hour &lt;
        /// close_time. With 9 and 20 the dealership is open from 9:00 to 19:59.
        /// </summary>
        public int open_time = 9;
        public int close_time = 20;
        /// <summary>
        /// Also serves as the load radius: Update loads the dealership inside this distance and
        /// unloads it outside.
        /// </summary>
        public float unload_distance = 200.0f;
        private int dealerComission = 15;
        /// <summary>
        /// Seconds. It is multiplied by 1000 to give a game-time deadline in milliseconds.
        /// </summary>
        private int DeliveryTime = 30;
        private int TuningCost = 30000;
        private int TintCost = 1000;


        public Dealership(Main script, Vector3 position, List<Vector3> car_spawn_positions, List<float> car_rotations, string name)
        {
            this.script = script;
            this.Position = position;
            this.car_spawn_positions = car_spawn_positions;
            this.car_rotations = car_rotations;
            this.name = name;
            this.hasBeenInitialized = false;
            
            if (script.showDealerBlips)
            {
                this.AddBlip();
            }
            // GET_RANDOM_INT_IN_RANGE gives an index from 0 up to Count - 1, so every entry in
            // salesman_models can be picked.
            this.salesman_model = (Model)this.salesman_models[Function.Call<int>(GTA.Native.Hash.GET_RANDOM_INT_IN_RANGE, (InputArgument)0, (InputArgument)this.salesman_models.Count)];
            // Values copied from the script here override the field defaults above.
            this.test_drive_time = script.test_drive_time;
            this.open_time = script.open_time;
            this.close_time = script.close_time;
            this.dealerComission = script.dealer_commission;
            this.DeliveryTime = script.delivery_time;
            // The division is done in float so that a commission of 15 becomes 0.15 rather than
            // integer 0. For example, a commission of 25 gives 1.25, so a listed price of 40000 is
            // offered at 50000.
            this.priceModifier = (float)((float)this.dealerComission / 100) + 1.0f;
        }

        public void AddBlip()
        {
            // The null check makes repeated calls create at most one blip.
            if (this.blip == null)
            {
                this.blip = World.CreateBlip(this.Position);
                this.blip.Sprite = (BlipSprite)810;
                this.blip.Color = (BlipColor)2;
                this.blip.Name = this.name;
                this.blip.IsShortRange = true;
            }
        }

        public void UnloadDealership()
        {
            if (script.debug)
            {
                GTA.UI.Notification.Show("Unloading dealership: " + this.name, false);
            }
            // Vehicles already bought or stolen are null here and are skipped.
            foreach (Vehicle item in cars)
            {
                if (item != null)
                {
                    item.Delete();
                }
                if (this.salesman != null)
                {
                    this.salesman.Delete();
                }
            }
            // Clearing is needed because LoadDealership appends to cars. Without it, the next load
            // would put the respawned cars after the old entries and slot indices would no longer
            // line up.
            this.cars.Clear();
            // A test drive ends with its car: the slot is free again once the showroom reloads.
            if (this.test_drive)
            {
                this.purchased_status[this.test_driven_car_id] = false;
                this.test_drive = false;
                this.test_driven_car = null;
                this.test_driven_car_id = -1;
            }
            // With isLoaded false, Update calls LoadDealership the next time the player comes
            // within unload_distance.
            this.isLoaded = false;
        }

        public void LoadDealership()
        {
            if (script.debug)
            {
                GTA.UI.Notification.Show("Loading dealership: " + this.name, false);
            }
            // Runs only after SetUpDealership, so entry i of cachedVehicles belongs to slot i.
            // Null entries add a null placeholder so that cars[i] still matches slot i.
            for (int i = 0; i < this.cachedVehicles.Count; i++)
            {
                if (this.cachedVehicles[i] != null)
                {
                    this.cars.Add(this.cachedVehicles[i].SpawnAtCoords(this.car_spawn_positions[i], this.car_rotations[i]));
                }
                else
                {
                    this.cars.Add(null);
                }
            }
            Vector3 position;
            // The salesman is spawned at a safe ped position near Position instead of at the
            // random spot SetUpDealership used.
            World.GetSafePositionForPed(this.Position, out position, (GetSafePositionFlags)16);
            this.salesman = World.CreatePed(this.salesman_model, position, 0f);
            this.salesman.CanBeTargetted = false;
            this.salesman.IsPersistent = true;
            this.salesman.IsEnemy = false;
            this.salesman.BlockPermanentEvents = true;
            this.isLoaded = true;
        }

        private void CreateOrderMenu()
        {
            // Called only the first time the order menu is opened, from DisplayInteractionHint.
            // The new pool holds this one menu.
            this.menuPool = new ObjectPool();
            this.orderMenu = new NativeMenu("Order", "Order a car from the salesman");
            this.orderMenu.ItemActivated += OnItemSelect;
            menuPool.Add(this.orderMenu);
            this.modelInputItem = new NativeItem("Vehicle Model: ", "Input the vehicle model. This needs to be the spawn name");
            this.orderMenu.Add(this.modelInputItem);
            // AltTitle doubles as state. "None" means no model has been chosen yet, and
            // OnItemSelect refuses to place an order while it shows "None".
            this.modelInputItem.AltTitle = "None";
            var ColorsList = new NativeListItem<string>("Color", "Color of the new vehicle", "White", "Silver", "Black", "Red", "Orange", "Yellow", "Green", "Blue", "Purple", "Pink");
            ColorsList.SelectedIndex = 0;
            ColorsList.ItemChanged += ChangeColor;
            this.orderMenu.Add(ColorsList);
            TuningToggle = new NativeCheckboxItem("Tune", "Dealership will tune the vehicle (engine, brakes, gearbox and turbo). This option costs an extra $" + this.TuningCost.ToString(), false);
            orderMenu.Add(TuningToggle);
            TuningToggle.CheckboxChanged += ToggleTuning;
            TintToggle = new NativeCheckboxItem("Window Tint", "Dealership will install window tint on the vehicle. This option costs an extra $" + this.TintCost.ToString(), false);
            orderMenu.Add(TintToggle);
            TintToggle.CheckboxChanged += ToggleTint;
            this.placeOrderItem = new NativeItem("Place order", "Purchase the configured vehicle. Dealer commission is ~r~" + this.dealerComission.ToString() + "%");
            this.orderMenu.Add(this.placeOrderItem);
            // The price lives only in this text, as "~g~$" plus an integer. ToggleTuning,
            // ToggleTint and OnItemSelect strip the prefix and parse the number back out.
            this.placeOrderItem.AltTitle = "~g~$0";
        }

        private void ChangeColor(Object sender, ItemChangedEventArgs<string> e)
        {
            NativeListItem<string> mylist = (NativeListItem<string>)sender;
            // The list index doubles as the vehicleColors index, because both lists share the same
            // order.
            this.selected_color = mylist.SelectedIndex;
        }

        private void ToggleTuning(Object sender, System.EventArgs e)
        {
            // The tuning cost is added only when a price is already shown, so ticking the box
            // before a model is chosen leaves "$0". Unticking subtracts the cost only when the
            // price is at least that large, so it never goes below zero. For example, 50000 ticked
            // becomes 80000, and unticked goes back to 50000.
            if (((NativeCheckboxItem)sender).Checked)
            {
                string textWithoutDollarSign = this.placeOrderItem.AltTitle.Replace("~g~$", "");
                int originalPrice = 0;
                int.TryParse(textWithoutDollarSign, out originalPrice);
                if (originalPrice != 0)
                {
                    originalPrice += TuningCost;
                }
                this.placeOrderItem.AltTitle = "~g~$" + originalPrice.ToString();
            }
            else
            {
                string textWithoutDollarSign = this.placeOrderItem.AltTitle.Replace("~g~$", "");
                int originalPrice = 0;
                int.TryParse(textWithoutDollarSign, out originalPrice);
                if (originalPrice >= TuningCost)
                {
                    originalPrice -= TuningCost;
                }
                this.placeOrderItem.AltTitle = "~g~$" + originalPrice.ToString();
            }
        }

        private void ToggleTint(Object sender, System.EventArgs e)
        {
            // Same price arithmetic as ToggleTuning, using TintCost: 50000 ticked becomes 51000.
            if (((NativeCheckboxItem)sender).Checked)
            {
                string textWithoutDollarSign = this.placeOrderItem.AltTitle.Replace("~g~$", "");
                int originalPrice = 0;
                int.TryParse(textWithoutDollarSign, out originalPrice);
                if (originalPrice != 0)
                {
                    originalPrice += TintCost;
                }
                this.placeOrderItem.AltTitle = "~g~$" + originalPrice.ToString();
            }
            else
            {
                string textWithoutDollarSign = this.placeOrderItem.AltTitle.Replace("~g~$", "");
                int originalPrice = 0;
                int.TryParse(textWithoutDollarSign, out originalPrice);
                if (originalPrice >= TintCost)
                {
                    originalPrice -= TintCost;
                }
                this.placeOrderItem.AltTitle = "~g~$" + originalPrice.ToString();
            }
        }

        private void OnItemSelect(object sender, ItemActivatedArgs item)
        {
            if (item.Item == this.modelInputItem)
            {
                string model_name = Game.GetUserInput("Enter model name");
                // The null result is mapped to "None" so that a cancelled or empty entry takes the
                // "Invalid Input" branch.
                if (model_name == null)
                {
                    model_name = "None";
                }

                if (model_name != "None")
                {
                    List<string> carModels = new List<string>();
                    List<string> carNames = new List<string>();
                    List<int> carPrices = new List<int>();
                    // The file is re-read on every lookup, so edits to DealerList.ini take effect
                    // without reloading.
                    int num_lines = File.ReadLines(@"scripts\Garages&Dealerships\DealerList.ini").Count();
                    this.script.carList = ScriptSettings.Load(@"scripts\Garages&Dealerships\DealerList.ini");
                    // The loop bound takes each CARn section to be about four lines long: a header
                    // plus modelname, displayname and price. A 40-line file checks CAR1 to CAR11,
                    // and sections without a modelname are skipped.
                    for (int i = 1; i <= num_lines / 4 + 1; i++)
                    {
                        string modelname = this.script.carList.GetValue<string>("CAR" + i.ToString(), "modelname", "");
                        if (modelname != "")
                        {
                            string displayname = this.script.carList.GetValue<string>("CAR" + i.ToString(), "displayname", "");
                            string price = this.script.carList.GetValue<string>("CAR" + i.ToString(), "price", "");
                            carModels.Add(modelname);
                            carNames.Add(displayname);
                            int num;
                            // A price that does not parse is stored as 0.
                            int.TryParse(price, out num);
                            carPrices.Add(num);
                        }
                    }
                    bool found_model = false;
                    // The typed name must match a modelname exactly, including case. The first
                    // match wins.
                    for (int i = 0; i < carModels.Count; i++)
                    {
                        if (model_name == carModels[i])
                        {
                            this.modelInputItem.AltTitle = carNames[i];
                            // The checkboxes are cleared so that the new price starts with no
                            // extras on top.
                            TuningToggle.Checked = false;
                            TintToggle.Checked = false;
                            // The cast truncates the result toward zero after the commission is
                            // applied.
                            int price = (int)(carPrices[i] * this.priceModifier);
                            this.placeOrderItem.AltTitle = "~g~$" + price.ToString();
                            found_model = true;
                            this.selected_model = carModels[i];
                            break;
                        }
                    }
                    if (!found_model)
                    {
                        GTA.UI.Notification.Show("~r~Model not available. Try adding it to dealerships first", false);
                    }
                }
                else
                {
                    GTA.UI.Notification.Show("~r~Invalid Input", false);
                }
            }

            else if (item.Item == this.placeOrderItem && this.selected_model != null && this.modelInputItem.AltTitle != "None")
            {
                string textWithoutDollarSign = this.placeOrderItem.AltTitle.Replace("~g~$", "");
                int originalPrice = -1;
                int.TryParse(textWithoutDollarSign, out originalPrice);
                if (originalPrice != -1)
                {
                    if (Game.Player.Money >= originalPrice)
                    {
                        // The vehicle is spawned 25 units along negative Y from the dealership. It
                        // serves only as a template to carry colour and mods into SaveNewVehicle,
                        // and it is deleted below.
                        Vehicle veh = World.CreateVehicle(this.selected_model, this.Position - new Vector3(0.0f, 25.0f, 0.0f), 0.0f);
                        // A listed model the game doesn't have gives no vehicle, and nothing is charged.
                        if (veh == null)
                        {
                            GTA.UI.Notification.Show("~r~Model not available", false);
                            return;
                        }
                        Game.Player.Money -= originalPrice;
                        // Money is taken and the game saved once the vehicle is created.
                        Game.DoAutoSave();
                        // All three colour slots get the same colour chosen in the Color list.
                        veh.Mods.PrimaryColor = this.vehicleColors[this.selected_color];
                        veh.Mods.SecondaryColor = this.vehicleColors[this.selected_color];
                        veh.Mods.PearlescentColor = this.vehicleColors[this.selected_color];
                        // The mod kit is set before tuning or tint is applied to the vehicle.
                        Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD_KIT, veh, 0);
                        // These mod slot values are applied only when the Tune checkbox is ticked.
                        if (TuningToggle.Checked)
                        {
                            Function.Call(GTA.Native.Hash.TOGGLE_VEHICLE_MOD, veh.Handle, 18, true);
                            Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD, veh.Handle, 11, 3, false);
                            Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD, veh.Handle, 12, 2, false);
                            Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD, veh.Handle, 13, 2, false);
                        }
                        if (TintToggle.Checked)
                        {
                            veh.Mods.WindowTint = VehicleWindowTint.PureBlack;
                        }
                        Script.Wait(10);
                        // The delivery deadline is the current game time plus DeliveryTime seconds
                        // in milliseconds. With DeliveryTime at 30, delivery is due 30000 ms from
                        // now.
                        this.script.SaveNewVehicle(veh, this.modelInputItem.AltTitle, this.selected_model, true, Game.GameTime + DeliveryTime*1000);
                        Script.Wait(10);
                        // The template vehicle is deleted once SaveNewVehicle has recorded it.
                        veh.Delete();
                        GTA.UI.Notification.Show("Thanks for shopping at ~y~" + this.name + "~w~! Your new vehicle will be delivered to you shortly", false);
                        this.menuPool.HideAll();
                    }
                    else
                    {
                        GTA.UI.Notification.Show("~r~You can't afford this car", false);
                    }
                }
                else
                {
                    GTA.UI.Notification.Show("~r~Invalid price", false);
                }
            }
        }

        /// <summary>
        /// Must be called only during a test drive, because test_driven_car and test_driven_car_id
        /// are used directly. The 1500 ms wait outlasts the 1000 ms fade-out, so the car is moved
        /// back to its slot while the screen is black.
        /// </summary>
        public void EndTestDrive()
        {
            GTA.UI.Screen.FadeOut(1000);
            Script.Wait(1500);
            this.test_driven_car.Position = this.car_spawn_positions[this.test_driven_car_id];
            this.test_driven_car.Heading = this.car_rotations[this.test_driven_car_id];
            // Locked for the player again, the same as when the car was first put on show.
            this.test_driven_car.LockStatus = VehicleLockStatus.LockedForPlayer;
            Game.Player.Character.SetIntoVehicle(this.test_driven_car, VehicleSeat.Driver);
            if (this.salesman != null)
            {
                // Both occupants are seated and then told to leave, so they step out of the car at
                // the slot.
                this.salesman.SetIntoVehicle(this.test_driven_car, VehicleSeat.Passenger);
            }
            Script.Wait(1000);
            this.test_driven_car.IsEngineRunning = false;
            // The slot offers its prompts again, and the car can be bought or test-driven again.
            this.purchased_status[this.test_driven_car_id] = false;
            if (this.salesman != null)
            {
                this.salesman.Task.LeaveVehicle(LeaveVehicleFlags.None);
            }
            Game.Player.Character.Task.LeaveVehicle(LeaveVehicleFlags.None);
            this.test_drive = false;
            this.test_driven_car = null;
            this.test_driven_car_id = -1;
            GTA.UI.Screen.FadeIn(1000);
            Script.Wait(1000);
            GTA.UI.Notification.Show("Test drive ended", false);
        }

        /// <summary>
        /// Runs once per dealership, on the first approach. It rebuilds every slot-indexed list
        /// from scratch, so all of them start empty and are appended in slot order below.
        /// </summary>
        public void SetUpDealership()
        {
            this.CarMenus = new List<NativeMenu>() { };
            this.purchased_status = new List<bool>() { };
            this.cars = new List<Vehicle>() { };
            this.cachedVehicles = new List<CachedVehicle>() { };
            List<string> modelnames = new List<string> { };
            List<string> displaynames = new List<string> { };
            List<int> prices = new List<int> { };
            int num_lines = File.ReadLines(@"scripts\Garages&Dealerships\DealerList.ini").Count();
            this.script.carList = ScriptSettings.Load(@"scripts\Garages&Dealerships\DealerList.ini");
            for (int i = 1; i <= num_lines / 4 + 1; i++)
            {
                string modelname = this.script.carList.GetValue<string>("CAR" + i.ToString(), "modelname", "");
                if (modelname != "")
                {
                    string displayname = this.script.carList.GetValue<string>("CAR" + i.ToString(), "displayname", "");
                    string price = this.script.carList.GetValue<string>("CAR" + i.ToString(), "price", "");
                    modelnames.Add(modelname);
                    displaynames.Add(displayname);
                    int num;
                    int.TryParse(price, out num);
                    prices.Add(num);
                }
            }
            // The salesman stands at a random point within 5 units of Position.
            Vector3 pedLocation = this.Position.Around(5f);
            List<string> selected_models = new List<string> { };
            int n_cars = this.car_spawn_positions.Count;
            this.salesman = World.CreatePed(this.salesman_model, pedLocation, 0f);
            this.salesman.CanBeTargetted = false;
            this.salesman.IsPersistent = true;
            this.salesman.IsEnemy = false;
            this.salesman.BlockPermanentEvents = true;
            // The area within 80 units of the salesman is cleared of vehicles and non-player peds,
            // so nothing sits on the showroom slots. The player's current vehicle is spared.
            Function.Call(GTA.Native.Hash.CLEAR_AREA_OF_VEHICLES, pedLocation.X, pedLocation.Y, pedLocation.Z, 80.0f, false, false, false, false, false);
            foreach (Vehicle veh in World.GetNearbyVehicles(this.salesman, 80.0f))
            {
                if (!veh.Equals(Game.Player.Character.CurrentVehicle))
                {
                    veh.Delete();
                }
            }
            foreach (Ped ped in World.GetNearbyPeds(this.salesman, 80.0f))
            {
                if (!ped.IsPlayer)
                {
                    ped.Delete();
                }
            }
            Random r = new Random();
            for (int i = 0; i < n_cars; i++)
            {
                // The model is re-rolled while it is already on show, but only until every model
                // has been used. With 3 models and 5 slots, the first 3 slots get distinct models
                // and the last 2 may repeat any of them.
                int selected_number = r.Next(modelnames.Count);
                while (selected_models.Contains(modelnames[selected_number]) && selected_models.Count < modelnames.Count)
                {
                    selected_number = r.Next(modelnames.Count);
                }
                selected_models.Add(modelnames[selected_number]);
                Model vehicleModel = new Model(modelnames[selected_number]);
                // This second re-roll checks only that the model exists in the game's files and is
                // valid.
                while (!vehicleModel.IsInCdImage || !vehicleModel.IsValid)
                {
                    selected_number = r.Next(modelnames.Count);
                    vehicleModel = new Model(modelnames[selected_number]);
                }
                // Loading is polled every 10 ms until the model is ready, because CreateVehicle
                // needs a loaded model.
                while (!vehicleModel.IsLoaded)
                {
                    vehicleModel.Request();
                    Script.Wait(10);
                }
                if (vehicleModel.IsValid && vehicleModel.IsLoaded)
                {
                    Vehicle veh = World.CreateVehicle(vehicleModel, this.car_spawn_positions[i], this.car_rotations[i]);
                    // The menu receives the slot index i, so its purchase and test-drive handlers
                    // act on cars[i] and purchased_status[i]. The price passed is the plain list
                    // price from the ini.
                    CarMenus.Add(CreateVehicleMenu(modelnames[selected_number], displaynames[selected_number], prices[selected_number], i));
                    this.purchased_status.Add(false);
                    veh.IsPersistent = true;
                    veh.IsEngineRunning = false;
                    // The showroom car stays locked, so the player can only reach it through the
                    // menu, a test drive or theft.
                    veh.LockStatus = VehicleLockStatus.LockedForPlayer;
                    Function.Call((GTA.Native.Hash)4507125931233151499L, veh, true);
                    veh.IsAxlesStrong = true;
                    this.cars.Add(veh);
                    vehicleModel.MarkAsNoLongerNeeded();
                    // Extras 0 to 19 are recorded along with the colours, plate and livery, so
                    // LoadDealership can respawn a car that looks the same.
                    List<bool> extras = new List<bool>() { };
                    for (int j = 0; j < 20; j++)
                    {
                        bool isOn = veh.IsExtraOn(j);
                        extras.Add(isOn);
                    }
                    this.cachedVehicles.Add(new CachedVehicle(veh.Model, veh.Mods.PrimaryColor, veh.Mods.SecondaryColor, extras, veh.Mods.TrimColor, veh.Mods.DashboardColor, veh.Mods.LicensePlateStyle, veh.Mods.LicensePlate, veh.Mods.PearlescentColor, veh.Mods.Livery));
                }
                else
                {
                    this.purchased_status.Add(true);
                    GTA.UI.Notification.Show("~r~Error loading vehicle + " + modelnames[selected_number], false);
                }
            }
            this.isLoaded = true;
            // From now on Update calls LoadDealership instead of this method.
            this.hasBeenInitialized = true;
        }

        private NativeMenu CreateVehicleMenu(string modelname, string displayname, int price, int id)
        {
            NativeMenu menu = new NativeMenu("For sale", displayname);
            // The menu is added to the script's menu1 pool, not to this dealership's menuPool, so
            // closing it uses menu1.HideAll.
            this.script.menu1.Add(menu);
            var purchase_btn = new NativeItem("Purchase", "Purchase the car for $" + price.ToString());
            var test_drive_btn = new NativeItem("Test Drive", "Take the car for a test drive");
            menu.Add(purchase_btn);
            menu.Add(test_drive_btn);
            // The handler captures modelname, displayname, price and id. Each menu therefore
            // always acts on the slot it was built for.
            menu.ItemActivated += delegate (object sender, ItemActivatedArgs e)
            {
                if (e.Item == purchase_btn)
                {
                    var myCar = new GTA.Model(modelname);
                    // The showroom charges the plain list price here, with no commission.
                    if (price <= Game.Player.Money)
                    {
                        Game.Player.Money -= price;
                        // The showroom car itself is handed to SaveNewVehicle. This call passes
                        // false and gives no delivery time, unlike an order.
                        this.script.SaveNewVehicle(this.cars[id], displayname, modelname, false);
                        this.cars[id].IsPersistent = true;
                        this.cars[id].IsEngineRunning = true;
                        this.cars[id].AreLightsOn = true;
                        this.cars[id].SoundHorn(150);
                        this.cars[id].AreLightsOn = false;
                        Script.Wait(350);
                        this.cars[id].AreLightsOn = true;
                        this.cars[id].SoundHorn(150);
                        this.cars[id].AreLightsOn = false;
                        this.cars[id].LockStatus = VehicleLockStatus.Unlocked;
                        // This undoes the native call made when the car was spawned, passing false
                        // instead of true. IsAxlesStrong is cleared as well.
                        Function.Call((GTA.Native.Hash)4507125931233151499L, this.cars[id], false);
                        this.cars[id].IsAxlesStrong = false;
                        this.purchased_status[id] = true;
                        this.test_drive = false;
                        Game.DoAutoSave();
                        GTA.UI.Notification.Show("~g~Vehicle purchased for $" + price.ToString(), false);
                        // The slot is detached from the car: UnloadDealership will not delete it,
                        // and LoadDealership will not respawn it.
                        this.cars[id] = null;
                        this.cachedVehicles[id] = null;
                        this.script.menu1.HideAll();
                    }
                    else
                    {
                        GTA.UI.Notification.Show("You can't afford this vehicle.", false);
                    }
                }
                if (e.Item == test_drive_btn)
                {
                    this.cars[id].AreLightsOn = true;
                    this.cars[id].SoundHorn(150);
                    this.cars[id].AreLightsOn = false;
                    Script.Wait(350);
                    this.cars[id].AreLightsOn = true;
                    this.cars[id].SoundHorn(150);
                    this.cars[id].AreLightsOn = false;
                    this.cars[id].LockStatus = VehicleLockStatus.Unlocked;
                    // The car stays frozen until both the salesman and the player are inside.
                    // DisplayInteractionHint watches for that and then unfreezes it.
                    this.cars[id].IsPositionFrozen = true;
                    if (this.salesman.IsAlive)
                    {
                        TaskSequence taskSequence = new TaskSequence();
                        taskSequence.AddTask.GoTo(this.cars[id], Vector3.Zero);
                        taskSequence.AddTask.EnterVehicle(this.cars[id], VehicleSeat.Passenger, -1);
                        this.salesman.Task.PerformSequence(taskSequence);
                        taskSequence.Dispose();
                    }
                    else
                    {
                        // A dead salesman is given health 200 and placed directly in the passenger
                        // seat, because he cannot walk to the car.
                        this.salesman.Health = 200;
                        this.salesman.SetIntoVehicle(this.cars[id], VehicleSeat.Passenger);
                    }
                    this.script.menu1.HideAll();
                    Game.Player.Character.Task.EnterVehicle(this.cars[id], VehicleSeat.Driver);
                    this.test_drive = true;
                    this.test_driven_car = this.cars[id];
                    this.test_driven_car_id = id;
                    // The slot is marked taken for the length of the drive, which hides its
                    // prompts. EndTestDrive or UnloadDealership set it back to false.
                    this.purchased_status[id] = true;
                    test_drive_btn.Enabled = false;
                    // This start time is used for the boarding timeout. It is reset when the drive
                    // actually begins.
                    this.startTime = Game.GameTime;
                    GTA.UI.Notification.Show("Wait for the ~b~salesman~w~ to enter the ~g~vehicle", false);

                }
            };
            return menu;
        }

        public void Update()
        {
            if (isLoaded)
            {
                // An active mission unloads the dealership even during a test drive. Otherwise a
                // test drive keeps it loaded at any distance.
                if ((Game.Player.Character.Position.DistanceTo(this.Position) > this.unload_distance && !this.test_drive) || Game.IsMissionActive)
                {
                    this.UnloadDealership();
                }
                else
                {
                    this.DisplayInteractionHint();
                }
            }
            else 
            {
                if (Game.Player.Character.Position.DistanceTo(this.Position) < this.unload_distance && !Game.IsMissionActive)
                {
                    // The first approach builds the showroom. Later approaches respawn it from
                    // cachedVehicles.
                    if (!this.hasBeenInitialized)
                    {
                        this.SetUpDealership();
                    }
                    else
                    {
                        this.LoadDealership();
                    }
                }
            }
        }

        public void DisplayInteractionHint() 
        {
            // Process must run on every call, or the order menu is neither drawn nor able to react
            // to input.
            this.menuPool.Process();
            if (!this.test_drive)
            {
                // The order menu is offered only within 2 units of a living salesman, and only
                // when no test drive is running.
                if (Game.Player.Character.IsInRange(this.salesman.Position, 2f) && this.salesman.IsAlive)
                {
                    if (Game.IsKeyPressed(this.script.interact_key))
                    {
                        // The order menu is built the first time the interact key is pressed here,
                        // not when the dealership is set up.
                        if (orderMenu == null)
                        {
                            CreateOrderMenu();
                            orderMenu.Visible = true;
                        }
                        else
                        {
                            orderMenu.Visible = true;
                        }
                    }
                    this.script.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to order a vehicle");
                }
                else
                {
                    // Walking away from the salesman closes an open order menu.
                    if (orderMenu != null && orderMenu.Visible)
                        menuPool.HideAll();
                }
            }
            // A frozen test-drive car means the drive has not started yet and the code is still
            // waiting for boarding.
            if (this.test_drive && this.test_driven_car.IsPositionFrozen)
            {
                if (this.salesman.IsInVehicle(this.test_driven_car) && Game.Player.Character.IsInVehicle(this.test_driven_car))
                {
                    // The clock restarts here, so the drive time counts from departure, not from
                    // when the test drive was selected in the menu.
                    this.startTime = Game.GameTime;
                    this.test_driven_car.IsPositionFrozen = false;
                    // StickPlayerInside keeps the player in the car until the drive ends.
                    this.test_driven_car.LockStatus = VehicleLockStatus.StickPlayerInside;
                    GTA.UI.Notification.Show("Test drive started! You have ~b~" + (this.test_drive_time / 60000).ToString() + "~w~ minutes to drive.", false);
                    this.test_driven_car.Repair();
                }
                else if ((Game.GameTime - this.startTime) / 1000.0 > this.timeout)
                {
                    // Once timeout seconds have passed without both boarding, the salesman is
                    // given health 200 and both are placed in their seats. The next call then
                    // starts the drive.
                    this.salesman.Health = 200;
                    this.salesman.SetIntoVehicle(this.test_driven_car, VehicleSeat.Passenger);
                    Game.Player.Character.SetIntoVehicle(this.test_driven_car, VehicleSeat.Driver);
                }
            }
            else if (this.test_drive && !this.test_driven_car.IsPositionFrozen)
            {
                // The time left is shown as minutes:seconds. Seconds count down as 59 minus the
                // elapsed seconds, padded to two digits: 52 s elapsed gives "07".
                TimeSpan timeDiff = TimeSpan.FromMilliseconds(Game.GameTime - this.startTime);
                string secondsRemaining;
                if ((59 - timeDiff.Seconds) / 10 == 0)
                {
                    secondsRemaining = "0" + (59 - timeDiff.Seconds).ToString();
                }
                else
                {
                    secondsRemaining = (59 - timeDiff.Seconds).ToString();
                }
                // Damage or any wanted level ends the drive at once.
                if (this.test_driven_car.HasDamageDecals)
                {
                    this.EndTestDrive();
                    GTA.UI.Notification.Show("You damaged the vehicle.", false);
                }
                else if (Game.Player.WantedLevel > 0)
                {
                    this.EndTestDrive();
                    GTA.UI.Notification.Show("You are wanted.", false);
                }
                else if (Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[this.test_driven_car_id]) < 15f && this.test_driven_car.Position.DistanceTo(this.car_spawn_positions[this.test_driven_car_id]) < 15f)
                {
                    // Near the car's own slot, with the car also within 15 units, the end prompt
                    // replaces the timer, and the time limit is not checked while it shows.
                    GTA.UI.Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to end the test drive", false);
                }
                else
                {
                    // Minutes left are the total minutes minus elapsed minutes minus one. For
                    // 300000 ms and 2 min 10 s elapsed, that is 5 - 2 - 1 = 2, shown as "2:49".
                    // The value goes negative after the full time, which ends the drive.
                    if ((this.test_drive_time / 60000 - (int)timeDiff.TotalMinutes - 1) >= 0)
                    {
                        GTA.UI.Screen.ShowHelpTextThisFrame("Time remaining: " + (this.test_drive_time / 60000 - (int)timeDiff.TotalMinutes - 1).ToString() + ":" + secondsRemaining, false);
                    }
                    else
                    {
                        this.test_drive = false;
                        this.EndTestDrive();
                    }
                }
            }
            if (Game.Player.Character.Position.DistanceTo(this.Position) < this.unload_distance)
            {
                // With the script's mask flag unset and no wanted level, the player is offered the
                // normal buy or test-drive prompts. Otherwise only the break-in prompt is offered.
                if (!this.script.mask && Game.Player.WantedLevel == 0)
                {
                    for (int i = 0; i < this.car_spawn_positions.Count; i++)
                    {
                        if (!this.purchased_status[i])
                        {
                            if (Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]) < 2f)
                            {
                                // During opening hours, when the native call with the player's
                                // handle returns -1, the slot offers a look at the car. Any other
                                // result from that call turns the prompt into a theft prompt, at
                                // any hour.
                                if (World.CurrentTimeOfDay.Hours >= this.open_time && World.CurrentTimeOfDay.Hours < this.close_time && Function.Call<int>(unchecked((GTA.Native.Hash)(-8535233825580798760L)), Game.Player.Character.Handle, 0) == -1)
                                {
                                    this.script.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to check out the car");
                                }
                                else if (Function.Call<int>(unchecked((GTA.Native.Hash)(-8535233825580798760L)), Game.Player.Character.Handle, 0) != -1)
                                {
                                    this.script.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to ~r~steal the car");
                                }
                                else
                                {
                                    this.script.DisplayHelpTextThisFrame("The dealership is closed, it will open again at " + this.open_time.ToString() + ":00");
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.car_spawn_positions.Count; i++)
                    {
                        if (!this.purchased_status[i])
                        {
                            if (Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]) < 2f)
                            {
                                this.script.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to break into the car");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the nearest open slot within 2 units. The starting distance of 10 is larger than
        /// that range, so any slot in range becomes the candidate.
        /// </summary>
        public void DisplayVehicleMenu()
        {
            // This uses the same native check as the prompts, plus no wanted level. When both pass
            // and the dealership is open, the slot's sale menu opens. Outside opening hours,
            // nothing happens here.
            if (Function.Call<int>(unchecked((GTA.Native.Hash)(-8535233825580798760L)), Game.Player.Character.Handle, 0) == -1 && Game.Player.WantedLevel == 0)
            {
                if (World.CurrentTimeOfDay.Hours >= this.open_time && World.CurrentTimeOfDay.Hours < this.close_time)
                {
                    float minDistance = 10f;
                    int closestCarIndex = -1;
                    for (int i = 0; i < this.car_spawn_positions.Count; i++)
                    {
                        if (!this.purchased_status[i])
                        {
                            if (Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]) < 2f)
                            {
                                float current_distance = Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]);
                                if (current_distance < minDistance)
                                {
                                    minDistance = current_distance;
                                    closestCarIndex = i;
                                }

                            }
                        }
                    }
                    if (closestCarIndex != -1)
                    {
                        // CarMenus shares the slot index, so this opens the menu built for this
                        // car.
                        this.CarMenus[closestCarIndex].Visible = true;
                    }
                }
            }
            else
            {
                // Any other case is treated as theft of the nearest open slot's car.
                float minDistance = 10f;
                int closestCarIndex = -1;
                for (int i = 0; i < this.car_spawn_positions.Count; i++)
                {
                    if (!this.purchased_status[i])
                    {
                        if (Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]) < 2f)
                        {
                            float current_distance = Game.Player.Character.Position.DistanceTo(this.car_spawn_positions[i]);
                            if (current_distance < minDistance)
                            {
                                minDistance = current_distance;
                                closestCarIndex = i;
                            }

                        }
                    }
                }
                if (closestCarIndex != -1)
                {
                    // The car becomes breakable, needs hotwiring and has its alarm set, then the
                    // player is told to enter it.
                    this.cars[closestCarIndex].LockStatus = VehicleLockStatus.CanBeBrokenInto;
                    this.cars[closestCarIndex].NeedsToBeHotwired = true;
                    this.cars[closestCarIndex].IsAlarmSet = true;
                    Game.Player.Character.Task.EnterVehicle(this.cars[closestCarIndex], VehicleSeat.Driver);
                    // The slot is marked taken and its cache entry cleared, so the stolen car is
                    // not respawned on a later load.
                    this.purchased_status[closestCarIndex] = true;
                    this.cachedVehicles[closestCarIndex] = null;
                    this.test_drive = false;
                    // The wanted level is raised to 2 only when it is lower. A higher level is
                    // left as it is, and in that case no alarm sounds and the salesman does not
                    // flee.
                    if (Game.Player.WantedLevel < 2)
                    {
                        Game.Player.WantedLevel = 2;
                        Script.Wait(1000);
                        this.cars[closestCarIndex].StartAlarm();
                        if (this.salesman != null)
                            if (this.salesman.Exists())
                            {
                                this.salesman.Task.FleeFrom(Game.Player.Character);
                            }
                    }
                    // Detaching the car from the slot keeps UnloadDealership from deleting it
                    // while the player drives away.
                    this.cars[closestCarIndex] = null;
                }
            }
        }

    }
}
