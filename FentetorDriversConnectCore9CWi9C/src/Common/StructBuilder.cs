using System;
using System.Runtime.InteropServices;

namespace Fentetor.Common
{
    /// <summary>
    /// A block of native memory laid out byte by byte as a C structure. The block is taken from
    /// the board OS with LocalAlloc, so a driver can follow a reference to it (SetStruct), and
    /// given back with LocalFree when the builder is collected.
    /// </summary>
    public class StructBuilder
    {
        private const uint LMEM_ZEROINIT = 0x0040;

        [DllImport("coredll.dll")]
        private static extern IntPtr LocalAlloc(uint uFlags, uint uBytes);

        [DllImport("coredll.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        private IntPtr block;
        private int size;

        public StructBuilder(int size)
        {
            if (size <= 0)
                throw new ArgumentOutOfRangeException("size");

            this.block = LocalAlloc(LMEM_ZEROINIT, (uint)size);
            if (this.block == IntPtr.Zero)
                throw new OutOfMemoryException("[StructBuilder]LocalAlloc failed");
            this.size = size;
        }

        ~StructBuilder()
        {
            LocalFree(block);
        }

        public int GetSize()
        {
            return size;
        }

        private void CheckRange(int offset, int count)
        {
            if (offset < 0 || count < 0 || offset + count > size)
                throw new ArgumentOutOfRangeException("offset");
        }

        public void Set(int offset, byte[] bytes)
        {
            Set(offset, bytes, bytes.Length);
        }

        public void Set(int offset, byte[] bytes, int count)
        {
            CheckRange(offset, count);
            Marshal.Copy(bytes, 0, new IntPtr(block.ToInt64() + offset), count);
        }

        public void Get(int offset, ref byte[] bytes)
        {
            Get(offset, bytes.Length, ref bytes);
        }

        public void Get(int offset, int count, ref byte[] bytes)
        {
            CheckRange(offset, count);
            Marshal.Copy(new IntPtr(block.ToInt64() + offset), bytes, 0, count);
        }

        /// <summary>
        /// Stores a reference to another block at offset, as the board's 4-byte little-endian
        /// address.
        /// </summary>
        public void SetStruct(int offset, StructBuilder other)
        {
            long address = other.block.ToInt64();
            if (address < 0 || address > uint.MaxValue)
                throw new InvalidOperationException("[StructBuilder]Block beyond a 4-byte address");

            byte[] reference = new byte[4];
            FentetorMath.UintToBuff(reference, 0, (uint)address, true);
            Set(offset, reference);
        }
    }
}
