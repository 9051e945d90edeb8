/*
 * Reads and writes 16- and 32-bit integers at an offset in a caller's byte buffer, in either byte
 * order. Every public method passes its width to ToBuff or FromBuff, which do all the byte work.
 * Nothing is allocated, so the buffer must already hold offset plus the width.
 */
using System;

namespace Fentetor.Common
{
    /// <summary>
    /// Packs numbers into byte buffers and back, in little- or big-endian order, for the
    /// structures exchanged with the board's drivers.
    /// </summary>
    public class FentetorMath
    {
        /// <summary>
        /// Byte i of value, counted from the least significant, goes to offset+i in little-endian
        /// order or to offset+size-1-i in big-endian order, so 0x12345678 is written as 78 56 34 12
        /// or as 12 34 56 78.
        /// </summary>
        private static void ToBuff(byte[] buffer, int offset, ulong value, int size, bool littleEndian)
        {
            for (int i = 0; i < size; i++)
                buffer[offset + (littleEndian ? i : size - 1 - i)] = (byte)(value >> (8 * i));
        }

        /// <summary>
        /// This mirrors ToBuff. Callers narrow the result, so a signed read reinterprets the bits:
        /// FF FE read big-endian as a short gives -2.
        /// </summary>
        private static ulong FromBuff(byte[] buffer, int offset, int size, bool littleEndian)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
                value |= (ulong)buffer[offset + (littleEndian ? i : size - 1 - i)] << (8 * i);
            return value;
        }

        public static void UintToBuff(byte[] buffer, int offset, uint value, bool littleEndian)
        {
            ToBuff(buffer, offset, value, sizeof(uint), littleEndian);
        }

        public static uint BuffToUint(byte[] buffer, int offset, bool littleEndian)
        {
            return (uint)FromBuff(buffer, offset, sizeof(uint), littleEndian);
        }

        public static void IntToBuff(byte[] buffer, int offset, int value, bool littleEndian)
        {
            ToBuff(buffer, offset, (uint)value, sizeof(int), littleEndian);
        }

        public static int BuffToInt(byte[] buffer, int offset, bool littleEndian)
        {
            return (int)FromBuff(buffer, offset, sizeof(int), littleEndian);
        }

        public static void ShortToBuff(byte[] buffer, int offset, short value, bool littleEndian)
        {
            ToBuff(buffer, offset, (ushort)value, sizeof(short), littleEndian);
        }

        public static short BuffToShort(byte[] buffer, int offset, bool littleEndian)
        {
            return (short)FromBuff(buffer, offset, sizeof(short), littleEndian);
        }
    }
}
