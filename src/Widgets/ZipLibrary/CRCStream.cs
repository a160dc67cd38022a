/*
 * Computes the standard CRC-32 of a file's bytes, the checksum zip archives use, with the
 * reflected polynomial 0xEDB88320 and a 256-entry lookup table built once when the class is first
 * used.
 */
using System.IO;

namespace RALLAREN.Core.Widgets.ZipLibrary
{
    /// <summary>
    /// CRC-32 校验
    /// </summary>
    public static class CRCStream
    {
        private static readonly uint[] _table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Each table entry is the byte value shifted right through eight bits, with
                    // the polynomial xored in whenever the low bit is set; for example, entry 0
                    // stays 0.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        /// <summary>
        /// 计算文件的CRC-32
        /// </summary>
        public static uint GetFileCRC(string fileName)
        {
            uint crc = 0xFFFFFFFF;
            // The file is read in 80 KB blocks, so a large file is never held in memory whole.
            byte[] buffer = new byte[81920];
            using (FileStream fs = File.OpenRead(fileName))
            {
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        // The register's low byte xored with the input byte picks the table entry,
                        // which is combined with the register shifted right by 8.
                        crc = _table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            // The register starts at all ones and is inverted at the end, so an empty file gives
            // 0xFFFFFFFF ^ 0xFFFFFFFF = 0.
            return crc ^ 0xFFFFFFFF;
        }
    }
}
