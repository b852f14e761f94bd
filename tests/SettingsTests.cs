/*
 * Tests that drive the settings window on a fresh game folder. Each test ticks radio buttons by
 * control name and clicks save, then checks three things: the bytes written to rebpatch.inf, byte
 * sequences searched in reexe.exe and setup.exe, and the status text. Save and Bytes are the
 * shared helpers for these steps.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static Patcher.Tests.PatcherRun;

namespace Patcher.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavesTheSettingsAndPatchesTheGame()
        {
            NewGame();
            // The file starts as the four bytes of the integer 5. The expected ten bytes keep
            // those four first and append six settings bytes.
            File.WriteAllBytes("rebpatch.inf", BitConverter.GetBytes(5));
            formPatcher patcher = NewPatcher();
            byte[] settings = new byte[6];
            Save(new formSettings(patcher, settings), "rbEffGW", "rbHkcu", "rbAntishakeOn");
            Assert.Equal(new byte[] { 5, 0, 0, 0, 2, 0, 0, 1, 1, 0 }, File.ReadAllBytes("rebpatch.inf"));
            Assert.Contains("C2-0C-00-90-D9-59-04", Bytes("reexe.exe"));
            Assert.Contains("68-01-00-00-80", Bytes("reexe.exe"));
            Assert.Contains("68-01-00-00-80", Bytes("setup.exe"));
            Assert.Equal("Nastavení bylo uloženo.", Status(patcher));
            // A fresh window built on the same patcher and array shows rbHkcu checked, so the
            // saved choice carries over to it.
            Assert.True(((RadioButton) new formSettings(patcher, settings).Controls.Find("rbHkcu", true)[0]).Checked);
        }

        [Fact]
        public void SwitchesTheRegistryRootBackToHklm()
        {
            NewGame();
            formPatcher patcher = NewPatcher();
            Save(new formSettings(patcher, new byte[6]), "rbHkcu");
            // The second save starts from settings whose fourth byte is 1. After it, the file is
            // ten zero bytes.
            Save(new formSettings(patcher, new byte[] { 0, 0, 0, 1, 0, 0 }), "rbHklm");
            Assert.Contains("68-02-00-00-80", Bytes("reexe.exe"));
            Assert.Contains("68-02-00-00-80", Bytes("setup.exe"));
            Assert.Equal(new byte[10], File.ReadAllBytes("rebpatch.inf"));
        }

        [Fact]
        public void ARewrittenGameClientGetsTheSettingsAgain()
        {
            NewGame();
            File.WriteAllBytes("rebpatch.inf", new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 0 });
            // These copies of the game files are taken before any settings are saved. The rewrite
            // patches in patch2.xml bring them back, so the checks below show the settings from
            // rebpatch.inf being applied again.
            File.Copy("reexe.exe", Path.Combine(Server, "reexe.exe"));
            File.Copy("setup.exe", Path.Combine(Server, "setup.exe"));
            File.WriteAllText(Path.Combine(Server, "patch2.xml"), "<patch_definition version=\"2.21\"><patch number=\"1\" type=\"rewrite\" patch_file=\"reexe.exe\" file=\"reexe.exe\" /><patch number=\"2\" type=\"rewrite\" patch_file=\"setup.exe\" file=\"setup.exe\" /></patch_definition>");
            PatchClient(NewPatcher());
            Assert.Equal(2, PatchNumber());
            Assert.Contains("C2-0C-00-90-D9-59-04", Bytes("reexe.exe"));
            Assert.Contains("68-01-00-00-80", Bytes("reexe.exe"));
            Assert.Contains("68-01-00-00-80", Bytes("setup.exe"));
        }

        private static void Save(formSettings window, params string[] choices)
        {
            window.Show();
            // The radio buttons are searched recursively through nested containers, while btnSave
            // is looked up only among the window's direct controls.
            foreach (string choice in choices)
            {
                ((RadioButton) window.Controls.Find(choice, true)[0]).Checked = true;
            }
            ((Button) window.Controls["btnSave"]).PerformClick();
            window.Close();
        }

        private static string Bytes(string file)
        {
            // The hyphenated hex lets Contains match a run of consecutive bytes.
            return BitConverter.ToString(File.ReadAllBytes(file));
        }
    }
}
