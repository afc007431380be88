// Stand-in for the CAD host's SDK: appearance settings (Rhino.ApplicationSettings), read from the
// host's persistent settings ("Appearance/<name>" as an ARGB number) with the host's defaults.
using System.Drawing;

namespace Rhino.ApplicationSettings
{
    public enum PaintColor { NormalStart, NormalEnd, PanelBackground, TextEnabled, TextDisabled }

    public static class AppearanceSettings
    {
        public static Color GetPaintColor(PaintColor whichColor)
        {
            var fallback = whichColor == PaintColor.TextDisabled ? Color.Gray : whichColor == PaintColor.TextEnabled ? Color.Black : Color.White;
            var argb = PersistentSettings.RhinoAppSettings.AddChild("Appearance").GetInteger(whichColor.ToString(), fallback.ToArgb());
            return Color.FromArgb(argb);
        }
    }
}
