/*
 * Reads and writes a .lnk file directly with BinaryReader and BinaryWriter, following the shell
 * link binary layout. The constructor loads an existing file into Path, IconPath and WindowStyle.
 * Callers then change those properties and call Save, which rebuilds the whole file from them.
 * Load reads only the header flags and show command, the local base path from the link info block
 * and the icon location string; it steps over the ID list and the other strings. Save writes a
 * header, a link info block for a local path and an optional icon location, so nothing else a
 * loaded file held is written back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace BelraTec.MainUI
{
    /// <summary>
    /// A shell shortcut (.lnk) file. The file is read and written in the shell link format itself:
    /// the header, a link info block with the target's local path, and the icon location string.
    /// </summary>
    public class ShellShortcut : IDisposable
    {
        /// <summary>
        /// LinkFlags bits of the header. Load tests them to learn which optional parts follow the
        /// header, and Save sets the ones matching what it writes.
        /// </summary>
        private const uint HasLinkTargetIDList = 0x01;
        private const uint HasLinkInfo = 0x02;
        private const uint HasIconLocation = 0x40;
        private const uint IsUnicode = 0x80;
        /// <summary>
        /// Show command values stored at header offset 0x3C, mapped to and from WindowStyle.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWMINNOACTIVE = 7;
        /// <summary>
        /// Class id written into bytes 4 to 19 of every saved header, right after the header size.
        /// </summary>
        private static readonly Guid s_linkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        private string m_strLinkPath;

        public string Path { get; set; }
        public string IconPath { get; set; }
        public ProcessWindowStyle WindowStyle { get; set; }

        /// <summary>
        /// Opens the shortcut at linkPath; an existing file is read, otherwise Save creates it.
        /// </summary>
        public ShellShortcut(string linkPath)
        {
            // These defaults remain for a new file. They also remain for any part a loaded file
            // lacks; for example, without an icon location IconPath stays empty.
            m_strLinkPath = linkPath;
            Path = string.Empty;
            IconPath = string.Empty;
            WindowStyle = ProcessWindowStyle.Normal;
            if (File.Exists(linkPath))
            {
                Load();
            }
        }

        private void Load()
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(m_strLinkPath)))
            {
                // Offset 0x14 is the LinkFlags field: 4 bytes of header size plus the 16-byte
                // class id.
                reader.BaseStream.Seek(0x14, SeekOrigin.Begin);
                uint flags = reader.ReadUInt32();
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                int showCommand = reader.ReadInt32();
                // Only 3 and 7 are recognized; any other show command loads as Normal.
                WindowStyle = (showCommand == SW_SHOWMAXIMIZED) ? ProcessWindowStyle.Maximized :
                              (showCommand == SW_SHOWMINNOACTIVE) ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal;
                // 0x4C is the header length. Everything after it is optional and present only as
                // the flags say.
                reader.BaseStream.Seek(0x4C, SeekOrigin.Begin);
                if ((flags & HasLinkTargetIDList) != 0)
                {
                    // The ID list starts with its own 16-bit size, so skipping that many bytes
                    // lands on the next part.
                    reader.BaseStream.Seek(reader.ReadUInt16(), SeekOrigin.Current);
                }
                if ((flags & HasLinkInfo) != 0)
                {
                    // Offsets inside the link info block count from its first byte, so its start
                    // is kept for the seeks below.
                    long start = reader.BaseStream.Position;
                    uint size = reader.ReadUInt32();
                    uint headerSize = reader.ReadUInt32();
                    uint infoFlags = reader.ReadUInt32();
                    reader.ReadUInt32();
                    uint localBasePathOffset = reader.ReadUInt32();
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    // A header of 0x24 bytes or more carries the Unicode path offset. With a
                    // shorter header, 0 makes the ANSI path be read.
                    uint localBasePathOffsetUnicode = (headerSize >= 0x24) ? reader.ReadUInt32() : 0;
                    // Bit 1 of the link info flags means a volume id and local base path are
                    // present. Without it, Path keeps its current value.
                    if ((infoFlags & 1) != 0)
                    {
                        bool bUnicode = (localBasePathOffsetUnicode != 0);
                        reader.BaseStream.Seek(start + (bUnicode ? localBasePathOffsetUnicode : localBasePathOffset), SeekOrigin.Begin);
                        Path = ReadTerminatedString(reader, bUnicode);
                    }
                    // Seeks by the block's declared size, not by what was read, so the string data
                    // after it is found even when unread fields remain.
                    reader.BaseStream.Seek(start + size, SeekOrigin.Begin);
                }
                // The string data before the icon location (name, relative path, working folder,
                // arguments) are skipped.
                for (uint flag = 0x04; flag < HasIconLocation; flag <<= 1)
                {
                    if ((flags & flag) != 0)
                    {
                        ReadCountedString(reader, flags);
                    }
                }
                if ((flags & HasIconLocation) != 0)
                {
                    IconPath = ReadCountedString(reader, flags);
                }
            }
        }

        /// <summary>
        /// Reads characters until a zero: 2 bytes each for Unicode, 1 byte each otherwise. A single
        /// byte is cast straight to char, with no code page applied.
        /// </summary>
        private static string ReadTerminatedString(BinaryReader reader, bool bUnicode)
        {
            StringBuilder text = new StringBuilder();
            for (char c = bUnicode ? (char)reader.ReadUInt16() : (char)reader.ReadByte(); c != 0;
                 c = bUnicode ? (char)reader.ReadUInt16() : (char)reader.ReadByte())
            {
                text.Append(c);
            }
            return text.ToString();
        }

        private static string ReadCountedString(BinaryReader reader, uint flags)
        {
            // The count is in characters, not bytes. In a Unicode file 5 characters take 10 bytes,
            // which is why the count is doubled.
            int count = reader.ReadUInt16();
            return ((flags & IsUnicode) != 0) ? Encoding.Unicode.GetString(reader.ReadBytes(count * 2))
                                               : Encoding.Default.GetString(reader.ReadBytes(count));
        }

        /// <summary>
        /// Writes the shortcut file.
        /// </summary>
        public void Save()
        {
            // Link info: header, volume id of a fixed drive, the local path (ANSI and Unicode) and
            // empty path suffixes.
            byte[] ansiPath = Encoding.Default.GetBytes(Path + "\0");
            // Both encodings include the terminating zero. For Path "C:\a" that is 5 ANSI bytes
            // and 10 Unicode bytes.
            byte[] unicodePath = Encoding.Unicode.GetBytes(Path + "\0");
            // A header of 0x24 bytes holds nine 32-bit fields, which places the Unicode offsets in
            // it. The volume id is four 32-bit fields plus one byte for an empty label, which is
            // 0x11 bytes.
            const int headerSize = 0x24, volumeIdSize = 0x11;
            int localBasePathOffset = headerSize + volumeIdSize;
            int suffixOffset = localBasePathOffset + ansiPath.Length;
            int unicodePathOffset = suffixOffset + 1;
            int unicodeSuffixOffset = unicodePathOffset + unicodePath.Length;
            // With Path "C:\a": the local path starts at 53 and the suffix at 58. The Unicode path
            // starts at 59 and the Unicode suffix at 69, and the whole block is 71 bytes. Each
            // offset adds the length of the part before it, matching the write order below.
            int linkInfoSize = unicodeSuffixOffset + 2;

            int showCommand = (WindowStyle == ProcessWindowStyle.Maximized) ? SW_SHOWMAXIMIZED :
                              (WindowStyle == ProcessWindowStyle.Minimized) ? SW_SHOWMINNOACTIVE : SW_SHOWNORMAL;
            // No ID list is written, so the shortcut is found only through the link info path.
            // IsUnicode is always set, and this makes the icon string below count as Unicode when
            // loaded.
            uint flags = HasLinkInfo | IsUnicode | (string.IsNullOrEmpty(IconPath) ? 0 : HasIconLocation);

            using (BinaryWriter writer = new BinaryWriter(File.Create(m_strLinkPath)))
            {
                // Together, the header writes add up to 0x4C bytes: size, class id, flags,
                // attributes, three 8-byte times, file size, icon index, show command, then 12
                // bytes for the hot key and reserved fields.
                writer.Write(0x4C);
                writer.Write(s_linkClsid.ToByteArray());
                writer.Write(flags);
                // The file attributes field: 0x10 is the directory attribute and 0x80 the normal
                // one. Existence is checked at the time Save runs.
                writer.Write(Directory.Exists(Path) ? 0x10 : 0x80);
                writer.Write(new byte[24]);
                writer.Write(0);
                writer.Write(0);
                writer.Write(showCommand);
                writer.Write(new byte[12]);

                writer.Write(linkInfoSize);
                writer.Write(headerSize);
                // Link info flag 1 announces the volume id and local base path. The volume id
                // starts right after the 0x24-byte header, which is why headerSize is written
                // twice.
                writer.Write(1);
                writer.Write(headerSize);
                writer.Write(localBasePathOffset);
                writer.Write(0);
                writer.Write(suffixOffset);
                writer.Write(unicodePathOffset);
                writer.Write(unicodeSuffixOffset);
                writer.Write(volumeIdSize);
                // Volume id fields: drive type 3 (a fixed drive, as the comment above says),
                // serial number 0, and label offset 0x10, which points at the single zero byte
                // written next as an empty label.
                writer.Write(3);
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte)0);
                writer.Write(ansiPath);
                writer.Write((byte)0);
                writer.Write(unicodePath);
                writer.Write((short)0);

                if ((flags & HasIconLocation) != 0)
                {
                    // The length is in characters, the unit ReadCountedString expects under the
                    // IsUnicode flag.
                    writer.Write((ushort)IconPath.Length);
                    writer.Write(Encoding.Unicode.GetBytes(IconPath));
                }
                // A zero 32-bit value ends the file with an empty extra data list.
                writer.Write(0);
            }
        }

        /// <summary>
        /// Load and Save open and close their streams inside their own using blocks, so nothing is
        /// left here to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
