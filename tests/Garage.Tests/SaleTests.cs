/*
 * Tests selling an owned car at the dealer, ordering a car at the chop shop, and insurance payouts
 * for a destroyed car. Each test drives a fresh GameSession with text commands and searches the
 * text that Play returns for help lines, notifications and prices. The checks then read the
 * player's money, whether the old Vehicle still exists, and the contents of PlayerVehicles.ini and
 * the SavedCars files. Paid pulls a dollar figure out of a message so that random payouts can be
 * checked against a band of the listed price.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using Xunit;

namespace Garage.Tests
{
    public class SaleTests
    {
        /// <summary>
        /// Each test follows these goto commands with a tick or a key press, so that the prompt for
        /// that place shows up in the output.
        /// </summary>
        const string AtDealer = "goto -28 -1081 26", AtChopShop = "goto 1212 -1259 35";

        // Options > Save vehicle makes the car in use the player's; the menu keeps its row after the first save.
        static void Own(GameSession game, string name, bool first = true) =>
            game.Play("input " + name, "key F7", first ? "down" : "#", "accept", "key F7");

        /// <summary>
        /// Regex.Escape is needed because the prefixes contain $ and ~. The digits right after the
        /// prefix are parsed, so "Vehicle Sold for ~g~$24000" gives 24000. With no match the group
        /// is empty and int.Parse throws, which fails the test.
        /// </summary>
        static int Paid(string text, string before) => int.Parse(Regex.Match(text, Regex.Escape(before) + @"(\d+)").Groups[1].Value);

        [Fact]
        public void SellingAnOwnedCarPaysPartOfItsListedPriceAndForgetsIt()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "spawn vireo", "enter");
                Own(game, "Mine");
                // The reference is kept so that Exists can show the car was removed by the sale.
                Vehicle car = Game.Player.Character.CurrentVehicle;
                // Setting money to 0 first makes the balance after the sale equal to the payout
                // alone.
                Assert.Contains("Help: Press SHIFT + ~INPUT_CONTEXT~ to sell this vehicle", game.Play(AtDealer, "tick", "money 0"));
                int paid = Paid(game.Play("key Shift+E"), "Vehicle Sold for ~g~$");
                Assert.InRange(paid, 21000, 26999);   // 70–90 % of 30000
                Assert.Equal(paid, Game.Player.Money);
                Assert.False(car.Exists());
                // The CAR1 section stays in PlayerVehicles.ini with blank values, while the car's
                // own saved file is deleted.
                Assert.Contains("[CAR1]\nVehicleModel=\nVehicleColor=\nVehicleDisplayName=\n", game.Read("PlayerVehicles.ini"));
                Assert.False(File.Exists(game.DataFile("SavedCars/car1.ini")));
                // The kestrel was never saved as the player's, so the same key is refused.
                Assert.Contains("Notification: ~r~You don't own this vehicle", game.Play("spawn kestrel", "enter", "key Shift+E"));
            }
        }

        [Fact]
        public void TheChopShopChargesItsFeeAndDeliversTheCarAfterCleaningTime()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "spawn kestrel", "enter");
                Vehicle car = Game.Player.Character.CurrentVehicle;
                string plate = car.Mods.LicensePlate;
                // A fee of 36000 at 30 % puts the kestrel's listed price at 120000.
                Assert.Contains("for ~g~$36000", game.Play(AtChopShop, "tick"));   // 30 % of 120000
                Assert.Contains("Notification: ~r~You can't afford this service", game.Play("money 100", "key E"));
                // 100000 minus the 36000 fee leaves the 64000 checked below.
                string text = game.Play("money 100000", "input Hot", "key E");
                Assert.Contains("Notification: ~g~Your order has been placed", text);
                Assert.Equal(64000, Game.Player.Money);
                Assert.False(car.Exists());
                Assert.Contains("VehicleModel=KESTREL\nVehicleColor=", game.Read("PlayerVehicles.ini"));
                Assert.Contains("VehicleDisplayName=Hot", game.Read("PlayerVehicles.ini"));
                string saved = game.Read("SavedCars/car1.ini");
                // The delivered car gets a plate different from the one the player drove in.
                Assert.DoesNotContain("Plate=" + plate + "\n", saved);
                // The leading newline keeps the first pattern from matching inside
                // "SecondaryColor=", so primary and secondary colour are compared.
                Assert.Equal(Regex.Match(saved, @"\nColor=(\d+)").Groups[1].Value, Regex.Match(saved, @"SecondaryColor=(\d+)").Groups[1].Value);
                // Delivery is announced after more than 170 but at most 180 of waiting in total.
                Assert.DoesNotContain("Your new", game.Play("wait 170"));
                Assert.Contains("Notification: Your new ~b~Hot~w~ has been ~g~added~w~ to your ~y~garage~w~!", game.Play("wait 10"));

                game.Play("goto 0 0 30", "spawn granite", "enter");
                // The granite is owned with a first save, because the chop shop order went through
                // no save menu.
                Own(game, "Mine");
                Assert.Contains("Help: You already own this vehicle.", game.Play(AtChopShop, "tick"));
            }
        }

        [Fact]
        public void InsurancePaysForADestroyedCarAndForgetsIt()
        {
            // prepare edits the settings file before the session starts, turning insurance on.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "Insurance=False", "Insurance=True")))
            {
                game.Play("tick", "spawn vireo", "enter");
                Own(game, "Mine");
                // While the car is intact, waiting pays nothing.
                Assert.DoesNotContain("Insurance", game.Play("money 0", "wait 10"));
                string text = game.Play("destroy", "wait 10");
                int paid = Paid(text, "~y~Mors Mutual Insurance~w~ paid ~g~$");
                Assert.InRange(paid, 19500, 24000);   // 65–80 % of 30000
                Assert.Equal(paid, Game.Player.Money);
                Assert.Contains("[CAR1]\nVehicleModel=\n", game.Read("PlayerVehicles.ini"));
                Assert.False(File.Exists(game.DataFile("SavedCars/car1.ini")));
            }
        }

        [Fact]
        public void AListedModelIsWorthItsListedPriceAnyOtherAValueByItsClass()
        {
            using (var game = new GameSession())
            {
                // The running Main script is fetched from the host so its pricing methods can be
                // called directly.
                var main = ScriptHost.Scripts.OfType<Main>().Single();
                game.Play("tick");
                Assert.Equal(30000, main.getVehicleValue("VIREO"));
                // -1 marks a model that has no entry in the dealer list.
                Assert.Equal(-1, main.getVehicleValue("granite"));
                Assert.InRange(Main.GeneratePrice(HostPlayer.Spawn("granite")), 20000, 59999);   // SUVs
                Assert.InRange(Main.GeneratePrice(HostPlayer.Spawn("bramble")), 5000, 14999);    // Compacts

                // An unlisted car sells for its whole class value, and the player is told why.
                game.Play("goto 0 0 30", "spawn granite", "enter");
                Own(game, "Mine");
                string text = game.Play(AtDealer, "money 0", "key Shift+E");
                Assert.Contains("the value was generated based on the vehicle's class", text);
                Assert.InRange(Paid(text, "Vehicle Sold for ~g~$"), 20000, 59999);
            }
        }

        [Fact]
        public void SalesPaySeventyToNinetyPercentAndInsuranceSixtyFiveToEighty()
        {
            // At a price of 100 the bands are 70–89 and 65–79 (the upper bounds are exclusive).
            using (var game = new GameSession(prepare: g =>
            {
                // Lowering the price to 100 makes each band a whole-dollar range that a few
                // samples can exercise.
                g.Edit("DealerList.ini", "price=30000", "price=100");
                g.Edit("Settings.ini", "Insurance=False", "Insurance=True");
            }))
            {
                game.Play("tick");
                // Payouts are random, so six rounds each sample one sale and one insurance payout.
                for (int i = 0; i < 6; i++)
                {
                    game.Play(AtDealer, "spawn vireo", "enter");
                    // Only the first save moves down to reach Save vehicle; later saves send "#"
                    // instead.
                    Own(game, "Sold", i == 0);
                    Assert.InRange(Paid(game.Play("key Shift+E"), "Sold for ~g~$"), 70, 89);
                    // The second car is moved away from the dealer before it is destroyed.
                    game.Play("goto 0 0 30", "spawn vireo", "enter");
                    Own(game, "Wrecked", false);
                    Assert.InRange(Paid(game.Play("destroy", "wait 10"), "Insurance~w~ paid ~g~$"), 65, 79);
                }
            }
        }
    }
}
