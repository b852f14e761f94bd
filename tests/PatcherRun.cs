using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Patcher.Tests
{
    // Test helpers: a game folder and the patch server's folder laid anew from stubs/ for each test, the stand-in
    // patch server (python3 -m http.server), the patcher in this process or started as a program on the X display,
    // and xdotool answering its dialogs as a user would.
    public static class PatcherRun
    {
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        private static readonly string Folders = Path.Combine(Path.GetTempPath(), "patcher-tests");
        public static readonly string Server;
        public static readonly string Url;
        private static readonly Process server;
        private static readonly List<Process> started = new List<Process>();
        public const string Patched = "Reborn byl úspěšně opatchován. Můžeš spustit hru.";

        static PatcherRun()
        {
            if (Directory.Exists(Folders))
            {
                Directory.Delete(Folders, true);
            }
            // This process connects to the X server before the tests start programs: among their connections the
            // server sometimes turns a new one away, and Windows Forms would then fail for the whole run.
            new Control().Dispose();
            Server = NewFolder();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            // The server ends when this process does and its standard input closes; the field keeps that input open.
            string python = "python3 -m http.server " + port + " --bind 127.0.0.1 --directory " + Server;
            server = Process.Start(new ProcessStartInfo("sh", "-c \"" + python + " & read line; kill $!\"") { UseShellExecute = false, RedirectStandardInput = true });
            WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        // Lays out a new game folder and the server's folder from stubs/ and makes the game folder current.
        public static string NewGame()
        {
            foreach (string file in Directory.GetFiles(Server, "*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
            Copy(Path.Combine(Stubs, "server"), Server);
            string game = NewFolder();
            Copy(Path.Combine(Stubs, "game"), game);
            Directory.SetCurrentDirectory(game);
            return game;
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Folders, Guid.NewGuid().ToString())).FullName;
        }

        public static formPatcher NewPatcher()
        {
            formPatcher patcher = new formPatcher();
            patcher.root = patcher.fallback = patcher.wc.BaseAddress = Url;
            // Its window exists, as when the program runs it: the patch thread hands work to it.
            IntPtr window = patcher.Handle;
            return patcher;
        }

        public static string Status(formPatcher patcher)
        {
            return ((StatusStrip) patcher.Controls["statusBar"]).Items["lblStatus"].Text;
        }

        public static void PatchClient(formPatcher patcher)
        {
            Answer("zvukov");
            patcher.PatchClient();
            StopAll();
        }

        // Clicks OK in the dialog whose title matches once it shows, and again until it is gone. The wait holds one
        // connection to the X server (60 s at a time): a flood of short connections makes the server turn some away,
        // a starting program among them, so the wait is tried again when turned away, and the dialog is looked for
        // twice before it counts as gone.
        public static Process Answer(string title)
        {
            string dialog = " --onlyvisible --name " + title;
            string click = "xdotool search" + dialog + " search --onlyvisible --name ^OK$ mousemove --window %1 5 5 click 1";
            return Start("sh", "-c \"until timeout 60 xdotool search --sync" + dialog + "; do sleep 0.5; done; while xdotool search" + dialog + " || xdotool search" + dialog + "; do " + click + "; sleep 0.3; done\"");
        }

        // Starts Patcher.exe from the game folder, set to the stand-in server, as the README's start command does.
        public static Process Program(string game)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith("Patcher.exe")))
            {
                File.Copy(file, Path.Combine(game, Path.GetFileName(file)), true);
            }
            string config = Path.Combine(game, "Patcher.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8000/", Url));
            return Start("mono", Path.Combine(game, "Patcher.exe"));
        }

        public static int Xdo(string args)
        {
            Process xdotool = Start("xdotool", args);
            xdotool.WaitForExit();
            return xdotool.ExitCode;
        }

        public static int PatchNumber()
        {
            return File.Exists("rebpatch.inf") && new FileInfo("rebpatch.inf").Length >= 4 ? BitConverter.ToInt32(File.ReadAllBytes("rebpatch.inf"), 0) : 0;
        }

        public static string Log()
        {
            return File.Exists("Reborn.log") ? File.ReadAllText("Reborn.log") : "";
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        // Ends every program that the test started.
        public static void StopAll()
        {
            foreach (Process process in started)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (InvalidOperationException)
                {
                }
            }
            started.Clear();
            // Lets the X server finish with their connections: a program connecting meanwhile may be turned away.
            Thread.Sleep(500);
        }

        private static Process Start(string file, string args)
        {
            Process process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            started.Add(process);
            return process;
        }

        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
        }
    }
}
