using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Xunit;
using static Patcher.Tests.PatcherRun;

namespace Patcher.Tests
{
    /// <summary>
    /// Each test starts from a fresh game directory made by NewGame.
    /// </summary>
    public class GRFTests
    {
        [Fact]
        public void PatchReplacesSameNamedEntriesAndKeepsTheRest()
        {
            NewGame();
            Make("reborn.grf", "a.txt", "kept a", "b.txt", "old b", "c.txt", "kept c");
            Make("patch.grf", "b.txt", "new b", "d.txt", "new d");
            Assert.Equal(0, NewPatcher().PatchFile("patch.grf", "reborn.grf"));
            // Entries named in the patch are dropped and the patch entries are appended after the
            // kept ones, in patch order.
            Assert.Equal("a.txt=kept a c.txt=kept c b.txt=new b d.txt=new d", string.Join(" ", Entries("reborn.grf")));
        }

        [Fact]
        public void RemoveDropsEveryEntryContainingTheText()
        {
            NewGame();
            Make("reborn.grf", @"data\old\a.txt", "a", @"data\keep.txt", "kept", @"data\old\b.txt", "b");
            // Matching is by containment: every name that contains the text is removed, not only
            // names that start with it.
            Assert.Equal(0, NewPatcher().RemoveFileDirectory("reborn.grf", @"data\old\"));
            Assert.Equal(@"data\keep.txt=kept", string.Join(" ", Entries("reborn.grf")));
        }

        [Fact]
        public void NewerCustomGrfIsMergedIntoRebornGrf()
        {
            NewGame();
            Make("reborn.grf", "a.txt", "kept a");
            // Dating reborn.grf one hour back makes custom.grf the newer file, which is what
            // triggers the merge.
            File.SetLastWriteTime("reborn.grf", DateTime.Now.AddHours(-1));
            Make("custom.grf", "mine.txt", "custom");
            NewPatcher().CustomPatche();
            Assert.Equal("a.txt=kept a mine.txt=custom", string.Join(" ", Entries("reborn.grf")));
        }

        [Fact]
        public void DamagedArchiveIsReportedAndLeftAlone()
        {
            NewGame();
            Make("reborn.grf", "a.txt", "a");
            byte[] damaged = File.ReadAllBytes("reborn.grf");
            // Offset + 8 skips the two int32 sizes and lands on the first deflated byte of the
            // table. Zeroing it makes inflating fail.
            damaged[GRF.HEADER_SIZE + BitConverter.ToInt32(damaged, 0x1e) + 8] = 0;
            File.WriteAllBytes("reborn.grf", damaged);
            Make("patch.grf", "b.txt", "b");
            // PatchFile returns 0 on success and 1 when the archive could not be merged.
            Assert.Equal(1, NewPatcher().PatchFile("patch.grf", "reborn.grf"));
            Assert.Contains("Nelze načíst tabulku souborů z GRF archivu 'reborn.grf'", Log());
            // A merge or a removal that fails leaves its patch unrecorded, to be tried again.
            File.WriteAllBytes("rebpatch.inf", BitConverter.GetBytes(3));
            PatchClient(NewPatcher());
            Assert.Equal(3, PatchNumber());
            File.WriteAllBytes("rebpatch.inf", BitConverter.GetBytes(4));
            PatchClient(NewPatcher());
            Assert.Equal(4, PatchNumber());
            // A custom.grf that can't be merged isn't marked as merged.
            File.SetLastWriteTime("reborn.grf", DateTime.Now.AddHours(-1));
            Make("custom.grf", "mine.txt", "custom");
            DateTime written = File.GetLastWriteTime("custom.grf");
            Assert.Throws<Exception>(() => NewPatcher().CustomPatche());
            // The write time and the archive bytes are both unchanged, so nothing was partly
            // merged.
            Assert.Equal(written, File.GetLastWriteTime("custom.grf"));
            Assert.Equal(damaged, File.ReadAllBytes("reborn.grf"));
        }

        [Fact]
        public void AFailedPatchDownloadIsNotMerged()
        {
            NewGame();
            // With the server copy gone, only a stale local patch.grf is left. It must not be
            // merged.
            File.Delete(Path.Combine(Server, "patch.grf"));
            Make(@"RebornPatch\patch.grf", "stale.txt", "left from an earlier run");
            PatchClient(NewPatcher());
            Assert.Contains("Chyba při stahování souboru 'patch.grf'", Log());
            // The number stays at 3, so the patch whose download failed is not recorded.
            Assert.Equal(3, PatchNumber());
            Assert.Empty(Entries("reborn.grf"));
        }

        // Writes an archive of the given names and contents, each entry's data deflated.
        public static void Make(string path, params string[] namesAndContents)
        {
            MemoryStream archive = new MemoryStream();
            // Space for the header is reserved first. The real header is written last, once the
            // table offset is known.
            archive.Write(new byte[GRF.HEADER_SIZE], 0, GRF.HEADER_SIZE);
            GRFFileTable table = new GRFFileTable();
            table.fileinfo = new GRFFileInfo[namesAndContents.Length / 2];
            for (int i = 0; i < table.fileinfo.Length; i++)
            {
                byte[] content = Encoding.ASCII.GetBytes(namesAndContents[(2 * i) + 1]);
                MemoryStream data = new MemoryStream();
                using (DeflaterOutputStream deflater = new DeflaterOutputStream(data))
                {
                    deflater.Write(content, 0, content.Length);
                }
                byte[] compressed = data.ToArray();
                table.fileinfo[i].filename = Encoding.ASCII.GetBytes(namesAndContents[2 * i]);
                // Entries are read back using compsize bytes, so both sizes are set to the
                // deflated length.
                table.fileinfo[i].compsize = table.fileinfo[i].complen = compressed.Length;
                table.fileinfo[i].realsize = content.Length;
                table.fileinfo[i].flags = 1;
                // Offsets are relative to the end of the header, as GetFileTable expects.
                table.fileinfo[i].offset = (uint) archive.Position - GRF.HEADER_SIZE;
                archive.Write(compressed, 0, compressed.Length);
            }
            table.offset = (uint) archive.Position - GRF.HEADER_SIZE;
            byte[] fileTable = GRF.MakeFileTable(table);
            archive.Write(fileTable, 0, fileTable.Length);
            archive.Position = 0;
            archive.Write(GRF.MakeFileHeader((int) table.offset, table.fileinfo.Length), 0, GRF.HEADER_SIZE);
            File.WriteAllBytes(path, archive.ToArray());
        }

        // Reads an archive back through GRF.GetFileTable: each entry's name and inflated content, in table order.
        public static List<string> Entries(string path)
        {
            GRFFileTable table = GRF.GetFileTable(path);
            // A null errtext means GetFileTable read the table without error.
            Assert.Null(table.errtext);
            byte[] archive = File.ReadAllBytes(path);
            List<string> entries = new List<string>();
            foreach (GRFFileInfo info in table.fileinfo)
            {
                // Each entry is inflated from a window of compsize bytes that starts after the
                // header.
                Stream data = new InflaterInputStream(new MemoryStream(archive, GRF.HEADER_SIZE + (int) info.offset, info.compsize));
                entries.Add(Encoding.ASCII.GetString(info.filename) + "=" + new StreamReader(data).ReadToEnd());
            }
            return entries;
        }
    }
}
