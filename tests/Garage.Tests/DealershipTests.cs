/*
 * Plays the dealership through GameSession. Each Play call feeds input lines such as tick, goto,
 * key and accept, and returns the printed help, notification and menu text. World and Game expose
 * the live state. A vehicle within 0.5 of a display slot counts as that slot's car, and the
 * salesman is the first ped within 150 of the player. Some sessions pass a prepare step that edits
 * one data file entry. Every session is disposed at the end of its using block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using GTA.Math;
using Xunit;

namespace Garage.Tests
{
    /// <summary>Downtown Motors: three display slots; the player stands 1 m from a slot to check its car out.</summary>
    public class DealershipTests
    {
        static readonly Vector3[] Slots = { new Vector3(-45f, -1095f, 26.4f), new Vector3(-49f, -1098f, 26.4f), new Vector3(-53f, -1101f, 26.4f) };
        /// <summary>
        /// Each goto stands 1 m along +Y from the slot of the same index.
        /// </summary>
        static readonly string[] AtSlot = { "goto -45 -1094 26.4", "goto -49 -1097 26.4", "goto -53 -1100 26.4" };

        /// <summary>
        /// Returns null for an empty slot, which Look reports as "none".
        /// </summary>
        static Vehicle CarAt(int slot) => World.GetAllVehicles().FirstOrDefault(v => v.Position.DistanceTo(Slots[slot]) < 0.5f);
        /// <summary>
        /// Name, plate and colour together tell whether the same car came back to a slot.
        /// </summary>
        static string Look(int slot) { Vehicle v = CarAt(slot); return v == null ? "none" : $"{v.DisplayName} {v.Mods.LicensePlate} {v.Mods.PrimaryColor}"; }
        static string Showroom() => string.Join(", ", Enumerable.Range(0, 3).Select(Look));
        /// <summary>
        /// Returns null when no ped is near, as during a mission.
        /// </summary>
        static Ped Salesman() => World.GetNearbyPeds(Game.Player.Character, 150f).FirstOrDefault();
        /// <summary>
        /// Stands 1 m along +Y from the salesman so key E reaches him.
        /// </summary>
        static string GoToSalesman() { Vector3 p = Salesman().Position; return $"goto {p.X} {p.Y + 1} {p.Z}"; }

        [Fact]
        public void ShowroomIsSetUpOnceAndComesBackTheSameAfterLeavingOrAMission()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                string cars = Showroom();
                Assert.DoesNotContain("none", cars);
                Assert.NotNull(Salesman());
                // At x=200 the player is 240 from the dealership: the cars are removed, then
                // restored with the same look on return.
                game.Play("goto 200 -1105 26.4", "tick");
                Assert.Equal("none, none, none", Showroom());
                game.Play("goto -40 -1105 26.4", "tick");
                Assert.Equal(cars, Showroom());
                // A mission clears both the showroom and the salesman until it ends.
                game.Play("mission on", "tick");
                Assert.Equal("none, none, none", Showroom());
                Assert.Null(Salesman());
                game.Play("mission off", "tick");
                Assert.Equal(cars, Showroom());
            }
        }

        [Fact]
        public void PurchaseTakesThePriceSavesTheCarAndEndsTheSale()
        {
            using (var game = new GameSession())
            {
                // Standing at slot 0 shows the check-out help; key E opens the sale menu.
                string text = game.Play("tick", "money 1000000", AtSlot[0], "tick", "key E");
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to check out the car", text);
                Assert.Contains("Menu: For sale - ", text);
                Vehicle car = CarAt(0);
                text = game.Play("accept");
                // The price is read from the notification, so the code never needs to know it in
                // advance.
                int price = int.Parse(Regex.Match(text, @"Vehicle purchased for \$(\d+)").Groups[1].Value);
                Assert.Equal(1000000 - price, Game.Player.Money);
                Assert.Equal(VehicleLockStatus.Unlocked, car.LockStatus);
                // The bought car becomes CAR1 under its lower-case name, and its own file holds
                // the model hash.
                Assert.Contains("[CAR1]\nVehicleModel=" + car.DisplayName.ToLowerInvariant(), game.Read("PlayerVehicles.ini"));
                Assert.Contains("Model=" + car.Model.Hash, game.Read("SavedCars/car1.ini"));
                // A sold slot offers no check-out, even after leaving and returning.
                Assert.DoesNotContain("check out", game.Play("goto 0 0 0", "tick", AtSlot[0], "tick", "key E"));
                // With 10 money at slot 1, the purchase is refused.
                Assert.Contains("Notification: You can't afford this vehicle.", game.Play("money 10", AtSlot[1], "tick", "key E", "accept"));
            }
        }

        [Fact]
        public void TestDriveStartsShowsTheTimeLeftAndEndsAtTheSlotOnDamageWantedOrTimeOut()
        {
            // The edit shortens the drive from 300 to 60 s, hence "1 minutes" in the notice.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "TestDriveDuration=300", "TestDriveDuration=60")))
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                Vehicle car = CarAt(0);
                // Down then accept picks the test drive from the sale menu; the 30 ticks let it
                // start.
                string text = game.Play(AtSlot[0], "tick", "key E", "down", "accept", "tick 30");
                Assert.Contains("Notification: Test drive started! You have ~b~1~w~ minutes to drive.", text);
                Assert.True(Salesman().IsInVehicle(car) && Game.Player.Character.IsInVehicle(car));
                // Driving away shows the remaining time as help, here in the 50s of seconds.
                Assert.Contains("Help: Time remaining: 0:5", game.Play("goto 100 -1095 26.4", "wait 10"));
                // (-45,-1096) is 1 m from slot 0. Key E there ends the drive and returns the car
                // to the slot, locked, with the player out.
                text = game.Play("goto -45 -1096 26.4", "tick", "key E");
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to end the test drive", text);
                Assert.Contains("Notification: Test drive ended", text);
                Assert.True(car.Position == Slots[0] && car.LockStatus == VehicleLockStatus.LockedForPlayer && !Game.Player.Character.IsInVehicle());

                // Walking off instead of getting in: after the timeout both are put in; then the time runs out.
                car = CarAt(1);
                // (-49,-1096.1) is 1.1 from slot 1 before the player walks off. The drive hasn't
                // started after 5 s but has after 6 more, so the timeout falls between them.
                text = game.Play("goto -49 -1096.1 26.4", "tick", "key E", "down", "accept", "goto -49 -1090 26.4", "wait 5");
                Assert.DoesNotContain("Test drive started", text);
                Assert.Contains("Test drive started", game.Play("wait 6"));
                Assert.True(Game.Player.Character.IsInVehicle(car));
                // 61 s outlasts the 60 s drive.
                Assert.Contains("Notification: Test drive ended", game.Play("goto 100 -1095 26.4", "wait 61"));

                // Damaging the car ends the drive, and afterwards even slot 0 lists the test drive
                // as disabled.
                text = game.Play(AtSlot[2], "tick", "key E", "down", "accept", "tick 30", "goto 100 -1095 26.4", "damage", "tick");
                Assert.Contains("Notification: You damaged the vehicle.", text);
                Assert.Contains("Test Drive (disabled)", game.Play(AtSlot[0], "tick", "key E"));
            }
            using (var game = new GameSession())
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick", AtSlot[0], "tick", "key E", "down", "accept", "tick 30", "goto 100 -1095 26.4", "tick");
                // A wanted level ends the drive and puts the car back at slot 0.
                Assert.Contains("Notification: You are wanted.", game.Play("wanted 1", "tick"));
                Assert.Equal(Slots[0], CarAt(0).Position);
            }
            using (var game = new GameSession())
            {
                // A mission ends the test drive with its car: afterwards the car is back for sale.
                game.Play("tick", AtSlot[0], "tick", "key E", "down", "accept", "tick 30", "mission on", "tick");
                string text = game.Play("mission off", "tick", AtSlot[0], "tick");
                // The slot offers check-out again and no longer an end to a test drive.
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to check out the car", text);
                Assert.DoesNotContain("end the test drive", text);
            }
        }

        [Fact]
        public void MaskedPlayerStealsTheCarAndTheSlotIsGoneForGood()
        {
            using (var game = new GameSession())
            {
                // With a mask on, the help depends on the wanted level: break in while wanted,
                // steal when not.
                game.Play("tick", "mask on", AtSlot[0], "tick");
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to break into the car", game.Play("wanted 1", "tick"));
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to ~r~steal the car", game.Play("wanted 0", "tick"));
                Vehicle car = CarAt(0);
                Ped salesman = Salesman();
                // Stealing puts the player in the car at wanted level 2 with its alarm going.
                game.Play("key E", "tick");
                Assert.True(Game.Player.Character.IsInVehicle(car));
                Assert.Equal(2, Game.Player.WantedLevel);
                Assert.True(car.IsAlarmSounding);
                float away = salesman.Position.DistanceTo(car.Position);
                game.Play("wait 2");
                Assert.True(salesman.Position.DistanceTo(car.Position) > away + 5f);   // he flees
                // After leaving and coming back, slot 0 stays empty while slot 1 is set up as
                // usual.
                game.Play("goto 300 -1105 26.4", "tick", "leave", "goto -40 -1105 26.4", "tick");
                Assert.Null(CarAt(0));
                Assert.NotNull(CarAt(1));
            }
        }

        [Fact]
        public void OrderAtTheSalesmanIsDeliveredToTheGarageLater()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                // An order for an unknown model is refused with both error notifications below.
                string text = game.Play(GoToSalesman(), "tick", "key E", "accept", "input nonesuch", "accept");
                Assert.Contains("Help: Press ~INPUT_CONTEXT~ to order a vehicle", text);
                Assert.Contains("Notification: ~r~Invalid Input", text);
                Assert.Contains("Notification: ~r~Model not available. Try adding it to dealerships first", text);
                // Picks Zephyr, moves the colour on once with right, and ticks tune and tint. The
                // $318500 order is refused with 10 money.
                text = game.Play("input zephyr", "accept", "down", "right", "down", "accept", "down", "accept", "down", "money 10", "accept");
                Assert.Contains("Vehicle Model: [Zephyr] | Color <Silver> | Tune [x] | Window Tint [x] | > Place order [$318500]", text);
                Assert.Contains("Notification: ~r~You can't afford this car", text);
                text = game.Play("money 1000000", "accept");
                Assert.Contains("Your new vehicle will be delivered to you shortly", text);
                // Exactly the order price is taken once money suffices.
                Assert.Equal(1000000 - 318500, Game.Player.Money);
                Assert.Contains("[CAR1]\nVehicleModel=zephyr\nVehicleColor=8\nVehicleDisplayName=Zephyr", game.Read("PlayerVehicles.ini"));
                Assert.Contains("WindowTint=1", game.Read("SavedCars/car1.ini"));
                // Before delivery, the garage menu lists nothing.
                Assert.Contains("Garage - No garage: (no items)", game.Play("key I", "accept", "back", "back"));
                // Delivery comes after more than 59 s and within 61 s.
                Assert.DoesNotContain("added", game.Play("wait 59"));
                Assert.Contains("Notification: Your new ~b~Zephyr~w~ has been ~g~added~w~ to your ~y~garage~w~!", game.Play("wait 2"));
                Assert.Contains("> Zephyr", game.Play("key I", "accept"));
            }
            // A listed model the game doesn't have: nothing is charged.
            using (var game = new GameSession(prepare: g => g.Edit("DealerList.ini", "modelname=vireo", "modelname=nonesuch")))
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                // The edit puts nonesuch in the dealer list in place of vireo. Ordering it fails
                // and the money stays at 100000.
                string text = game.Play(GoToSalesman(), "tick", "key E", "accept", "input nonesuch", "accept", "down", "down", "down", "down", "accept");
                Assert.Contains("Notification: ~r~Model not available", text);
                Assert.Equal(100000, Game.Player.Money);
            }
        }

        [Fact]
        public void RestockSetsEachDealershipUpAgainOncePerDay()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                // The car standing at slot 0 before the restock must be deleted by it.
                Vehicle before = CarAt(0);
                // At 6:00, each dealership restocks exactly once, even over 11 ticks.
                string text = game.Play("time 6", "tick", "tick 10");
                Assert.Equal(1, Regex.Matches(text, "Downtown Motors~w~ has been ~g~restocked!").Count);
                Assert.Equal(1, Regex.Matches(text, "Harbor Autos~w~ has been ~g~restocked!").Count);
                Assert.False(before.Exists());
                Assert.NotNull(CarAt(0));
                // 12:00 is not the restock hour; returning to 6:00 counts as a new day and
                // restocks again.
                Assert.DoesNotContain("restocked", game.Play("time 12", "tick"));
                Assert.Contains("restocked", game.Play("time 6", "tick"));
            }
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "RestockTime=6", "RestockTime=23")))
            {
                // With RestockTime moved to 23, a restock happens at 23:00, and again after
                // passing 12:00 and coming back to 23:00.
                Assert.Contains("restocked", game.Play("tick", "time 23", "tick", "time 12", "tick"));
                Assert.Contains("restocked", game.Play("time 23", "tick"));
            }
        }

        [Fact]
        public void OrderPriceAddsCommissionAndExtrasOnlyOnceAModelIsChosen()
        {
            // Commission is raised from 15 to 20 percent.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "DealerCommission=15", "DealerCommission=20")))
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                // Extras ticked before a model cost nothing, and unticking them leaves $0, not below.
                string text = game.Play(GoToSalesman(), "tick", "key E", "down", "down", "accept", "down", "accept", "accept", "up", "accept");
                Assert.Contains("Tune [x] | > Window Tint [x] | Place order [$0]", text);
                Assert.Contains("> Tune [ ] | Window Tint [ ] | Place order [$0]", text);
                Assert.DoesNotContain("$-", text);
                // Vireo: 30000 plus 20 percent gives 36000.
                text = game.Play("accept", "up", "up", "input vireo", "accept");
                Assert.Contains("Vehicle Model: [Vireo] | Color <White> | Tune [ ] | Window Tint [ ] | Place order [$36000]", text);
                // Ticking tune adds 30000 to 36000. Picking Sparrow then clears the extras and
                // prices it alone at 18000.
                text = game.Play("down", "down", "accept", "input sparrow", "up", "up", "accept");
                Assert.Contains("Tune [x] | Window Tint [ ] | Place order [$66000]", text);
                Assert.Contains("Vehicle Model: [Sparrow] | Color <White> | Tune [ ] | Window Tint [ ] | Place order [$18000]", text);
            }
        }

        [Fact]
        public void ShowroomDrawsNoModelTwiceWhileUnusedOnesRemain()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                for (int day = 0; day < 5; day++)
                {
                    // Every day the three slots hold three different models.
                    Assert.Equal(3, Enumerable.Range(0, 3).Select(s => CarAt(s).DisplayName).Distinct().Count());
                    // Going to 12:00 and then to 6:00 moves on to the next day's restock.
                    game.Play("time 12", "tick", "time 6", "tick");
                }
            }
            // Two models for three slots: both are drawn before one repeats.
            using (var game = new GameSession(prepare: g => { foreach (string m in new[] { "zephyr", "vireo", "thunder" }) g.Edit("DealerList.ini", "modelname=" + m, "modelname="); }))
            {
                // The edit blanks three models, leaving Kestrel and Sparrow: slots 0 and 1 take
                // both before slot 2 repeats one.
                game.Play("tick", "goto -40 -1105 26.4", "tick");
                Assert.Equal(new[] { "KESTREL", "SPARROW" }, new[] { CarAt(0).DisplayName, CarAt(1).DisplayName }.OrderBy(n => n));
                Assert.NotNull(CarAt(2));
            }
        }

        [Fact]
        public void DealershipIsOpenFromOpenTimeUntilCloseTime()
        {
            using (var game = new GameSession())
            {
                game.Play("tick", AtSlot[0], "tick");
                foreach (int hour in new[] { 8, 9, 20, 19 })
                {
                    // 8:00 and 20:00 are closed while 9:00 and 19:00 are open: the opening hour
                    // counts as open and the closing hour as closed.
                    bool open = hour >= 9 && hour < 20;
                    // Back closes the menu so the next hour starts without one open.
                    string text = game.Play("time " + hour, "tick", "key E", "back");
                    Assert.Equal(!open, text.Contains("Help: The dealership is closed, it will open again at 9:00"));
                    Assert.Equal(open, text.Contains("Menu: For sale"));
                }
            }
        }
    }
}
