/*
 * Drives the CAD host's command line through Cad.Type and checks both the transcript and the
 * document's objects for two commands. MarkOutOfToleranceEdges puts a text dot on each edge whose
 * tolerance exceeds a threshold. SolidWeight prints the volume of each picked solid. Each test
 * calls Cad.Start first, so it begins on an empty document and fresh settings. The shared "CAD
 * host" collection keeps these tests from running in parallel with the other classes that use the
 * host.
 */
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Garage.Tests
{
    [Collection("CAD host")]
    public class BrepMeshCommandTests
    {
        /// <summary>
        /// Reads the document again on each access, so a count taken after a command includes the
        /// dots that command added.
        /// </summary>
        static TextDot[] Dots => Cad.Objects.Select(o => o.Geometry).OfType<TextDot>().ToArray();

        [Fact]
        public void MarkOutOfToleranceEdgesDotsEachLooseEdgeAtItsMiddle()
        {
            Cad.Start();
            // The option gives all 12 edges of the 2 by 3 by 4 box a tolerance of 0.01.
            Cad.Type("Box", "EdgeTolerance=0.01", "0,0,0", "2,3,4", "Name B");
            // The command rejects -1 with the message checked below and asks again; B is then
            // picked and the empty line ends the selection.
            var text = Cad.Type("MarkOutOfToleranceEdges", "-1", "B", "");
            Assert.Contains("Tolerance must be greater than or equal to 0\nSelect surfaces and polysurfaces", text);
            Assert.Contains("12 edges with large tolerance found.", text);
            Assert.Equal(12, Dots.Length);
            Assert.All(Dots, d => Assert.Equal(("!", "Edge tolerance = 0.01"), (d.Text, d.SecondaryText)));
            // (1,0,0) is the middle of the edge from (0,0,0) to (2,0,0), and (2,3,2) is the middle
            // of the vertical edge at x=2, y=3.
            Assert.Contains(Dots, d => d.Point == new Point3d(1, 0, 0));
            Assert.Contains(Dots, d => d.Point == new Point3d(2, 3, 2));

            // A threshold of 0.05 is above 0.01, so no edge is flagged and no dot is added.
            Assert.Contains("0 edges with large tolerance found.", Cad.Type("MarkOutOfToleranceEdges", "Tolerance=0.05", "B", ""));
            // With nothing picked, no count is printed, and the dots from the first run stay at
            // 12.
            Assert.DoesNotContain("found", Cad.Type("MarkOutOfToleranceEdges", ""));
            Assert.Equal(12, Dots.Length);
        }

        [Fact]
        public void AnEdgeIsOutOfToleranceOnlyWhenStrictlyGreater()
        {
            Cad.Start();
            Cad.Type("Box", "EdgeTolerance=0.01", "0,0,0", "1,1,1", "Name B");
            // A tolerance equal to the threshold is not flagged; 0.0099 is just below it, so all
            // 12 edges are.
            Assert.Contains("0 edges with", Cad.Type("MarkOutOfToleranceEdges", "0.01", "B", ""));
            Assert.Contains("12 edges with", Cad.Type("MarkOutOfToleranceEdges", "0.0099", "B", ""));
        }

        [Fact]
        public void SolidWeightPrintsTheVolumeOfEachPickedSolid()
        {
            Cad.Start();
            // C is an open polyline, not a solid, so SolidWeight refuses it while still taking B
            // and M.
            Cad.Type("Box", "0,0,0", "2,3,4", "Name B", "MeshBox", "0,0,0", "1,1,1", "Name M", "Polyline", "0,0,0", "5,0,0", "", "Name C");
            var text = Cad.Type("SolidWeight", "C", "B", "M", "");
            Assert.Contains("C (polyline curve) cannot be picked here", text);
            // The box gives 2*3*4 = 24 and the unit mesh box gives 1, printed in pick order.
            Assert.Contains("B: volume 24\nM: volume 1\n", text);

            Cad.Type("MeshBox", "0,0,0", "1,2,3");
            // An unnamed object is listed by its Id; the 1 by 2 by 3 mesh box has volume 6.
            Assert.Contains($"{Cad.Objects.Last().Id}: volume 6", Cad.Type("SolidWeight", "all", ""));
        }
    }
}
