/*
 * Tests the script manager and other panels in a CAD host. Each test calls Cad.Start, and Cad.Type
 * feeds the host command lines and returns what it printed; the Panels command prints the panels'
 * contents. Folder makes a temporary directory of empty files. Open shows the script manager and
 * clicks Browse, so the next typed line is taken as the folder. Rows pulls the script rows out of
 * the last Panels print. One test starts the host as a separate mono process to read what it
 * prints for the Explorer call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Garage.ScriptManager;
using Rhino;
using Rhino.UI;
using Xunit;

namespace Garage.Tests
{
    /// <summary>The panels and the dialog, driven as a user does at the host's command line.</summary>
    [Collection("CAD host")]
    public class PanelTests
    {
        /// <summary>
        /// Files are created empty, so only their extensions decide which ones are listed.
        /// </summary>
        static string Folder(params string[] files)
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (var file in files)
                File.WriteAllText(Path.Combine(dir, file), "");
            return dir;
        }

        /// <summary>
        /// The line typed after these answers the Browse dialog with a folder.
        /// </summary>
        static readonly string[] Open = { "ScriptManager", "Show", "Click Browse" };

        /// <summary>The script rows of the last Panels print.</summary>
        static string[] Rows(string text) => text.Substring(text.LastIndexOf("[Script]:")).Split('\n').Skip(1)
            .TakeWhile(l => l.StartsWith("    ") && !l.StartsWith("    menu:")).Select(l => l.Trim()).ToArray();

        /// <summary>
        /// Names of the objects whose Drawn flag is set.
        /// </summary>
        static string[] Drawn() => Cad.Objects.Where(o => o.Drawn).Select(o => o.Name).ToArray();

        /// <summary>
        /// Draws a one-segment polyline from the origin to (x,0,0). The empty line ends the point
        /// input, and Name labels the result.
        /// </summary>
        static string[] Line(string name, double x) => new[] { "Polyline", "0,0,0", $"{x},0,0", "", "Name " + name };

        [Fact]
        public void ScriptManagerCommandShowsHidesAndTogglesThePanel()
        {
            Cad.Start();
            var text = Cad.Type("ScriptManager", "Hide", "ScriptManager", "Escape", "ScriptManager", "Show",
                "ScriptManager", "Escape", "ScriptManager", "Toggle", "ScriptManager", "Escape");
            // Each run prints the state it finds before its option is typed. So the six states
            // read: hidden at start, still hidden after Hide and after Escape, visible after Show,
            // kept by Escape, and hidden after Toggle.
            var states = Regex.Matches(text, @"panel is (\w+)\.").Cast<Match>().Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "hidden", "hidden", "hidden", "visible", "visible", "hidden" }, states);
            Assert.False(Panels.IsPanelVisible(ScriptManagerPanel.PanelId));
        }

        [Fact]
        public void ScriptManagerPanelListsRunsAndEditsTheFoldersScripts()
        {
            // A settings file of its own lets the later restarts see what the first run stored.
            var settings = Path.GetTempFileName();
            Cad.Start(settings);
            // Both d.txt and E.PY are left out, so only lower-case py, cs and rvb extensions are
            // listed. Titles keep their own case, as B shows.
            var dir = Folder("a.py", "B.cs", "c.rvb", "d.txt", "E.PY");
            string path(string file) => Path.Combine(dir, file);
            // With B.cs read-only, Edit on it sends no macro, but Run Script still runs it.
            File.SetAttributes(path("B.cs"), FileAttributes.ReadOnly);
            var text = Cad.Type(Open.Concat(new[] { dir, "Panels", "Pick c", "Click Run", "Pick a", "Click Run", "Click Edit",
                "Pick B", "Click Edit", "Click Run Script", "Pick a", "DoubleClick c" }).ToArray());
            Assert.Contains("  Label: " + dir, text);
            Assert.Equal(new[] { "a", "B", "c" }, Rows(text));
            // Macros are the lines starting with _-. The rvb script goes to LoadScript, py and cs
            // go to ScriptEditor, and a double-click runs the clicked row, not the selected one.
            var macros = text.Split('\n').Where(l => l.StartsWith("_-")).ToArray();
            Assert.Equal(new[] { $"_-LoadScript \"{path("c.rvb")}\"", $"_-ScriptEditor _Run \"{path("a.py")}\"", $"_-ScriptEditor _Open \"{path("a.py")}\"",
                $"_-ScriptEditor _Run \"{path("B.cs")}\"", $"_-LoadScript \"{path("c.rvb")}\"" }, macros);

            // A restart opens on the folder, first among the recent ones; a folder without scripts is not kept.
            Cad.Start(settings);
            // The last start must still open on dir, not on this folder, which holds no script.
            Cad.Type(Open.Concat(new[] { Folder("x.txt") }).ToArray());
            Cad.Start(settings);
            Assert.Contains("  Label: " + dir, Cad.Type("ScriptManager", "Show", "Panels"));
            // The recent folders are read from the ScriptManager child of the host's settings, and
            // the first entry must be dir.
            PersistentSettings.RhinoAppSettings.AddChild("ScriptManager").TryGetStringList("RecentFolders", out var recent);
            Assert.Equal(dir, recent[0]);
        }

        [Fact]
        public void SearchKeepsTitlesHoldingTheTextAndAHeaderClickFlipsTheOrder()
        {
            Cad.Start();
            var dir = Folder("MakeBox.py", "box2.cs", "Sphere.py", "a.py");
            // BOX matches box2 and MakeBox whatever their case. Rows sort ignoring case, so box2
            // comes before MakeBox.
            Assert.Equal(new[] { "box2", "MakeBox" }, Rows(Cad.Type(Open.Concat(new[] { dir, "Type BOX", "Panels" }).ToArray())));
            // A search of only spaces brings every script back.
            Assert.Equal(new[] { "a", "box2", "MakeBox", "Sphere" }, Rows(Cad.Type("Type   ", "Panels")));
            // Clicking the Script header reverses the order.
            Assert.Equal(new[] { "Sphere", "MakeBox", "box2", "a" }, Rows(Cad.Type("Click Script", "Panels")));
        }

        [Fact]
        public void TheFolderWatcherReloadsTheListForScriptFilesOnly()
        {
            Cad.Start();
            var dir = Folder("a.py");
            Cad.Type(Open.Concat(new[] { dir, "Pick a" }).ToArray());
            // Neither new file has a listed extension (LOUD.PY is upper case). After the wait the
            // list and the selection on a are unchanged.
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
            File.WriteAllText(Path.Combine(dir, "LOUD.PY"), "");
            Thread.Sleep(1500);
            Assert.Equal(new[] { "a  (selected)" }, Rows(Cad.Type("Panels")));
            // A new py file reloads the list. The loop polls up to 50 times at 100 ms, about five
            // seconds, because the reload comes some time after the write. The selection is gone
            // afterwards.
            File.WriteAllText(Path.Combine(dir, "new.py"), "");
            for (int i = 0; i < 50 && Rows(Cad.Type("Panels")).Length < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "a", "new" }, Rows(Cad.Type("Panels")));
        }

        [Fact]
        public void OpenContainingFolderShowsTheScriptInExplorer()
        {
            // Input and output are redirected so the whole command list can be written at once and
            // the printed lines read back.
            var dir = Folder("a.py");
            var start = new ProcessStartInfo("mono", "RhinoHost.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // A fresh settings file keeps this process away from other runs' settings.
            start.EnvironmentVariables["RHINO_STUB_SETTINGS"] = Path.GetTempFileName();
            using (var host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", Open.Concat(new[] { dir, "Pick a", "Click Open Containing Folder", "Exit", "" })));
                // Closing input after Exit lets the host end, so ReadToEnd returns.
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEnd();
                Assert.Contains($"Explorer: /select, \"{Path.Combine(dir, "a.py")}\"", output);
            }
        }

        [Fact]
        public void WhatPanelDescribesTheSelectedObjects()
        {
            Cad.Start();
            // Draws polyline p and box b, opens the What panel, then prints it with all, none and
            // only b selected.
            var text = Cad.Type(Line("p", 1).Concat(new[] { "Box", "0,0,0", "1,1,1", "Name b", "OpenPanel What",
                "SelAll", "Panels", "SelNone", "Panels", "SelName b", "Panels" }).ToArray());
            // Each piece after a Panel What: header is one print, in order. Skip(1) drops the text
            // before the first header.
            var shown = text.Split(new[] { "Panel What:" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Contains("Label: 2 objects selected.", shown[0]);
            Assert.Contains("| polyline curve\n    |   name: p\n", shown[0]);
            Assert.Contains("| closed polysurface\n    |   name: b\n", shown[0]);
            Assert.Contains("Label: 0 objects selected.", shown[1]);
            Assert.DoesNotContain("|", shown[1]);
            // With one object selected the label uses the singular.
            Assert.Contains("Label: 1 object selected.", shown[2]);
            Assert.DoesNotContain("polyline", shown[2]);
        }

        [Fact]
        public void LayerWalkerDrawsOnlyThePickedLayerWhileOpen()
        {
            Cad.Start();
            // Doors is created under Walls. Object d goes on Default, w on Walls and o on Doors,
            // and Default is left current.
            Cad.Type(new[] { "Layer Walls", "Layer Doors Walls" }.Concat(Line("d", 1)).Concat(new[] { "CurrentLayer Walls" }).Concat(Line("w", 2))
                .Concat(new[] { "CurrentLayer Doors" }).Concat(Line("o", 3)).Concat(new[] { "CurrentLayer Default" }).ToArray());
            Assert.Contains("  Tree:\n    Default  (selected)\n    Walls\n      Doors\n", Cad.Type("LayerWalker", "Panels"));
            // Opening the walker selects the current layer and draws only its objects.
            Assert.Equal(new[] { "d" }, Drawn());
            Cad.Type("Pick Doors");
            // Picking Doors draws only o, not w on the parent layer.
            Assert.Equal(new[] { "o" }, Drawn());
            Cad.Type("Close");
            // Closing the walker draws every object again.
            Assert.Equal(new[] { "d", "w", "o" }, Drawn());
        }

        [Fact]
        public void ABlockInstanceIsDrawnWhenAnyObjectNestedInItIsOnTheLayer()
        {
            Cad.Start();
            // Door is on Doors, while frame and wall are on Default. Block inner holds door, outer
            // holds inner and frame, and plain holds wall, so the only top-level objects are the
            // outer and plain instances.
            Cad.Type(new[] { "Layer Doors", "CurrentLayer Doors" }.Concat(Line("door", 1)).Concat(new[] { "CurrentLayer Default" })
                .Concat(Line("frame", 2)).Concat(Line("wall", 3)).Concat(new[] { "SelName door", "Block inner", "SelName inner",
                "SelName frame", "Block outer", "SelName wall", "Block plain", "LayerWalker" }).ToArray());
            // With Default current, both instances hold something on Default and are drawn.
            Assert.Equal(new[] { "outer", "plain" }, Drawn());
            Cad.Type("Pick Doors");
            // On Doors, outer is drawn through door, nested two levels down, while plain, which
            // holds only wall, is not.
            Assert.Equal(new[] { "outer" }, Drawn());
            Cad.Type("Close");
        }
    }
}
