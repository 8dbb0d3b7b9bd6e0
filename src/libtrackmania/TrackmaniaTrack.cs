/*
 * Reads a GBX track header and keeps the name, author, environment, UID and four medal times for
 * DumpInfo. Deserialize checks the magic and class, walks the header chunk table, and decodes only
 * the chunks whose ids are the class id plus 2 and plus 3.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace au.id.solnoza.libs.libtrackmania
{
    /// <summary>
    /// What the header chunks 002 and 003 of a track file tell.
    /// </summary>
    public class TrackmaniaTrack
    {
        private string m_name, m_author, m_environment, m_uid;
        /// <summary>
        /// Stays all -1 when no times chunk is found, and DumpInfo prints those values.
        /// </summary>
        private int[] m_times = { -1, -1, -1, -1 };

        public void Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // Only the first six of the nine bytes are compared, and the rest are consumed
            // unchecked.
            if (!Encoding.ASCII.GetString(reader.ReadBytes(9)).StartsWith("GBX\u0006\0B"))
            {
                throw new InvalidDataException("Not a version 6 binary GBX file.");
            }
            uint classId = reader.ReadUInt32();
            if (classId != 0x03043000 && classId != 0x24003000)
            {
                throw new InvalidDataException("Not a track: class " + classId.ToString("X8"));
            }
            reader.ReadUInt32();
            int count = reader.ReadInt32();
            // The table holds count pairs of chunk id and size, 8 bytes each, and the chunk bodies
            // follow in the same order.
            BinaryReader list = new BinaryReader(new MemoryStream(reader.ReadBytes(count * 8)));
            for (int i = 0; i < count; i++)
            {
                uint id = list.ReadUInt32();
                // Each body gets its own reader, so reading less than its size cannot misalign the
                // next chunk. The top bit is masked off the size.
                BinaryReader chunk = new BinaryReader(new MemoryStream(reader.ReadBytes(list.ReadInt32() & 0x7FFFFFFF)));
                // Chunk version, then locked flag or lookback version.
                chunk.ReadBytes(5);
                // Ids are relative to the class, e.g. 0x03043002 for class 0x03043000.
                if (id == classId + 2)
                {
                    m_times = new int[] { chunk.ReadInt32(), chunk.ReadInt32(), chunk.ReadInt32(), chunk.ReadInt32() };
                }
                else if (id == classId + 3)
                {
                    List<string> lookback = new List<string>();
                    m_uid = ReadLookbackString(chunk, lookback);
                    m_environment = ReadLookbackString(chunk, lookback);
                    m_author = ReadLookbackString(chunk, lookback);
                    m_name = Encoding.UTF8.GetString(chunk.ReadBytes(chunk.ReadInt32()));
                }
            }
        }

        public string DumpInfo()
        {
            return string.Join("\n", "Name: " + m_name, "Author: " + m_author, "Environment: " + m_environment, "UID: " + m_uid,
                "Bronze: " + m_times[0], "Silver: " + m_times[1], "Gold: " + m_times[2], "Author time: " + m_times[3]);
        }

        /// <summary>
        /// Empty, a number, a new string for the chunk's list, or one of the list, from 1.
        /// </summary>
        private static string ReadLookbackString(BinaryReader reader, List<string> lookback)
        {
            uint value = reader.ReadUInt32();
            if (value == 0xFFFFFFFF)
            {
                return "";
            }
            // Top two bits clear means a plain number, e.g. 5 returns "5".
            if (value >> 30 == 0)
            {
                return value.ToString();
            }
            int index = (int)(value & 0x3FFFFFFF);
            // With 0x40000000 a new string is read and appended, so index becomes 1, and a later
            // 0x40000001 returns it. An index past the list's end throws.
            if (index == 0)
            {
                lookback.Add(Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
                index = lookback.Count;
            }
            return lookback[index - 1];
        }
    }
}
