/*
 * Holds a snapshot of a vehicle's model and cosmetic settings, and spawns a matching vehicle in
 * the world from it. The constructor only stores the values. SpawnAtCoords loads the model,
 * creates a persistent vehicle that is locked for the player and has its engine off, then applies
 * the stored colors, plate, livery and extras. It returns null if the model can't be used.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.UI;
using LemonUI.Menus;

namespace Garage
{
    public class CachedVehicle
    {
        private Model model;
        private VehicleColor primary_color;
        private VehicleColor secondary_color;
        /// <summary>
        /// Holds one on/off state per extra, read by index 0 to 19 when spawning, so it needs at
        /// least 20 entries.
        /// </summary>
        private List<bool> extra_states;
        private VehicleColor interior_color;
        private VehicleColor dash_color;
        private LicensePlateStyle plate_type;
        private String plate;
        private VehicleColor pearlescent;
        private int livery;

        public CachedVehicle(
            Model model, VehicleColor primary_color, VehicleColor secondary_color, List<bool> extra_states,
            VehicleColor interior_color, VehicleColor dash_color, LicensePlateStyle plate_type, String plate, 
            VehicleColor pearlescent, int livery)
        {
            this.model = model;
            this.primary_color = primary_color;
            this.secondary_color = secondary_color;
            this.extra_states = extra_states;
            this.interior_color = interior_color;
            this.dash_color = dash_color;
            this.plate_type = plate_type;
            this.plate = plate;
            this.livery = livery;
            this.pearlescent = pearlescent;
        }

        public Vehicle SpawnAtCoords(Vector3 position, float heading)
        {
            // For a valid model in the game's CD image, this polls every 10 ms, asking for the
            // model again each time, until it is loaded. Any other model shows a red notification
            // and returns null.
            if (this.model.IsInCdImage && this.model.IsValid)
                while (!this.model.IsLoaded)
                {
                    this.model.Request();
                    Script.Wait(10);
                }
            else
            {
                Notification.Show("~r~Model doesn't exist!");
                return null;
            }

            // If the model isn't valid and loaded at this point, the method returns null without
            // creating a vehicle.
            if (this.model.IsValid && this.model.IsLoaded)
            {
                Vehicle vehicle = World.CreateVehicle(this.model, position, heading);
                vehicle.IsPersistent = true;
                vehicle.IsEngineRunning = false;
                vehicle.LockStatus = VehicleLockStatus.LockedForPlayer;
                GTA.Native.Function.Call((GTA.Native.Hash)4507125931233151499L, (GTA.Native.InputArgument) vehicle, true);
                vehicle.IsAxlesStrong = true;
                // The vehicle already exists, so the model request made above is released here.
                this.model.MarkAsNoLongerNeeded();
                vehicle.Mods.PrimaryColor = this.primary_color;
                vehicle.Mods.SecondaryColor = this.secondary_color;
                vehicle.Mods.TrimColor = this.interior_color;
                vehicle.Mods.DashboardColor = this.dash_color;
                vehicle.Mods.LicensePlateStyle = this.plate_type;
                vehicle.Mods.LicensePlate = this.plate;
                vehicle.Mods.PearlescentColor = this.pearlescent;
                vehicle.Mods.Livery = this.livery;
                // Extra 0 gets extra_states[0], extra 1 gets extra_states[1], and so on up to 19.
                for (int index = 0; index < 20; ++index)
                    vehicle.ToggleExtra(index, this.extra_states[index]);
                return vehicle;
            }
            else
            {
                return null;
            }
        }
    }
}
