using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using static Patcher.Tests.PatcherRun;

namespace Patcher.Tests
{
    // The patcher run as a program in a game folder, driven through its window.
    public class StartTests : IDisposable
    {
        // Stand-in updater: the self-update test serves this test program as update/Updater.exe; started, it says so.
        public static void Main()
        {
            File.WriteAllText("Updater.started", "");
        }

        public void Dispose()
        {
            StopAll();
        }

        [Fact]
        public void StartChecksTheGameFolderAndPatches()
        {
            string game = NewGame();
            File.WriteAllText("Updater.exe", "left over");
            Program(game);
            Answer("zvukov");
            WaitFor(() => PatchNumber() == 5);
            Assert.Equal(0, Xdo("search --onlyvisible --name \"^Reborn Patcher 2.21 \""));
            Assert.True(Directory.Exists("data"));
            Assert.False(File.Exists("Updater.exe"));
        }

        [Fact]
        public void StartReportsAMissingGameFile()
        {
            string game = NewGame();
            File.Delete("reexe.exe");
            Program(game);
            WaitFor(() => Log().Contains("Chybí ti soubor reexe.exe."));
        }

        [Fact]
        public void NewerVersionDownloadsAndStartsTheUpdater()
        {
            string game = NewGame();
            File.WriteAllText(Path.Combine(Server, "patch2.xml"), "<patch_definition version=\"2.22\" />");
            Directory.CreateDirectory(Path.Combine(Server, "update"));
            File.Copy(typeof(StartTests).Assembly.Location, Path.Combine(Server, "update", "Updater.exe"));
            Program(game);
            Answer("zvukov");
            Answer("Aktualizace");
            WaitFor(() => File.Exists("Updater.started"));
        }

        [Fact]
        public void StartAndReplayStartTheGameEscAndCloseEndThePatcher()
        {
            Assert.Equal("reexe.exe \n", Run("mousemove --window %1 82 394 click 1"));
            Assert.Equal("reexe.exe -Replay\n", Run("mousemove --window %1 234 394 click 1"));
            Assert.Equal("", Run("windowfocus %1 key --window %1 Escape"));
            Assert.Equal("", Run("mousemove --window %1 558 394 click 1"));
        }

        // Runs the patcher on an up-to-date game and, once the sound card warning is answered, repeats the action
        // in its window until it ends; returns what the game client stand-in recorded.
        private static string Run(string action)
        {
            string game = NewGame();
            File.WriteAllBytes("rebpatch.inf", BitConverter.GetBytes(5));
            Process patcher = Program(game);
            Answer("zvukov").WaitForExit(10000);
            // Lets the patch thread end, as it has long before a user's click.
            Thread.Sleep(1000);
            WaitFor(() => patcher.HasExited || (Xdo("search --onlyvisible --name \"^Reborn Patcher\" " + action) == 0 && patcher.WaitForExit(500)));
            StopAll();
            return File.Exists("reexe.log") ? File.ReadAllText("reexe.log") : "";
        }
    }
}
