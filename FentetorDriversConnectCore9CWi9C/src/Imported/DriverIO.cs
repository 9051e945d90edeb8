/*
 * Holds one handle to a board OS stream driver, opened by name with CreateFile and then used for
 * control calls, reads and writes through the coredll functions. CreateFile must come first,
 * because until it succeeds the handle is INVALID_HANDLE_VALUE and every other call fails on it.
 * Native results are folded into plain values: true or false for opening and control calls, and a
 * byte count or -1 for reads and writes. No Win32 error code reaches the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Fentetor.Imported
{
    /// <summary>
    /// A stream driver of the board OS ("PIO1:", "I2C1:", "SPI1:" ...) opened with CreateFile and
    /// driven with DeviceIoControl, ReadFile and WriteFile.
    /// </summary>
    public class DriverIO
    {
        /// <summary>
        /// This is the -1 handle that CreateFileW returns on failure, and also the value held
        /// before any open; the finalizer checks for it.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private IntPtr fileHandle = INVALID_HANDLE_VALUE;

        [DllImport("coredll.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("coredll.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl")]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode,
            [In, Out] byte[] lpInBuf, int nInBufSize, [In, Out] byte[] lpOutBuf, int nOutBufSize,
            out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("coredll.dll", EntryPoint = "ReadFile")]
        private static extern bool NativeReadFile(IntPtr hFile, [In, Out] byte[] lpBuffer, int nNumberOfBytesToRead,
            out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("coredll.dll", EntryPoint = "WriteFile")]
        private static extern bool NativeWriteFile(IntPtr hFile, [In, Out] byte[] lpBuffer, int nNumberOfBytesToWrite,
            out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// Closes the handle when the object is collected, and skips the close when no open ever
        /// succeeded.
        /// </summary>
        ~DriverIO()
        {
            if (fileHandle != INVALID_HANDLE_VALUE)
                CloseHandle(fileHandle);
        }

        public IntPtr FileHandle
        {
            get { return fileHandle; }
        }

        public bool CreateFile(string FileName, GenericAccessRights Access, ShareMode Share,
            CreationDisposition Disposition, FileAttrib Attributes)
        {
            fileHandle = CreateFileW(FileName, (uint)Access, (uint)Share, IntPtr.Zero,
                (uint)Disposition, (uint)Attributes, IntPtr.Zero);
            return fileHandle != INVALID_HANDLE_VALUE;
        }

        /// <summary>
        /// A control call that returns zero bytes still counts as success; only a failed call gives
        /// false.
        /// </summary>
        public bool DeviceIOControl(uint IoControlCode, ref byte[] InBuffer, int InSize, ref byte[] OutBuffer, int OutSize)
        {
            return DeviceIOControl_BytesRead(IoControlCode, ref InBuffer, InSize, ref OutBuffer, OutSize) != -1;
        }

        /// <summary>
        /// Returns the number of bytes the driver returned, or -1 when the call fails.
        /// </summary>
        public int DeviceIOControl_BytesRead(uint IoControlCode, ref byte[] InBuffer, int InSize, ref byte[] OutBuffer, int OutSize)
        {
            int returned;
            // Both arrays are marshaled in and out, so the driver's output lands in OutBuffer
            // itself; the ref parameters are never reassigned.
            if (!DeviceIoControl(fileHandle, IoControlCode, InBuffer, InSize, OutBuffer, OutSize, out returned, IntPtr.Zero))
                return -1;
            return returned;
        }

        public int ReadFile(byte[] Buffer)
        {
            return ReadFile(Buffer, Buffer.Length);
        }

        /// <summary>
        /// Count goes straight to the driver, so it should not exceed Buffer's length. Reading 0
        /// bytes is a success, and -1 means the call failed.
        /// </summary>
        public int ReadFile(byte[] Buffer, int Count)
        {
            int read;
            if (!NativeReadFile(fileHandle, Buffer, Count, out read, IntPtr.Zero))
                return -1;
            return read;
        }

        public int WriteFile(byte[] Buffer, int Count)
        {
            int written;
            if (!NativeWriteFile(fileHandle, Buffer, Count, out written, IntPtr.Zero))
                return -1;
            return written;
        }
    }
}
