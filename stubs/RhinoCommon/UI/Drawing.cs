// Stand-in for the CAD host's SDK: loading a plug-in's embedded art, and the conversions and
// window helpers its Eto panels call (Rhino.UI.DrawingUtilities, Rhino.UI.EtoExtensions).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Eto.Forms;

namespace Rhino.UI
{
    public static class DrawingUtilities
    {
        /// <summary>The embedded icon of that name at the given square size, scaled down when larger.</summary>
        public static System.Drawing.Bitmap LoadBitmapWithScaleDown(string iconName, int squareSize)
        {
            using (var stream = Resource(iconName))
            using (var icon = new System.Drawing.Icon(stream, squareSize, squareSize))
            {
                var bitmap = icon.ToBitmap();
                if (bitmap.Width <= squareSize && bitmap.Height <= squareSize)
                    return bitmap;
                using (bitmap)
                    return new System.Drawing.Bitmap(bitmap, squareSize, squareSize);
            }
        }

        /// <summary>
        /// The SVG drawn at the given size. Only blank pictures (an svg element with nothing in
        /// it, as the placeholder art is) can be drawn here.
        /// </summary>
        public static System.Drawing.Bitmap BitmapFromSvg(string svg, int width, int height)
        {
            var root = XDocument.Parse(svg).Root;
            if (root.Name.LocalName != "svg")
                throw new ArgumentException("Not an SVG picture.", nameof(svg));
            if (root.HasElements)
                throw new NotImplementedException("Only blank SVG pictures can be drawn.");
            return new System.Drawing.Bitmap(width, height);
        }

        /// <summary>A manifest resource of any loaded assembly; a missing one is an error.</summary>
        static Stream Resource(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetManifestResourceStream(name)).FirstOrDefault(s => s != null)
                ?? throw new FileNotFoundException("No embedded resource " + name);
        }
    }

    public static class EtoExtensions
    {
        public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Bitmap bitmap)
        {
            return new Eto.Drawing.Bitmap(bitmap.Width, bitmap.Height, Eto.Drawing.PixelFormat.Format32bppRgba);
        }

        public static Eto.Drawing.Color ToEto(this System.Drawing.Color color)
        {
            return Eto.Drawing.Color.FromArgb(color.R, color.G, color.B, color.A);
        }

        /// <summary>Gives the window the host's look, the style its panels have.</summary>
        public static void UseRhinoStyle(this Window window)
        {
            window.Style = Panels.EtoPanelStyleName;
        }

        /// <summary>
        /// Shows the dialog over the host's window and returns at once: the dialog stays open,
        /// and the command line goes on, until it is closed.
        /// </summary>
        public static void ShowSemiModal(this Dialog dialog, RhinoDoc document, Window parent)
        {
            dialog.ShowModal(parent);
        }
    }
}
