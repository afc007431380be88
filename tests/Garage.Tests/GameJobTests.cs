using System.IO;
using GTA;
using GTA.Native;
using Xunit;

namespace Garage.Tests
{
    public class GameJobTests
    {
        // Options menu rows: Settings, Save vehicle, Add model to dealerships, Add note to current vehicle.
        // The menu keeps its row, so only the first save of a session moves down to Save vehicle.
        static string SaveVehicle(GameSession game, string name, bool first = true) =>
            game.Play("input " + name, "key F7", first ? "down" : "#", "accept", "key F7");

        [Fact]
        public void SaveVehicleWritesTheCarToTheFirstFreeId()
        {
            // The seeded list has an empty CAR1 and a used CAR2, so the first save fills CAR1 and
            // the next one goes to CAR3.
            using (var game = new GameSession(prepare: g => File.WriteAllText(g.DataFile("PlayerVehicles.ini"), "[CAR1]\nVehicleModel=\n\n[CAR2]\nVehicleModel=VIREO\n")))
            {
                // Saving on foot is refused. After entering the kestrel, the typed name is saved,
                // and a second accept is refused as already owned.
                string text = game.Play("tick", "key F7", "down", "accept", "spawn kestrel", "enter", "input My Kestrel", "accept", "accept");
                Assert.Contains("Notification: ~r~No vehicle to save!", text);
                Assert.Contains("Keyboard (Kestrel): My Kestrel", text);
                Assert.Contains("Notification: ~g~Vehicle Saved!", text);
                Assert.Contains("Notification: You already own this vehicle!", text);
                // An empty input saves the zephyr as "Unnamed Vehicle".
                game.Play("key F7", "goto 50 50 30", "spawn zephyr", "enter", "input", "key F7", "accept");
                string list = game.Read("PlayerVehicles.ini");
                Assert.Contains("[CAR1]\nVehicleModel=KESTREL\nVehicleColor=27\nVehicleDisplayName=My Kestrel", list);
                Assert.Contains("[CAR3]\nVehicleModel=ZEPHYR\nVehicleColor=111\nVehicleDisplayName=Unnamed Vehicle", list);
                Assert.Contains("Model=" + new Model("kestrel").Hash, game.Read("SavedCars/car1.ini"));

                Game.Player.Character.CurrentVehicle.Mods.PrimaryColor = VehicleColor.MetallicRed;
                // Ctrl+S writes the changed colour into the file of the car the player sits in,
                // car3.ini.
                game.Play("key Control+S");
                Assert.Contains("Color=27", game.Read("SavedCars/car3.ini"));
            }
        }

        [Fact]
        public void AddModelToDealershipsFillsTheFirstEmptySlot()
        {
            // Blanks the vireo entry, leaving an empty slot in the dealer list.
            using (var game = new GameSession(prepare: g => g.Edit("DealerList.ini", "modelname=vireo\ndisplayname=Vireo\nprice=30000", "modelname=\ndisplayname=\nprice=")))
            {
                // The typed name and price fill the first empty slot, CAR3.
                game.Play("tick", "spawn thunder", "enter", "input Big Thunder", "input 5000", "key F7", "down", "down", "accept");
                // "lots" is not a number, so the price falls back to 10000; this second add lands
                // in CAR6.
                string text = game.Play("input Thunder II", "input lots", "accept");
                Assert.Contains("Invalid price!~w~ It has been set to the default value of ~g~$10000", text);
                Assert.Contains("Thunder II has been added to dealerships!", text);
                string list = game.Read("DealerList.ini");
                Assert.Contains("[CAR3]\nmodelname=THUNDER\ndisplayname=Big Thunder\nprice=5000", list);
                Assert.Contains("[CAR6]\nmodelname=THUNDER\ndisplayname=Thunder II\nprice=10000", list);
            }
        }

        [Fact]
        public void ANoteGoesOnlyOnAnOwnedCarAndShowsInTheGarageMenu()
        {
            using (var game = new GameSession())
            {
                // The fourth row adds a note; it is refused with no vehicle and again in an
                // unowned kestrel.
                string text = game.Play("tick", "key F7", "down", "down", "down", "accept", "spawn kestrel", "enter", "accept");
                Assert.Contains("No vehicle selected. Enter one to use this option!", text);
                Assert.Contains("Notification: ~r~You don't own this vehicle.", text);
                // The car is saved as Mine two rows up, then the note is added and the garage menu
                // opened.
                text = game.Play("input Mine", "up", "up", "accept", "input Red one", "down", "down", "accept", "key F7", "key I", "accept");
                Assert.Contains("Notification: ~g~Note added!", text);
                Assert.Contains("Note=Red one", game.Read("PlayerVehicles.ini"));
                // Only the last garage menu printed is searched.
                Assert.Contains("Red one", text.Substring(text.LastIndexOf("Menu: Garage")));
            }
        }

        [Fact]
        public void GarageMenuListsTheCarsYouMayTakeAndSpawnsThemWithTheirLook()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "spawn kestrel", "enter");
                SaveVehicle(game, "Red");
                game.Play("leave", "goto 50 50 30", "spawn vireo", "enter");
                SaveVehicle(game, "Grey", false);
                game.Play("leave");
                // Edits the list directly to give CAR1 a garage id of 1.
                var list = ScriptSettings.Load(game.DataFile("PlayerVehicles.ini"));
                list.SetValue("CAR1", "GARAGE_ID", 1);   // the red car is kept in Franklin's garage
                list.Save();
                Assert.Contains("(disabled)", game.Play("key I", "accept"));   // both cars are still out
                game.Play("back", "down", "down", "accept");   // Return spawned vehicles to storage
                // After the return, neither car is out, so status shows no vehicle.
                Assert.DoesNotContain("Vehicle: ", game.Play("status"));

                string menu = game.Play("key I");
                // Named garages are listed before "No garage".
                Assert.True(menu.IndexOf("Alta Street Garage") < menu.IndexOf("No garage"));
                // Taking the kestrel out puts the player in it.
                string text = game.Play("accept", "accept", "status");
                Assert.Contains("in KESTREL (Kestrel)", text);
                // Another player character does not see that garage, but "No garage" remains.
                string michael = game.Play("player Michael", "key I");
                Assert.DoesNotContain("Alta Street Garage", michael);
                Assert.Contains("No garage", michael);
            }
        }

        [Fact]
        public void TheSpawnListHoldsTheCarsThatAreOutAndNoOthers()
        {
            using (var game = new GameSession())
            {
                game.Play("tick");
                string[] models = { "kestrel", "vireo", "zephyr" };
                for (int i = 0; i < 3; i++)
                {
                    // The cars are spawned 100 apart so they don't overlap.
                    game.Play($"goto {50 + 100 * i} 50 30", "spawn " + models[i], "enter");
                    SaveVehicle(game, models[i], i == 0);
                    game.Play("leave");
                }
                // The game removes the first and the last: only the one between them is still out.
                foreach (Vehicle car in World.GetAllVehicles()) if (car.DisplayName != "VIREO") car.Delete();
                // Ticks let the game notice the deleted cars: only vireo is still out and stays
                // disabled.
                Assert.Contains("Menu: Garage - No garage: > kestrel | vireo (disabled) | zephyr", game.Play("tick", "tick", "key I", "accept"));

                // A saved car whose model the game lacks is not spawned.
                File.WriteAllText(game.DataFile("SavedCars/car1.ini"), game.Read("SavedCars/car1.ini").Replace("Model=" + new Model("kestrel").Hash, "Model=12345"));
                // The replaced hash names no model the game has, so spawning fails with a notice
                // while the script keeps running.
                string text = game.Play("back", "back", "key I", "accept", "accept", "tick");
                Assert.Contains("Notification: ~r~Error: Invalid vehicle model", text);
                Assert.DoesNotContain("stopped", text);
            }
        }

        [Fact]
        public void ACarStillBeingDeliveredIsNotInTheGarageMenu()
        {
            using (var game = new GameSession())
            {
                // The chop shop takes the stolen car and delivers it after CleaningTime (180 s).
                string text = game.Play("tick", "spawn kestrel", "enter", "goto 1212 -1259 35", "tick", "input Hot", "key E", "key I", "accept");
                Assert.DoesNotContain("Hot", text.Substring(text.LastIndexOf("Menu: Garage")));
                // Waiting 181 s passes the 180 s cleaning time, and the car then appears in the
                // menu.
                text = game.Play("back", "key I", "wait 181", "key I", "accept");
                Assert.Contains("Your new ~b~Hot~w~ has been ~g~added~w~", text);
                Assert.Contains("Hot", text.Substring(text.LastIndexOf("Menu: Garage")));
            }
        }

        [Fact]
        public void WithDeliveryServiceAMechanicBringsTheCar()
        {
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "UseDeliveryService=False", "UseDeliveryService=True")))
            {
                game.Play("tick", "spawn kestrel", "enter");
                SaveVehicle(game, "Red");
                game.Play("leave", "key I", "down", "accept");
                // Taking the car out sends a mechanic. In the last status he is listed as a ped on
                // foot and no longer drives the car.
                string text = game.Play("key I", "accept", "accept", "status", "wait 5", "status");
                Assert.Contains("Notification: A mechanic is bringing your vehicle.", text);
                Assert.Contains("driven by mechanic", text);
                Assert.Contains("Ped: mechanic", text.Substring(text.LastIndexOf("Player:")));
                Assert.DoesNotContain("driven by", text.Substring(text.LastIndexOf("Player:")));
            }
        }

        [Fact]
        public void TheCarFileReadsBackIntoTheSameLook()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "spawn kestrel", "enter");
                Vehicle car = Game.Player.Character.CurrentVehicle;
                // The mod kit is set before any mod is applied.
                Function.Call(Hash.SET_VEHICLE_MOD_KIT, car, 0);
                Function.Call(Hash.SET_VEHICLE_MOD, car, 11, 3, false);
                // The final argument true on mod 23 is saved as CustomTiresFront=True.
                Function.Call(Hash.SET_VEHICLE_MOD, car, 23, 5, true);
                foreach (int toggle in new[] { 18, 20, 22 }) Function.Call(Hash.TOGGLE_VEHICLE_MOD, car, toggle, true);
                Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, car, 10, 20, 30);
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, car, 2, true);
                Function.Call(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, car, 1, 2, 3);
                car.Mods.WindowTint = VehicleWindowTint.DarkSmoke;
                car.Mods.PearlescentColor = VehicleColor.MetallicOrange;
                car.Mods.LicensePlateStyle = LicensePlateStyle.YellowOnBlack;
                car.ToggleExtra(1, false);
                SaveVehicle(game, "Tuned");
                game.Play("leave", "key I", "down", "accept");
                string saved = game.Read("SavedCars/car1.ini");
                // Spawning the saved car and saving it again must give an identical file, so every
                // stored property reads back unchanged.
                game.Play("key I", "accept", "accept", "key Control+S");
                Assert.Equal(saved, game.Read("SavedCars/car1.ini"));
                Assert.Contains("Mod11=3", saved);
                Assert.Contains("CustomTiresFront=True", saved);
            }
        }

        [Fact]
        public void KSavesTheCoordinatesAndDyingRemovesTheCarsThatAreOut()
        {
            using (var game = new GameSession())
            {
                // Key K at (10,20,30) writes these coordinates to coordinates.txt.
                game.Play("tick", "goto 10 20 30", "key K", "spawn kestrel", "enter");
                SaveVehicle(game, "Red");
                game.Play("leave");
                Assert.Contains("X=\"10.00000\" Y=\"20.00000\" Z=\"30.00000\"", game.Read("coordinates.txt"));
                Assert.Contains("Vehicle: KESTREL", game.Play("status"));
                // Dying removes the cars that are out, so status no longer lists the kestrel.
                Assert.DoesNotContain("Vehicle: KESTREL", game.Play("die", "tick", "status"));
            }
        }
    }
}
