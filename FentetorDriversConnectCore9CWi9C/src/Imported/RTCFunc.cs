/*
 * Passes the board OS's clock calls through unchanged, each on a caller-supplied SYSTEMTIME buffer
 * of eight 16-bit fields: year, month, day of week, day, hour, minute, second and milliseconds.
 * The Local calls work in the local time zone and the System calls in UTC. The setters return the
 * OS's success flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Fentetor.Imported
{
    /// <summary>
    /// The board OS's clock calls, on the 16-byte SYSTEMTIME.
    /// </summary>
    public class RTCFunc
    {
        [DllImport("coredll.dll", EntryPoint = "GetLocalTime")]
        private static extern void NativeGetLocalTime([Out] byte[] lpSystemTime);

        [DllImport("coredll.dll", EntryPoint = "SetLocalTime")]
        private static extern bool NativeSetLocalTime(byte[] lpSystemTime);

        [DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
        private static extern void NativeGetSystemTime([Out] byte[] lpSystemTime);

        [DllImport("coredll.dll", EntryPoint = "SetSystemTime")]
        private static extern bool NativeSetSystemTime(byte[] lpSystemTime);

        [DllImport("coredll.dll", EntryPoint = "CeRunAppAtTime", CharSet = CharSet.Unicode)]
        private static extern bool NativeCeRunAppAtTime(string pwszAppName, byte[] lpTime);

        /// <summary>
        /// The OS fills all 16 bytes, so SystemTime must hold at least that many.
        /// </summary>
        public void GetLocalTime(byte[] SystemTime)
        {
            NativeGetLocalTime(SystemTime);
        }

        public bool SetLocalTime(byte[] SystemTime)
        {
            return NativeSetLocalTime(SystemTime);
        }

        public void GetSystemTime(byte[] SystemTime)
        {
            NativeGetSystemTime(SystemTime);
        }

        public bool SetSystemTime(byte[] SystemTime)
        {
            return NativeSetSystemTime(SystemTime);
        }

        /// <summary>
        /// Runs AppName at Time; a null Time clears the application's scheduled run.
        /// </summary>
        public bool CeRunAppAtTime(string AppName, byte[] Time)
        {
            return NativeCeRunAppAtTime(AppName, Time);
        }
    }
}
