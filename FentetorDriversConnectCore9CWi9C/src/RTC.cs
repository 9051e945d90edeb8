/*
 * Reads and sets the device's local and system clocks, and schedules or cancels the launch of a
 * program at a given time. All of this goes through a native time helper that works on a 16-byte
 * buffer. A private layout class packs eight 2-byte fields in the order year, month, day of week,
 * day, hour, minute, second, millisecond, matching the Windows SYSTEMTIME layout. Setters and
 * Alarm first check each field's range and throw when one is out of range, then convert the value
 * into that buffer; getters let the helper fill a fresh buffer and parse it back. One layout
 * instance per object serves as scratch in both directions.
 */
using System;
using System.Text;

using Fentetor.Common;
using Fentetor.Imported;
using Fentetor.Drivers;

namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360
{
    public class RTC : Fentetor.Drivers.RTC
    {
        /// <summary>
        /// Offsets run 0, 2, 4 up to 14, so the 16-byte size holds exactly the eight fields.
        /// Changing a field's order or width would change how the helper reads the buffer.
        /// </summary>
        private class RTC_SYSTEMTIME
        {
            private StructBuilder cStruct;

            public RTC_SYSTEMTIME()
            {
                cStruct = new StructBuilder(16);
            }

            public Int16 Year
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(0, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(0, Value);
                }
            }

            public Int16 Month
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(2, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(2, Value);
                }
            }

            /// <summary>
            /// Stored as the 2-byte numeric value of DayOfWeek, 0 for Sunday through 6 for
            /// Saturday.
            /// </summary>
            public DayOfWeek DayWeek
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(4, 2, ref Value);

                    return (DayOfWeek)FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, (short)value, true);

                    cStruct.Set(4, Value);
                }
            }

            public Int16 Day
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(6, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(6, Value);
                }
            }

            public Int16 Hour
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(8, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(8, Value);
                }
            }

            public Int16 Minute
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(10, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(10, Value);
                }
            }

            public Int16 Second
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(12, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(12, Value);
                }
            }

            public Int16 Millisecond
            {
                get
                {
                    byte[] Value = new byte[2];

                    cStruct.Get(14, 2, ref Value);

                    return FentetorMath.BuffToShort(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[2];

                    FentetorMath.ShortToBuff(Value, 0, value, true);

                    cStruct.Set(14, Value);
                }
            }

            /// <summary>
            /// Copies out all 16 bytes as laid out, ready to pass to the time helper.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] data = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref data);

                return data;
            }

            /// <summary>
            /// Overwrites the layout from offset 0 with a buffer from the helper, so the getters
            /// then reflect it.
            /// </summary>
            public void SetBytes(byte[] data)
            {
                cStruct.Set(0, data);
            }
        }

        /// <summary>
        /// Scratch layout shared by both conversion methods; each conversion rewrites all of it, so
        /// nothing carries over between calls.
        /// </summary>
        RTC_SYSTEMTIME internalST = new RTC_SYSTEMTIME();

        RTCFunc hRTC = new RTCFunc();

        /// <summary>
        /// Writes all eight fields before taking the bytes; callers run CheckTime on the value
        /// first.
        /// </summary>
        private byte[] ConvertSystemTimetoBuffer(SystemTimeStruct ST)
        {
            internalST.Year = ST.Year;
            internalST.Month = ST.Month;
            internalST.DayWeek = ST.DayWeek;
            internalST.Day = ST.Day;
            internalST.Hour = ST.Hour;
            internalST.Minute = ST.Minute;
            internalST.Second = ST.Second;
            internalST.Millisecond = ST.Millisecond;

            return internalST.GetBytes();
        }

        /// <summary>
        /// Expects a 16-byte buffer in the same layout. All eight fields are assigned, which C#
        /// requires before a struct declared without new can be returned.
        /// </summary>
        private SystemTimeStruct ConvertBuffertoSystemTime(byte[] buffer)
        {
            internalST.SetBytes(buffer);

            SystemTimeStruct ST;
            ST.Year = internalST.Year;
            ST.Month = internalST.Month;
            ST.DayWeek = internalST.DayWeek;
            ST.Day = internalST.Day;
            ST.Hour = internalST.Hour;
            ST.Minute = internalST.Minute;
            ST.Second = internalST.Second;
            ST.Millisecond = internalST.Millisecond;

            return ST;
        }

        #region constructors

        public RTC()
        {
        }

        #endregion

        #region derived members

        /// <summary>
        /// The getter lets the helper fill a fresh 16-byte buffer and parses it. The setter
        /// validates, packs and throws if the helper reports failure.
        /// </summary>
        public override SystemTimeStruct LocalTime
        {
            get
            {
                byte[] buffer = new byte[16];

                hRTC.GetLocalTime(buffer);
                return ConvertBuffertoSystemTime(buffer);
            }
            set
            {
                if (!CheckTime(value))
                    throw new Exception("[RTC]Invalid SystemTime structure");

                byte[] buffer = ConvertSystemTimetoBuffer(value);

                if (!hRTC.SetLocalTime(buffer))
                    throw new Exception("[RTC]SetSystemTime failed");
            }
        }

        /// <summary>
        /// Same flow as LocalTime, but through the helper's system-time calls.
        /// </summary>
        public override SystemTimeStruct SystemTime
        {
            get
            {
                byte[] buffer = new byte[16];

                hRTC.GetSystemTime(buffer);
                return ConvertBuffertoSystemTime(buffer);
            }
            set
            {
                if (!CheckTime(value))
                    throw new Exception("[RTC]Invalid SystemTime structure");

                byte[] buffer = ConvertSystemTimetoBuffer(value);

                if (!hRTC.SetSystemTime(buffer))
                    throw new Exception("[RTC]SetSystemTime failed");
            }
        }

        /// <summary>
        /// Schedules Process to run at Time by passing the packed buffer, and returns the helper's
        /// result as is. Invalid fields throw before anything reaches the helper.
        /// </summary>
        public override bool Alarm(string Process, SystemTimeStruct Time)
        {
            if (!CheckTime(Time))
                throw new Exception("[RTC]Invalid SystemTime structure");

            byte[] buffer = ConvertSystemTimetoBuffer(Time);

            return hRTC.CeRunAppAtTime(Process, buffer);
        }

        /// <summary>
        /// Passes null in place of a time buffer; in the Windows CE CeRunAppAtTime call, a null
        /// time cancels the scheduled run.
        /// </summary>
        public override bool DeleteAlarm(string Process)
        {
            return hRTC.CeRunAppAtTime(Process, null);
        }

        #endregion

        #region local methods

        /// <summary>
        /// Checks each field against its own range only: hour 0-23, minute and second 0-59,
        /// millisecond 0-999, day 1-31, month 1-12, year 2000-9999, plus a defined DayOfWeek.
        /// Fields are not checked against each other, so day 31 passes with any month. Example:
        /// Hour 24 fails at the first test, and Year 1999 with everything else valid fails at the
        /// last.
        /// </summary>
        private bool CheckTime(SystemTimeStruct sts)
        {
            if (sts.Hour < 0 || sts.Hour > 23)
                return false;

            if (sts.Minute < 0 || sts.Minute > 59)
                return false;

            if (sts.Second < 0 || sts.Second > 59)
                return false;

            if (sts.Millisecond < 0 || sts.Millisecond > 999)
                return false;

            // Enum.IsDefined rejects any number outside 0 to 6, such as a DayWeek cast from 7.
            if (!Enum.IsDefined(typeof(DayOfWeek), sts.DayWeek))
                return false;

            if (sts.Day < 1 || sts.Day > 31)
                return false;

            if (sts.Month < 1 || sts.Month > 12)
                return false;

            if (sts.Year < 2000 || sts.Year > 9999)
                return false;

            return true;
        }

        #endregion
    }
}
