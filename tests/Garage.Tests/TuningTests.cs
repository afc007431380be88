/*
 * Tests the tuning menu that opens with H once an owned car is inside a garage. Each test saves a
 * car and drives it in through DriveIntoGarage, then steps through the menu with keys and checks
 * the rendered rows, the money left from 100000, the car's mods read back through natives, and
 * SavedCars/car1.ini. Moving to a row fits that option as a preview. Buying charges for it and
 * saves it, while backing out, closing or leaving the car puts back the last paid state.
 */
using GTA;
using GTA.Native;
using Xunit;

namespace Garage.Tests
{
    public class TuningTests
    {
        /// <summary>Saves a new car of the model as the player's own and drives it into Franklin's Alta Street Garage.</summary>
        static Vehicle DriveIntoGarage(GameSession game, string model)
        {
            // The first five commands are the first-save steps used in SaleTests. The goto places
            // the car at the garage, and key E takes it inside.
            game.Play("tick", "spawn " + model, "enter", "input Mine", "key F7", "down", "accept", "key F7", "goto -310 -905 31", "tick", "key E", "tick");
            return Game.Player.Character.CurrentVehicle;
        }

        /// <summary>
        /// Reads a mod slot through the native; -1 is the stock part, as seen after a preview is
        /// undone.
        /// </summary>
        static int Mod(Vehicle car, int slot) => Function.Call<int>(Hash.GET_VEHICLE_MOD, car, slot);

        [Fact]
        public void HInAGarageOpensTuningAndBuyingAnEngineTuneChargesAndSavesTheCar()
        {
            using (var game = new GameSession())
            {
                // Outside a garage, H opens no tuning menu.
                Assert.DoesNotContain("Tuning", game.Play("tick", "spawn kestrel", "enter", "key H", "tick"));
                Vehicle car = DriveIntoGarage(game, "kestrel");
                Assert.Contains("Menu: Tuning - Customize your Kestrel: > Performance | Bodywork | Wheels | Colors | Lighting", game.Play("key H"));
                // The purchase lands on Upgraded, the third row at index 2, so it costs twice
                // Basic's 3000: 6000.
                string text = game.Play("accept", "accept", "down", "down", "accept");
                Assert.Contains("Notification: Bought upgrade for ~g~$6000", text);
                Assert.Contains("Stock [$0] | Basic [$3000] | > Upgraded [Equipped] | Advanced [$9000]", text);
                Assert.Equal(94000, Game.Player.Money);
                Assert.Equal(1, Mod(car, 11));
                Assert.Contains("Mod11=1", game.Read("SavedCars/car1.ini"));
            }
        }

        [Fact]
        public void EachOptionCostsTheBasePriceTimesItsPosition()
        {
            using (var game = new GameSession())
            {
                DriveIntoGarage(game, "kestrel");
                string text = game.Play("key H", "down", "accept", "down", "down", "accept", "back", "down", "accept");
                // Armour rows cost 7000 times their index, so Tank armor at index 5 is 35000.
                // Spoilers follow the same rule with a base of 500.
                Assert.Contains("> None [Equipped] | Basic [$7000] | Upgraded [$14000] | Bulletproof [$21000] | Stops a .50 Cal [$28000] | Tank armor [$35000]", text);
                Assert.Contains("Menu: Spoiler - Spoiler options: > Stock Spoiler [Equipped] | Lip Spoiler [$500] | Ducktail [$1000] | Race Wing [$1500]", text);
                // A rim with no text keeps its place, so each rim is priced and fitted by its own index.
                text = game.Play("back", "back", "down", "accept", "accept", "accept");
                // Rim 3 at index 3 costs 3 × 200 = 600, the same rule as its named neighbours.
                Assert.Contains("Sport Spoke [$400] | Rim 3 [$600] | Sport Star [$800]", text);
            }
        }

        [Fact]
        public void ATogglePricesOffAtNothingAndTintsArePricedByRow()
        {
            using (var game = new GameSession())
            {
                Vehicle car = DriveIntoGarage(game, "kestrel");
                string text = game.Play("key H", "accept", "down", "accept", "down", "accept");
                Assert.Contains("Menu: Turbo - Install a turbocharger: > No Turbo [Equipped] | Turbocharged [$15000]", text);
                // Once bought, the off row reads $0 and the on row reads Equipped.
                Assert.Contains("No Turbo [$0] | > Turbocharged [Equipped]", text);
                Assert.True(Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, car, 18));
                Assert.Contains("Mod18=1", game.Read("SavedCars/car1.ini"));
                // Switching the toggle back off is a purchase that costs nothing.
                Assert.Contains("Bought upgrade for ~g~$0", game.Play("up", "accept"));
                Assert.False(Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, car, 18));

                text = game.Play("back", "back", "down", "accept", "up", "accept", "down", "down", "down", "accept");
                // Tints cost 250 per row, so Limo in row 3 costs 750.
                Assert.Contains("> None [$0] | Light Smoke [$250] | Dark Smoke [$500] | Limo [$750]", text);
                Assert.Contains("Bought upgrade for ~g~$750", text);
                Assert.Equal(VehicleWindowTint.PureBlack, car.Mods.WindowTint);
                Assert.Equal(100000 - 15000 - 750, Game.Player.Money);
            }
        }

        [Fact]
        public void ClosingOrLeavingTheCarPutsBackWhatWasNotPaidFor()
        {
            using (var game = new GameSession())
            {
                Vehicle car = DriveIntoGarage(game, "kestrel");
                // With 100 dollars the 6000 Upgraded row can be previewed but not bought.
                game.Play("money 100", "key H", "accept", "accept", "down", "down");
                Assert.Equal(1, Mod(car, 11));   // the preview
                Assert.Contains("Notification: ~r~You can't afford this upgrade!", game.Play("accept"));
                game.Play("back");
                // Backing out of the engine menu puts the unpaid preview back to stock.
                Assert.Equal(-1, Mod(car, 11));

                // A colour: the $1500 button is offered only while the preview differs from what was paid for.
                game.Play("money 100000", "back", "down", "down", "down", "accept", "down", "down", "accept", "down");
                // Moving off the paid colour offers the $1500 apply button.
                Assert.Contains("Apply Current Color [$1500] | > Color <Carbon Black>", game.Play("right"));
                Assert.Contains("Apply Current Color [Equipped] (disabled) | > Color <Black>", game.Play("left"));
                // Leaving the car and ticking closes the menu, and the unpaid colour preview is
                // undone.
                Assert.Contains("Menu: closed", game.Play("right", "right", "leave", "tick", "tick"));
                Assert.Equal(0, (int)car.Mods.PearlescentColor);
            }
            using (var game = new GameSession())
            {
                // On a bike, closing a menu other than the rims leaves the rear wheel alone.
                Vehicle bike = DriveIntoGarage(game, "sparrow");
                // Slot 24 is set through the native, bypassing the menu, so the check shows that
                // closing the menu leaves it alone.
                Function.Call(Hash.SET_VEHICLE_MOD, bike, 24, 2, false);
                game.Play("key H", "accept", "accept", "back");
                Assert.Equal(2, Mod(bike, 24));
            }
        }

        [Fact]
        public void EachExtraRowTogglesItsOwnExtra()
        {
            using (var game = new GameSession())
            {
                Vehicle van = DriveIntoGarage(game, "hauler");   // extras 2 (on) and 5 (off)
                string text = game.Play("key H", "up", "accept", "down", "accept");
                // Rows are labelled by position, so the second row drives extra 5. Toggling it
                // turns 5 on and leaves extra 2 on.
                Assert.Contains("Menu: Extras - Vehicle extras: Extra 1 [On] | > Extra 2 [On]", text);
                Assert.True(van.IsExtraOn(5) && van.IsExtraOn(2));
            }
        }

        [Fact]
        public void PlateTextTakesOnlyCapitalLettersDigitsAndSpaces()
        {
            using (var game = new GameSession())
            {
                Vehicle car = DriveIntoGarage(game, "kestrel");
                string plate = car.Mods.LicensePlate;
                game.Play("key H", "down", "accept", "accept");   // the keyboard cancelled
                // Lower-case letters and the hyphen are both rejected, and the plate stays as it
                // was.
                Assert.Contains("Notification: ~r~Invalid Plate Text.", game.Play("input abc", "accept", "input AB-12", "accept"));
                Assert.Equal(plate, car.Mods.LicensePlate);
                Assert.Contains("License Plate Text [GO 42]", game.Play("input GO 42", "accept"));
                Assert.Equal("GO 42", car.Mods.LicensePlate);
                // Setting plate text charged nothing.
                Assert.Equal(100000, Game.Player.Money);
            }
        }
    }
}
