/*
 * Tests the garage script's start-up. Each test builds a GameSession, which prepares a game
 * folder, lets the test edit its data files before anything loads, sends the console to a buffer
 * and starts the host on that folder. Play feeds command lines to the host and returns only what
 * they printed, while Transcript also holds what start-up printed. Disposing restores the console,
 * so a session must end before the next begins. A session given an earlier session's folder sees
 * the files that session saved.
 */
using System;
using System.IO;
using GTA;
using GTA.Native;
using Xunit;

// The game stand-in keeps one world and the examples write to the console: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garage.Tests
{
    /// <summary>Plays the game through examples/GameHost's own input lines, in a fresh game folder, and keeps the transcript.</summary>
    sealed class GameSession : IDisposable
    {
        /// <summary>
        /// Collects everything the host prints once the constructor redirects the console. It is
        /// never cleared, so Play works with offsets into it.
        /// </summary>
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// The writer in place before the session, put back by Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;

        /// <summary>
        /// The order matters. The folder is prepared first, so prepare can edit its fresh files.
        /// The console is redirected after prepare but before Start, so a script that fails to
        /// start is reported in Transcript.
        /// </summary>
        public GameSession(string folder = null, Action<GameSession> prepare = null)
        {
            // A null folder gets a new temporary directory named with a 32-digit GUID, so sessions
            // share files only when a folder is passed in.
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "GameTest-" + Guid.NewGuid().ToString("N"));
            GameHost.Program.PrepareGameFolder(Folder);
            prepare?.Invoke(this);
            Console.SetOut(output);
            GameHost.Program.Start(Folder);
        }

        public string Folder { get; }
        public string Transcript => output.ToString();
        public string DataFile(string name) => Path.Combine(Folder, "scripts", "Garages&Dealerships", name);
        public string Read(string name) => File.ReadAllText(DataFile(name));
        /// <summary>
        /// Replaces every occurrence. If from is absent, the file is written back unchanged and no
        /// error is raised.
        /// </summary>
        public void Edit(string name, string from, string to) => File.WriteAllText(DataFile(name), Read(name).Replace(from, to));

        /// <summary>Plays the lines and returns what they printed.</summary>
        public string Play(params string[] lines)
        {
            // Marks where the buffer ends before the lines run. For example, if 120 characters are
            // already buffered, only the text from index 120 on is returned.
            int start = output.GetStringBuilder().Length;
            // Lines run in order, and each sees the world the earlier ones left.
            foreach (string line in lines) GameHost.Program.Execute(line);
            return output.ToString().Substring(start);
        }

        public void Dispose()
        {
            ScriptHost.Stop();
            Console.SetOut(console);
        }
    }

    public class GameStartTests
    {
        [Fact]
        public void FirstFrameLoadsTheGarageScriptAndMakesTheBlips()
        {
            using (var game = new GameSession())
            {
                // Before the first tick nothing has been notified, because the load message and
                // the blips come from the first frame.
                Assert.DoesNotContain("Notification", game.Transcript);
                string text = game.Play("tick", "status");
                Assert.Contains("Notification: ~g~Loaded ~y~Garages & Dealerships", text);
                Assert.Contains("Blip: Premium Deluxe Motors (sprite 375, Green)", text);
                Assert.Contains("Blip: Stolen Vehicle Services (sprite 523, Red)", text);
                Assert.Contains("Blip: Downtown Motors", text);
                Assert.Contains("Blip: Harbor Autos", text);
                Assert.Contains("Blip: Alta Street Garage (sprite 50, Franklin)", text);
                Assert.Contains("Blip: Docks Warehouse (sprite 369, White)", text);
                // The constructor patched the mansion terrain.
                Assert.True(Function.Call<bool>(Hash.IS_IPL_ACTIVE, "hei_ch1_09_mansion_generic"));
                Assert.True(Function.Call<bool>(Hash.IS_IPL_ACTIVE, "hei_ch1_06e_mansion_original"));
                Assert.True(Function.Call<bool>(Hash.IS_IPL_ACTIVE, "apa_ch2_04_mansion_grass"));
            }
        }

        [Fact]
        public void AnEmptySettingKeepsItsDefaultAndOneThatDoesNotParseStopsTheScript()
        {
            // The value is emptied. The menu still shows 3 minutes, so 180 seconds is kept.
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "CleaningTime=180", "CleaningTime=")))
                Assert.Contains("3 minutes", game.Play("tick", "key F7", "accept", "accept"));
            using (var game = new GameSession(prepare: g => g.Edit("Settings.ini", "ShowGarageBlips=True", "ShowGarageBlips=maybe")))
            {
                // A boolean setting that reads maybe makes Garage.Main fail to start, so later F7
                // presses open nothing.
                Assert.Contains("Script Garage.Main failed to start: FormatException", game.Transcript);
                Assert.DoesNotContain("Notification", game.Play("tick", "key F7"));
            }
        }

        [Fact]
        public void OptionsAreSavedAtOnceAndReadBackAtTheNextStart()
        {
            string folder;
            using (var game = new GameSession())
            {
                folder = game.Folder;
                // Settings > General > Dealership Blips off
                string text = game.Play("tick", "key F7", "accept", "accept", "accept", "status");
                Assert.DoesNotContain("Blip: Downtown Motors", text);
                Assert.Contains("ShowDealerBlips=False", game.Read("Settings.ini"));
                // This accept turns the blips back on. The first accept on the next line turns
                // them off again, and that is the state the restart expects.
                Assert.Contains("Blip: Downtown Motors", game.Play("accept", "status"));
                game.Play("accept", "back", "down", "down", "accept", "down", "right");   // Dealerships > Restock Time 7:00
                Assert.Contains("RestockTime=7", game.Read("Settings.ini"));
            }
            // Restarting on the same folder reads the saved Settings.ini: dealer blips are off,
            // garage blips show and the restock time is 7:00 AM.
            using (var game = new GameSession(folder))
            {
                string text = game.Play("tick", "status");
                Assert.DoesNotContain("Blip: Downtown Motors", text);
                Assert.Contains("Blip: Alta Street Garage", text);
                Assert.Contains("7:00 AM", game.Play("key F7", "accept", "down", "down", "accept"));
            }
        }
    }
}
