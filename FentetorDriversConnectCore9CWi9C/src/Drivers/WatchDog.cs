using System;

namespace Fentetor.Drivers
{
    /// <summary>
    /// A board's watchdog timer.
    /// </summary>
    public abstract class WatchDog
    {
        /// <summary>
        /// What the OS does when the watchdog is not refreshed in time.
        /// </summary>
        public enum WatchDogAction : uint
        {
            NoAction = 0,
            KillProcess = 1,
            ResetDevice = 2,
        }

        public abstract bool Start();

        public abstract bool Refresh();

        public abstract bool Stop();
    }
}
