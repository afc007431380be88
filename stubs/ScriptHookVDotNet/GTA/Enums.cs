// Stand-in for the game's script host API: the enumerations the script names.
// Values come from the callers where they show them (casts, tables in the script); the rest only need to differ.
namespace GTA
{
    public enum BlipSprite { Garage2 = 50, GarageForSale = 369, PersonalVehicleCar = 225 }

    public enum BlipColor { White = 0, Red = 1, Green = 2, Michael = 42, Franklin = 43, Trevor = 44 }

    /// <summary>Ped models: the three characters are catalogue names (hashed as Model hashes names).</summary>
    public enum PedHash : uint { Michael = 0x55932F38, Franklin = 0x44C24694, Trevor = 0x2737D5AC }

    public enum VehicleClass
    {
        Compacts, Sedans, SUVs, Coupes, Muscle, SportsClassics, Sports, Super, Motorcycles, OffRoad, Industrial,
        Utility, Vans, Cycles, Boats, Helicopters, Planes, Service, Emergency, Military, Commercial, Trains
    }

    /// <summary>Palette colours; the script's colour tables use numbers 0-160, so any number is a colour.</summary>
    public enum VehicleColor { MetallicBlack = 0, MetallicRed = 27, MetallicOrange = 38, MetallicWhite = 111 }

    public enum VehicleSeat { Driver = -1, Passenger = 0 }

    public enum VehicleLockStatus { None = 0, Unlocked = 1, LockedForPlayer = 3, StickPlayerInside = 4, CanBeBrokenInto = 7 }

    /// <summary>Tint ids as the tuning menu lists them: 4 none, 3 light smoke, 2 dark smoke, 1 limo (pure black).</summary>
    public enum VehicleWindowTint { None = 0, PureBlack = 1, DarkSmoke = 2, LightSmoke = 3, Stock = 4 }

    /// <summary>Wheel types in the tuning menu's order of rim categories.</summary>
    public enum VehicleWheelType { Sport, Muscle, Lowrider, SUV, Offroad, Tuner, BikeWheels, HighEnd, Original, Bespoke, OpenWheel, Street, Track }

    public enum LicensePlateStyle { BlueOnWhite1 = 0, YellowOnBlack = 1, YellowOnBlue = 2, BlueOnWhite2 = 3, BlueOnWhite3 = 4, Exempt = 5 }

    /// <summary>Neon tubes as the script numbers them: 0 left, 1 right, 2 front, 3 back.</summary>
    public enum VehicleNeonLight { Left = 0, Right = 1, Front = 2, Back = 3 }

    public enum RadioStation { RadioOff = 255 }

    public enum LeaveVehicleFlags { None = 0 }

    public enum VehicleDrivingFlags { None = 0 }

    public enum GetSafePositionFlags { Default = 0 }

    /// <summary>Game controls; VehicleExit is pressed with the F key.</summary>
    public enum Control { LookLeftRight, LookUpDown, NextCamera, VehicleExit }
}

namespace GTA.UI
{
    public enum WindowTitle { EnterMessage20 }
}
