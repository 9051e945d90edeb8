using System;

namespace Fentetor.Drivers
{
    /// <summary>
    /// A board's real-time clock.
    /// </summary>
    public abstract class RTC
    {
        public struct SystemTimeStruct
        {
            public Int16 Year;
            public Int16 Month;
            public DayOfWeek DayWeek;
            public Int16 Day;
            public Int16 Hour;
            public Int16 Minute;
            public Int16 Second;
            public Int16 Millisecond;
        }

        public abstract SystemTimeStruct LocalTime { get; set; }

        public abstract SystemTimeStruct SystemTime { get; set; }

        public abstract bool Alarm(string Process, SystemTimeStruct Time);

        public abstract bool DeleteAlarm(string Process);
    }
}
