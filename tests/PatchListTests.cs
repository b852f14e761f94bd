using System.IO;
using Xunit;
using static Patcher.Tests.PatcherRun;

namespace Patcher.Tests
{
    public class PatchListTests
    {
        [Fact]
        public void AppliesEveryPatchTypeAndRecordsTheLastNumber()
        {
            NewGame();
            formPatcher patcher = NewPatcher();
            PatchClient(patcher);
            Assert.Equal(Patched, Status(patcher));
            // The highest applied patch number is what gets recorded.
            Assert.Equal(5, PatchNumber());
            Assert.Equal(File.ReadAllText(Path.Combine(Server, "data.ini")), File.ReadAllText("data.ini"));
            Assert.False(File.Exists("old.txt"));
            Assert.Equal(@"data\texture\new.txt=new texture" + "\n", string.Join(" ", GRFTests.Entries("reborn.grf")));
            Assert.True(patcher.Controls["btnStart"].Enabled && patcher.Controls["btnReplay"].Enabled);
        }

        [Fact]
        public void FallsBackWhenRootFails()
        {
            NewGame();
            formPatcher patcher = NewPatcher();
            // Nothing listens on port 1, so the connection fails. The patcher must then switch to
            // Url and keep it as root.
            patcher.root = patcher.wc.BaseAddress = "http://127.0.0.1:1/";
            PatchClient(patcher);
            Assert.Equal(Patched, Status(patcher));
            Assert.Equal(Url, patcher.root);
        }

        [Fact]
        public void SkipsPatchesAtOrBelowTheRecordedNumber()
        {
            NewGame();
            // Bytes 0 to 3 hold patch number 3. Byte 7 is the registry setting, set to HKCU.
            File.WriteAllBytes("rebpatch.inf", new byte[] { 3, 0, 0, 0, 0, 0, 0, 1, 0, 0 });
            PatchClient(NewPatcher());
            Assert.Equal(5, PatchNumber());
            Assert.True(File.Exists("old.txt"));
            Assert.False(File.Exists("data.ini"));
            // Patching rewrites only the number; the settings bytes survive.
            Assert.Equal(1, File.ReadAllBytes("rebpatch.inf")[7]);
        }

        [Fact]
        public void RejectsABadDefinitionWithItsLine()
        {
            NewGame();
            File.WriteAllText(Path.Combine(Server, "patch2.xml"), "<patch_definition version=\"2.21\">\n<patch number=\"1\" type=\"text\" />\n<patch number=\"2\" type=\"rewrite\" file=\"data.ini\" />\n</patch_definition>");
            formPatcher patcher = NewPatcher();
            PatchClient(patcher);
            Assert.StartsWith("Objevil se problém", Status(patcher));
            Assert.Contains("Chybná definice patche. Řádek: 3", Log());
            Assert.Contains("Chybná definice patche. Řádek: 3", System.Windows.Forms.Clipboard.GetText());
            // The whole definition is rejected before anything is applied, so the number stays at
            // 0.
            Assert.Equal(0, PatchNumber());
        }

        [Fact]
        public void RefusesToPatchWhileRebornGrfIsOpen()
        {
            NewGame();
            // Holding reborn.grf with FileShare.None stands for a running game.
            using (new FileStream("reborn.grf", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                PatchClient(NewPatcher());
            }
            Assert.Contains("Máš spuštěný Reborn!", Log());
            Assert.Equal(0, PatchNumber());
        }
    }
}
