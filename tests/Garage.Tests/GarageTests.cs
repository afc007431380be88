/*
 * Exercises buying, entering and leaving garages, with cars parked, saved and removed along the
 * way. Each test ticks once so the script loads, then drives the game through GameSession.Play.
 * StoreCar chains the moves that save a new car and park it in Alta Street. The checks read back
 * garages.xml, PlayerVehicles.ini and the SavedCars files. Cars are numbered in the order they are
 * saved, so the first StoreCar makes CAR1 and the second CAR2, and several tests depend on that.
 */
using System.Linq;
using System.Xml.Linq;
using GTA;
using GTA.Math;
using Xunit;

namespace Garage.Tests
{
    /// <summary>
    /// Garage 1 is Alta Street, as the GARAGE_ID written when driving in shows. Garage 2 is the
    /// Docks Warehouse, bought at (1000, -2300, 30) for $75000.
    /// </summary>
    public class GarageTests
    {
        // Franklin's Alta Street Garage: entrance on foot, car entrance outside, interior (exit) point.
        const string Entrance = "goto -300 -900 31", CarEntrance = "goto -310 -905 31", ExitPoint = "goto 522.4654 -2632.928 -48.99989";

        /// <summary>Saves a new car (options menu > Save vehicle), drives it into Franklin's garage, parks it at the spot and walks out.</summary>
        static void StoreCar(GameSession game, string model, string name, string spot, bool first = true) =>
            game.Play("goto 50 50 30", "spawn " + model, "enter", "input " + name, "key F7", first ? "down" : "#", "accept", "key F7",
                CarEntrance, "key E", "goto " + spot, "leave", ExitPoint, "key E");

        /// <summary>
        /// Keeps only the status text from Player: on, so checks skip the blip lines printed before
        /// it. It throws if no Player: line is printed.
        /// </summary>
        static string Status(GameSession game) { string text = game.Play("status"); return text.Substring(text.IndexOf("Player:")); }
        /// <summary>
        /// Single throws unless exactly one vehicle has that display name, so a duplicated car also
        /// fails the test.
        /// </summary>
        static Vehicle Car(string model) => World.GetAllVehicles().Single(v => v.DisplayName == model);
        /// <summary>
        /// Loads garages.xml from disk on every call, so it sees the script's latest write.
        /// </summary>
        static XElement GarageXml(GameSession game, int id) =>
            XDocument.Load(game.DataFile("garages.xml")).Root.Elements("Garage").Single(g => (int)g.Element("GarageId") == id);
        /// <summary>
        /// An empty string means CARn never got a GARAGE_ID key. "0" is written when a car is
        /// driven out.
        /// </summary>
        static string CarGarage(GameSession game, int id) => ScriptSettings.Load(game.DataFile("PlayerVehicles.ini")).GetValue("CAR" + id, "GARAGE_ID", "");

        [Fact]
        public void BuyingAGarageTakesThePriceWritesTheOwnerAndTakesYouInside()
        {
            using (var game = new GameSession())
            {
                // With $1000 the help names the price, the purchase is refused, and neither the
                // money nor the Owned flag changes.
                string text = game.Play("tick", "goto 1000 -2300 30", "tick", "money 1000", "key E");
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to purchase for $75000", text);
                Assert.Contains("Notification: ~g~You can't afford this garage...", text);
                Assert.Equal(1000, Game.Player.Money);
                Assert.Equal("false", (string)GarageXml(game, 2).Element("Owned"));
                // With $100000 the purchase goes through: 100000 - 75000 leaves 25000. The player
                // is moved inside, the blip turns into sprite 50 in Franklin's colour, and the XML
                // records ownership and owner.
                text = game.Play("money 100000", "key E", "status");
                Assert.Contains("Notification: Garage purchased for ~g~$75000", text);
                Assert.Contains("Player: franklin at (795.8, -3003.02, -69)", text);
                Assert.Contains("Blip: Docks Warehouse (sprite 50, Franklin)", text);
                Assert.Contains("Interior: 289537, entity sets: entity_set_light_option_1, entity_set_light_option_2, entity_set_light_option_3, entity_set_tint_options", text);
                Assert.Equal(25000, Game.Player.Money);
                Assert.Equal("true", (string)GarageXml(game, 2).Element("Owned"));
                Assert.Equal("Franklin", (string)GarageXml(game, 2).Element("Owner"));
            }
            // With garage blips off the purchase still happens, but no blip is made for the bought
            // garage.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "ShowGarageBlips=True", "ShowGarageBlips=False")))
            {
                string text = game.Play("tick", "goto 1000 -2300 30", "key E", "status");
                Assert.Contains("Notification: Garage purchased for ~g~$75000", text);
                Assert.DoesNotContain("Blip: Docks Warehouse", text);
            }
        }

        [Fact]
        public void OnFootYouFindTheStoredCarsInsideAndLeavingSavesAndRemovesThem()
        {
            using (var game = new GameSession())
            {
                game.Play("tick");
                StoreCar(game, "kestrel", "Red", "535 -2630 -49");
                StoreCar(game, "vireo", "Grey", "540 -2630 -49", false);
                // Red is taken out, and the player then gets out of it, so only Grey is still
                // stored.
                game.Play("key I", "accept", "accept", "leave");   // Red is taken out
                // Walking in spawns each stored car at its saved spot and sets up the interior's
                // entity sets and tint.
                string text = game.Play(Entrance, "key E") + Status(game);
                Assert.Contains("Interior: 290561, entity sets: entity_set_shell_02, entity_set_tint_01; tints: entity_set_tint_01=3", text);
                Assert.Contains("Vehicle: VIREO (Vireo)", text);
                Assert.Contains("at (540, -2630, -49)", text);
                Assert.DoesNotContain("KESTREL", text);
                // Moving Grey by hand shows that leaving saves the car's live position: 540
                // becomes 545.
                Car("VIREO").Position = new Vector3(545f, -2630f, -49f);
                // Leaving on foot puts the player back at the entrance, writes the new position
                // and removes the stored cars from the world.
                text = game.Play(ExitPoint, "key E") + Status(game);
                Assert.Contains("Player: franklin at (-300, -900, 31)", text);
                Assert.Contains("POS_X=545", game.Read("PlayerVehicles.ini"));
                Assert.DoesNotContain(World.GetAllVehicles(), v => v.DisplayName == "VIREO");
            }
        }

        [Fact]
        public void DrivingInAnOwnedCarParksItInsideAndSavesIt()
        {
            using (var game = new GameSession())
            {
                // A car that was never saved is refused at the car entrance.
                string text = game.Play("tick", "spawn kestrel", "enter", CarEntrance, "key E");
                Assert.Contains("Notification: ~r~You do not own this vehicle.", text);
                // Saving the car through the menu makes it owned. Its colour is then changed in
                // the world, so the entry must save the current colour.
                game.Play("input Red", "key F7", "down", "accept", "key F7");
                Game.Player.Character.CurrentVehicle.Mods.PrimaryColor = VehicleColor.MetallicOrange;
                // Driving in parks the car at (530, -2625, -49) with the player still in it. It
                // writes the colour, the position and garage id 1.
                text = game.Play("key E") + Status(game);
                Assert.Contains("in KESTREL (Kestrel)", text);
                Assert.Contains("at (530, -2625, -49)", text);
                Assert.Contains("Color=" + (int)VehicleColor.MetallicOrange, game.Read("SavedCars/car1.ini"));
                Assert.Contains("POS_X=530\nPOS_Y=-2625\nPOS_Z=-49", game.Read("PlayerVehicles.ini"));
                Assert.Equal("1", CarGarage(game, 1));
                text = game.Play("leave", ExitPoint, "key E", "key I", "accept");
                Assert.Contains("Menu: Garage - Alta Street Garage: > Red -- KESTREL", text);   // not out, so not disabled
            }
        }

        [Fact]
        public void DrivingOutTakesTheCarOutsideAndSavesAndRemovesTheOthers()
        {
            using (var game = new GameSession())
            {
                game.Play("tick");
                StoreCar(game, "kestrel", "Red", "535 -2630 -49");
                StoreCar(game, "vireo", "Grey", "540 -2630 -49", false);
                // The player walks in and gets into Red at 533, beside its 535 spot.
                game.Play(Entrance, "key E", "goto 533 -2630 -49", "enter");
                // Grey is moved while the player sits in Red, so the save on the way out must use
                // its live position.
                Car("VIREO").Position = new Vector3(545f, -2630f, -49f);
                // Driving out puts Red and the player at the outside car entrance and sets CAR1's
                // garage to 0. Grey is saved and then removed.
                string text = game.Play("key E") + Status(game);
                Assert.Contains("in KESTREL (Kestrel)", text);
                Assert.Contains("at (-310, -905, 31)", text);
                Assert.DoesNotContain(World.GetAllVehicles(), v => v.DisplayName == "VIREO");
                Assert.Equal("0", CarGarage(game, 1));
                Assert.Contains("POS_X=545", game.Read("PlayerVehicles.ini"));
                Assert.Contains("Red (disabled)", game.Play("key I", "down", "accept"));   // No garage: Red is out
            }
        }

        [Fact]
        public void InsideTheCarsAreSavedEveryNinetySecondsOfGameTime()
        {
            using (var game = new GameSession())
            {
                game.Play("tick");
                StoreCar(game, "kestrel", "Red", "535 -2630 -49");
                game.Play(Entrance, "key E");
                // Moving the car gives the timed save something new to write.
                Car("KESTREL").Position = new Vector3(545f, -2630f, -49f);
                // Eighty seconds are not enough. The next wait brings the total to 80 + 11 = 91
                // seconds, past the ninety-second mark.
                Assert.DoesNotContain("Saving", game.Play("wait 80"));
                string text = game.Play("wait 11");
                Assert.Contains("Notification: Saving...", text);
                Assert.Contains("Notification: ~g~All vehicles saved!", text);
                Assert.Contains("POS_X=545", game.Read("PlayerVehicles.ini"));
                // Outside, another 100 seconds bring no save, so the timer only counts while the
                // player is inside.
                Assert.DoesNotContain("Saving", game.Play(ExitPoint, "key E", "wait 100"));
            }
        }

        [Fact]
        public void WithDifferentOwnersAnotherCharacterCannotEnter()
        {
            using (var game = new GameSession())
            {
                // With owners kept apart, Michael gets a help line naming Franklin and stays at
                // the entrance.
                string text = game.Play("tick", "player Michael", Entrance, "tick", "key E") + Status(game);
                Assert.Contains("Help: This garage is owned by ~b~Franklin", text);
                Assert.Contains("Player: michael at (-300, -900, 31)", text);
            }
            // With DifferentGarageOwners off, Michael enters and lands at the interior point,
            // printed to two decimals.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "DifferentGarageOwners=True", "DifferentGarageOwners=False")))
            {
                string text = game.Play("tick", "player Michael", Entrance, "tick", "key E") + Status(game);
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to enter the garage.", text);
                Assert.Contains("Player: michael at (522.47, -2632.93, -49)", text);
            }
        }

        [Fact]
        public void TheBuyerOwnsTheGarageAndAGarageWithNoOwnerIsOpenToAll()
        {
            // Deleting the Owner element leaves every garage in the file without an owner.
            using (var game = new GameSession(prepare: g => g.Edit("garages.xml", "<Owner>Franklin</Owner>", "")))
            {
                // The buyer's name, Michael, is written as garage 2's owner.
                game.Play("tick", "player Michael", "goto 1000 -2300 30", "key E");
                Assert.Equal("Michael", (string)GarageXml(game, 2).Element("Owner"));
                // Michael walks out through the Docks interior point. Franklin is then refused,
                // stays outside, and sees the blip in Michael's colour.
                string text = game.Play("goto 795.7976 -3003.019 -68.9998", "key E", "player Franklin", "tick", "key E", "status");
                Assert.Contains("Help: This garage is owned by ~b~Michael", text);
                Assert.Contains("Blip: Docks Warehouse (sprite 50, Michael)", text);
                Assert.Contains("Player: franklin at (1000, -2300, 30)", text);
                Assert.Contains("Player: franklin at (522.47, -2632.93, -49)", game.Play(Entrance, "key E", "status"));   // Alta has no owner
            }
        }

        [Fact]
        public void ACarAtTheInsideEntranceBlocksDrivingIn()
        {
            using (var game = new GameSession())
            {
                game.Play("tick");
                // Red is parked exactly at the inside point where a driven-in car is placed.
                StoreCar(game, "kestrel", "Red", "530 -2625 -49");
                // Grey is refused and stays outside with the player in it. Its GARAGE_ID is never
                // written, which gives the empty string.
                string text = game.Play("goto 50 50 30", "spawn vireo", "enter", "input Grey", "key F7", "accept", "key F7", CarEntrance, "key E") + Status(game);
                Assert.Contains("Notification: ~r~The garage entrance is obstructed", text);
                Assert.Contains("in VIREO (Vireo) plate", text);
                Assert.Contains("at (-310, -905, 31)", text);
                Assert.Equal("", CarGarage(game, 2));
            }
        }

        [Fact]
        public void ACarLoadsOnlyIntoTheGarageItWasSavedIn()
        {
            using (var game = new GameSession())
            {
                // Red is saved and left outside, so CAR1 has no garage.
                game.Play("tick", "spawn kestrel", "enter", "input Red", "key F7", "down", "accept", "key F7", "leave");   // CAR1 stays out
                StoreCar(game, "vireo", "Grey", "540 -2630 -49", false);                                               // CAR2 in Alta
                // Buying the Docks takes the player in. No car was saved there, so none is
                // spawned, not even Red, which is out.
                string text = game.Play("goto 1000 -2300 30", "key E") + Status(game);
                Assert.Contains("Garage purchased", text);
                Assert.DoesNotContain("Vehicle:", text);
                // Leaving the Docks and walking into Alta spawns only Grey, the car saved there.
                text = game.Play("goto 795.7976 -3003.019 -68.9998", "key E", Entrance, "key E") + Status(game);
                Assert.Contains("Vehicle: VIREO (Vireo)", text);
                Assert.DoesNotContain("KESTREL", text);
            }
        }
    }
}
