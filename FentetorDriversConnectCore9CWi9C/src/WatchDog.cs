/*
 * Wraps a native watchdog timer named "WD". A constructor creates it with a timeout and an expiry
 * action, and Start, Refresh and Stop pass the resulting handle to the native helper and return
 * its result.
 */
using System;

using Fentetor.Common;
using Fentetor.Imported;
using Fentetor.Drivers;

namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360
{
    public class WatchDog : Fentetor.Drivers.WatchDog
    {
        const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Defaults for the short constructor: no extra wait time and a reboot parameter of 0.
        /// </summary>
        const int TIME_TO_WAIT = 0;
        const int HAL_REBOOT_PARAM = 0;

        IntPtr hWD = (IntPtr)INVALID_HANDLE_VALUE;
        WatchDogFunc hWatchDog = new WatchDogFunc();

        public WatchDog(uint TimeOut, WatchDogAction Action)
        {
            // Only actions from 0 up to ResetDevice are accepted; a creation failure, reported as
            // a -1 handle, throws.
            if (Action < 0 || Action > WatchDogAction.ResetDevice)
                throw new ArgumentException();
            hWD = hWatchDog.CreateWatchDogTimer("WD", TimeOut, TIME_TO_WAIT, (uint)Action, HAL_REBOOT_PARAM);
            if (hWD == (IntPtr)INVALID_HANDLE_VALUE)
                throw new Exception("[WatchDog]CreateWatchDogTimer failed");
        }

        public WatchDog(uint TimeOut, WatchDogAction Action, uint TimeToWait, uint HALRebootParam)
        {
            if (Action < 0 || Action > WatchDogAction.ResetDevice)
                throw new ArgumentException();
            hWD = hWatchDog.CreateWatchDogTimer("WD", TimeOut, TimeToWait, (uint)Action, HALRebootParam);
            if (hWD == (IntPtr)INVALID_HANDLE_VALUE)
                throw new Exception("[WatchDog]CreateWatchDogTimer failed");
        }

        #region derived members

        /// <summary>
        /// Each of these calls reports the helper's success flag instead of throwing.
        /// </summary>
        public override bool Start()
        {
            return hWatchDog.StartWatchDogTimer(hWD);
        }

        public override bool Refresh()
        {
            return hWatchDog.RefreshWatchDogTimer(hWD);
        }

        public override bool Stop()
        {
            return hWatchDog.StopWatchDogTimer(hWD);
        }

        #endregion
    }
}
