// Stand-in for the CAD host's SDK: the math constants and checks (Rhino.RhinoMath).
using System;
using System.Globalization;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double UnsetValue = -1.23432101234321e+308;

        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        /// <summary>How the host prints a number: at most 6 decimals, invariant culture.</summary>
        internal static string Format(double x)
        {
            if (!IsValidDouble(x)) return "unset";
            var r = Math.Round(x, 6);
            return (r == 0 ? 0 : r).ToString(CultureInfo.InvariantCulture);
        }
    }
}
