/*
 * Reads the big-endian numbers of Serato's tag and library data, including the packed numbers
 * of the version-1 markers, whose bytes each carry 7 bits. Characters are single ASCII bytes.
 */
using System;
using System.IO;
using System.Text;

namespace IxleLia.Audio.Serato
{
    public class BinaryReaderBigEndian : BinaryReader
    {
        public BinaryReaderBigEndian(Stream input)
            : base(input, Encoding.ASCII)
        {
        }

        public override short ReadInt16()
        {
            return (short)ReadBigEndian(2);
        }

        public override int ReadInt32()
        {
            return (int)ReadBigEndian(4);
        }

        public override uint ReadUInt32()
        {
            return (uint)ReadBigEndian(4);
        }

        /// <summary>
        /// Five bytes of 7 bits each; the low 32 bits of the 35 are the value.
        /// </summary>
        public int ReadSyncSafe5Int32()
        {
            return (int)ReadSyncSafe(5);
        }

        /// <summary>
        /// Four bytes of 7 bits each, 28 bits in all.
        /// </summary>
        public uint ReadSyncSafe4UInt32()
        {
            return (uint)ReadSyncSafe(4);
        }

        private ulong ReadBigEndian(int count)
        {
            var bytes = ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();

            ulong value = 0;
            foreach (var b in bytes)
                value = (value << 8) | b;
            return value;
        }

        private ulong ReadSyncSafe(int count)
        {
            var bytes = ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();

            ulong value = 0;
            foreach (var b in bytes)
                value = (value << 7) | (ulong)(b & 0x7F);
            return value;
        }
    }

    /// <summary>
    /// The writing side of BinaryReaderBigEndian, for the marker writers.
    /// </summary>
    internal static class BigEndianWriting
    {
        public static void WriteBigEndian(this BinaryWriter writer, long value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
                writer.Write((byte)((value >> (8 * i)) & 0xFF));
        }

        public static void WriteSyncSafe(this BinaryWriter writer, long value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
                writer.Write((byte)((value >> (7 * i)) & 0x7F));
        }
    }
}
