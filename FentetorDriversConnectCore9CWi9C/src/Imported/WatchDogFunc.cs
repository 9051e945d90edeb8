/*
 * Wraps the board OS's watchdog calls. CreateWatchDogTimer returns the handle that the start, stop
 * and refresh calls take, so it must come first. Every call passes 0 for the native flags
 * argument. Period, Wait, DefaultAction and Param go to the OS unchanged, and the other calls
 * return the OS's success flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Fentetor.Imported
{
    /// <summary>
    /// The board OS's watchdog timer calls.
    /// </summary>
    public class WatchDogFunc
    {
        [DllImport("coredll.dll", EntryPoint = "CreateWatchDogTimer", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeCreateWatchDogTimer(string pszWatchDogName, uint dwPeriod, uint dwWait,
            uint dwDfltAction, uint dwParam, uint dwFlags);

        [DllImport("coredll.dll", EntryPoint = "StartWatchDogTimer")]
        private static extern bool NativeStartWatchDogTimer(IntPtr hWatchDog, uint dwFlags);

        [DllImport("coredll.dll", EntryPoint = "StopWatchDogTimer")]
        private static extern bool NativeStopWatchDogTimer(IntPtr hWatchDog, uint dwFlags);

        [DllImport("coredll.dll", EntryPoint = "RefreshWatchDogTimer")]
        private static extern bool NativeRefreshWatchDogTimer(IntPtr hWatchDog, uint dwFlags);

        /// <summary>
        /// The handle is returned exactly as the OS gives it; nothing here checks for a failed
        /// create.
        /// </summary>
        public IntPtr CreateWatchDogTimer(string Name, uint Period, uint Wait, uint DefaultAction, uint Param)
        {
            return NativeCreateWatchDogTimer(Name, Period, Wait, DefaultAction, Param, 0);
        }

        public bool StartWatchDogTimer(IntPtr WatchDog)
        {
            return NativeStartWatchDogTimer(WatchDog, 0);
        }

        public bool StopWatchDogTimer(IntPtr WatchDog)
        {
            return NativeStopWatchDogTimer(WatchDog, 0);
        }

        public bool RefreshWatchDogTimer(IntPtr WatchDog)
        {
            return NativeRefreshWatchDogTimer(WatchDog, 0);
        }
    }
}
