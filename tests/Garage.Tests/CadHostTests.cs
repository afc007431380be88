using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Xunit;

namespace Garage.Tests
{
    /// <summary>The CAD host as examples/RhinoHost starts it: the plug-in loaded once, then each
    /// test restarts the host on a fresh settings file and an empty document.</summary>
    static class Cad
    {
        static bool s_loaded;

        public static void Start(string settingsFile = null)
        {
            PersistentSettings.Load(settingsFile ?? Path.GetTempFileName());
            if (s_loaded) HostUtils.Restart();
            else HostUtils.LoadPlugIn(typeof(GaragePlugin).Assembly.Location);
            s_loaded = true;
        }

        /// <summary>Types the lines at the command line and returns the transcript.</summary>
        public static string Type(params string[] lines) => CommandLine.Transcript(lines);

        public static RhinoObject[] Objects => RhinoDoc.ActiveDoc.Objects.ToArray();
        public static T Last<T>() where T : GeometryBase => (T)Objects.Last().Geometry;
    }

    [Collection("CAD host")]
    public class CadHostTests
    {
        [Fact]
        public void GarageOpensAndUnknownCommandsDoNotStopTheCommandLine()
        {
            Cad.Start();
            var text = Cad.Type("Nonsense", "_Garage", "Exit", "Garage");
            Assert.Contains("Unknown command: Nonsense", text);
            Assert.Contains("Robin's Garage (1.0.0) is open.", text);
            Assert.Single(text.Split('\n'), l => l.Contains("is open"));
        }

        [Fact]
        public void OrientOnMeshSetsTheBoxOnTheMeshAlongItsNormal()
        {
            Cad.Start();
            string[] orient(string point) => new[] { "OrientOnMesh", "B", "", "0,0,0", "M", point };
            Cad.Type(new[] { "Box", "0,0,0", "1,1,1", "Name B", "MeshBox", "0,0,0", "10,10,1", "Name M" }.Concat(orient("5,5,1")).ToArray());
            var box = Cad.Objects.First(o => o.Name == "B").Geometry.GetBoundingBox(true);
            Assert.Equal(new Point3d(5, 5, 1), box.Min);
            Assert.Equal(new Point3d(6, 6, 2), box.Max);

            Cad.Type(new[] { "OrientOnMesh", "B", "", "Copy=Yes", "5,5,1", "M", "10,5,0.5" });
            var boxes = Cad.Objects.Where(o => o.Name == "B").Select(o => o.Geometry.GetBoundingBox(true)).ToArray();
            Assert.Equal(2, boxes.Length);
            // Moved from its corner 5,5,1, the box's Z axis now points along +X: x from 10 to 11.
            Assert.Equal(10, boxes[1].Min.X, 6);
            Assert.Equal(11, boxes[1].Max.X, 6);
        }
    }
}
