namespace Patcher
{
    using System;
    using System.IO;
    using System.Text;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

    /// <summary>
    /// Reads and writes the archive header and the deflated file table. Both the table offset and
    /// each entry offset count from the end of the HEADER_SIZE-byte header.
    /// </summary>
    public class GRF
    {
        public const int HEADER_SIZE = 0x2e;
        public const uint GRF_VERSION = 0x200;
        private const string SIGNATURE = "Master of Magic\0";

        public static GRFFileTable GetFileTable(string filename)
        {
            GRFFileTable table = new GRFFileTable();
            BinaryReader reader = null;
            try
            {
                reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
                // Header layout: 16-byte signature, 14 skipped bytes, then four uint32 values at
                // 0x1e (table offset), 0x22 (seed), 0x26 (count + seed + 7) and 0x2a (version).
                byte[] signature = reader.ReadBytes(0x10);
                reader.ReadBytes(14);
                table.offset = reader.ReadUInt32();
                uint seed = reader.ReadUInt32();
                // MakeFileHeader leaves the seed zero, so 3 entries are stored as 10 and read back
                // as 10 - 0 - 7 = 3.
                int count = (int) ((reader.ReadUInt32() - seed) - 7);
                uint version = reader.ReadUInt32();
                // The header is read in full before the signature is checked, so a file too short
                // for a header ends up as errcode 1, not 2.
                if (Encoding.ASCII.GetString(signature) != SIGNATURE)
                {
                    table.errcode = 2;
                    table.errtext = "Soubor '" + filename + "' není GRF archiv.";
                    return table;
                }
                if (version != GRF_VERSION)
                {
                    table.errcode = 3;
                    table.errtext = "GRF archiv '" + filename + "' má nepodporovanou verzi 0x" + version.ToString("x") + ".";
                    return table;
                }
                // The table block holds an int32 compressed size, an int32 inflated size, then the
                // deflated entries.
                reader.BaseStream.Seek((long) (HEADER_SIZE + table.offset), SeekOrigin.Begin);
                int compsize = reader.ReadInt32();
                byte[] data = new byte[reader.ReadInt32()];
                // If the data inflates to fewer bytes than the stored size, ReadFully throws, and
                // this is reported as errcode 1.
                StreamUtils.ReadFully(new InflaterInputStream(new MemoryStream(reader.ReadBytes(compsize))), data);
                BinaryReader entries = new BinaryReader(new MemoryStream(data));
                table.fileinfo = new GRFFileInfo[count];
                for (int i = 0; i < count; i++)
                {
                    MemoryStream name = new MemoryStream();
                    byte b;
                    // Names end at the first zero byte and are kept as raw bytes, with no
                    // decoding.
                    while ((b = entries.ReadByte()) != 0)
                    {
                        name.WriteByte(b);
                    }
                    table.fileinfo[i].filename = name.ToArray();
                    table.fileinfo[i].compsize = entries.ReadInt32();
                    table.fileinfo[i].complen = entries.ReadInt32();
                    table.fileinfo[i].realsize = entries.ReadInt32();
                    table.fileinfo[i].flags = entries.ReadByte();
                    table.fileinfo[i].offset = entries.ReadUInt32();
                }
            }
            catch (Exception exception)
            {
                // On this path fileinfo may be null or only partly filled, so callers must check
                // errcode first.
                table.errcode = 1;
                table.errtext = "Nelze načíst tabulku souborů z GRF archivu '" + filename + "' (" + exception.Message + ").";
            }
            finally
            {
                // The reader is closed on every path, including the early returns above, so the
                // archive is never left open.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return table;
        }

        public static byte[] MakeFileTable(GRFFileTable table)
        {
            MemoryStream entries = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(entries);
            foreach (GRFFileInfo info in table.fileinfo)
            {
                // Write(byte[]) adds no length prefix. A name containing a zero byte would be cut
                // short when read back.
                writer.Write(info.filename);
                writer.Write((byte) 0);
                writer.Write(info.compsize);
                writer.Write(info.complen);
                writer.Write(info.realsize);
                writer.Write(info.flags);
                writer.Write(info.offset);
            }
            MemoryStream compressed = new MemoryStream();
            DeflaterOutputStream deflater = new DeflaterOutputStream(compressed);
            // Close must finish the deflate data without closing the target stream, because its
            // Length is read below.
            deflater.IsStreamOwner = false;
            entries.WriteTo(deflater);
            // The final deflate block is written only on Close, so both lengths must be taken
            // after this call.
            deflater.Close();
            MemoryStream output = new MemoryStream();
            writer = new BinaryWriter(output);
            writer.Write((int) compressed.Length);
            writer.Write((int) entries.Length);
            compressed.WriteTo(output);
            return output.ToArray();
        }

        /// <summary>
        /// Bytes 0x10 to 0x1d and the seed at 0x22 stay zero. GetFileTable subtracts the matching 7
        /// from the count.
        /// </summary>
        public static byte[] MakeFileHeader(int offset, int count)
        {
            byte[] header = new byte[HEADER_SIZE];
            Encoding.ASCII.GetBytes(SIGNATURE).CopyTo(header, 0);
            BitConverter.GetBytes(offset).CopyTo(header, 0x1e);
            BitConverter.GetBytes(count + 7).CopyTo(header, 0x26);
            BitConverter.GetBytes(GRF_VERSION).CopyTo(header, 0x2a);
            return header;
        }
    }
}
