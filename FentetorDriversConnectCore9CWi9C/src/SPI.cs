/*
 * Drives an SPI port that is exposed as a serial device named "SPI1:" to "SPI4:". Each constructor
 * picks the port and passes its settings to one setup routine. That routine opens the device, sets
 * fixed serial framing and timeouts through the Windows CE comm-state calls, and sends clock mode,
 * chip-select polarity and bit order through device control codes. It then sets the line rate to
 * four times the requested bit rate. Mode and BitRate are cached in fields and their getters do
 * not query the driver, while CSPol and BitOrder read the driver on every get. Transfer passes an
 * input and an output buffer through one control code and returns the byte count the driver
 * reports.
 */
using System;
using System.Runtime.InteropServices;

using Fentetor.Common;
using Fentetor.Imported;
using Fentetor.Drivers;

namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360
{
    public class SPI :  Fentetor.Drivers.SPI 
    {
        /// <summary>
        /// Per-instance handle; each SPI object opens its own device in ConfigSPI, and every later
        /// call uses it.
        /// </summary>
        DriverIO hSPI = new DriverIO();
    
        /// <summary>
        /// Values written into the DCB fields and flags; the zeros select disabled DTR and RTS
        /// control, no parity and one stop bit in the serial-port encoding.
        /// </summary>
        const uint TRUE = 1;
        const uint FALSE = 0;
        const uint DTR_CONTROL_DISABLE = 0;
        const uint RTS_CONTROL_DISABLE = 0;
        const Byte NOPARITY = 0;
        const Byte ONESTOPBIT = 0;
        /// <summary>
        /// Used as ReadIntervalTimeout with a zero read multiplier and constant. In Win32 comm
        /// timeouts this makes a read return at once with whatever bytes have arrived.
        /// </summary>
        const uint MAXDWORD = 0xFFFFFFFF;

        /// <summary>
        /// These numeric values are what the bit-order and chip-select control codes carry, written
        /// as 4-byte integers.
        /// </summary>
        public enum SPIBitOrder : uint
        {
            MSB = 0,
            LSB = 1,
        }

        public enum SPICSPolarity : uint
        {
            Low = 0,
            High = 1,
        }

        /// <summary>
        /// Serial-port device type with function numbers 2048 to 2056 in order, buffered method and
        /// any access; each getter recomputes its code.
        /// </summary>
        static uint IOCTL_SERIAL_SET_CLOCK_MODE { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2048, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_GET_CLOCK_MODE { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2049, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_SET_BITORDER { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2050, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_GET_BITORDER { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2051, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_SET_CSPOL { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2052, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_GET_CSPOL { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2053, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_SPI_TRANSFER { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2054, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_CS_DISABLE { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2055, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_SERIAL_CS_ENABLE { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_SERIAL_PORT, 2056, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }

        /// <summary>
        /// Mirrors the five 32-bit fields of the Win32 COMMTIMEOUTS structure in the same order,
        /// since a pointer to it goes straight to native code.
        /// </summary>
        private struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        } 

        /// <summary>
        /// Mirrors the Win32 DCB layout field for field so it can be passed by pointer. The flags
        /// in bits 0 to 14 are packed into one 32-bit Flags word through write-only setters, and
        /// DCBlength must hold the struct size before native use.
        /// </summary>
        private struct DCB
        {
            public uint DCBlength;          /* sizeof(DCB)                     */
            public uint BaudRate;           /* Baudrate at which running       */
            private uint Flags;             /* The bit fields below, from bit 0; fDummy2 is bits 15 to 31 */
            public uint fBinary { set { Flags = Bits(Flags, 0, 1, value); } }           /* Binary Mode (skip EOF check)    */
            public uint fParity { set { Flags = Bits(Flags, 1, 1, value); } }           /* Enable parity checking          */
            public uint fOutxCtsFlow { set { Flags = Bits(Flags, 2, 1, value); } }      /* CTS handshaking on output       */
            public uint fOutxDsrFlow { set { Flags = Bits(Flags, 3, 1, value); } }      /* DSR handshaking on output       */
            public uint fDtrControl { set { Flags = Bits(Flags, 4, 2, value); } }       /* DTR Flow control                */
            public uint fDsrSensitivity { set { Flags = Bits(Flags, 6, 1, value); } }   /* DSR Sensitivity         */
            public uint fTXContinueOnXoff { set { Flags = Bits(Flags, 7, 1, value); } } /* Continue TX when Xoff sent */
            public uint fOutX { set { Flags = Bits(Flags, 8, 1, value); } }             /* Enable output X-ON/X-OFF        */
            public uint fInX { set { Flags = Bits(Flags, 9, 1, value); } }              /* Enable input X-ON/X-OFF         */
            public uint fErrorChar { set { Flags = Bits(Flags, 10, 1, value); } }       /* Enable Err Replacement          */
            public uint fNull { set { Flags = Bits(Flags, 11, 1, value); } }            /* Enable Null stripping           */
            public uint fRtsControl { set { Flags = Bits(Flags, 12, 2, value); } }      /* Rts Flow control                */
            public uint fAbortOnError { set { Flags = Bits(Flags, 14, 1, value); } }    /* Abort all reads and writes on Error */
            public ushort wReserved;        /* Not currently used              */
            public ushort XonLim;           /* Transmit X-ON threshold         */
            public ushort XoffLim;          /* Transmit X-OFF threshold        */
            public byte ByteSize;           /* Number of bits/byte, 4-8        */
            public byte Parity;             /* 0-4=None,Odd,Even,Mark,Space    */
            public byte StopBits;           /* 0.1.2 = 1, 1.5, 2               */
            public byte XonChar;            /* Tx and Rx X-ON character        */
            public byte XoffChar;           /* Tx and Rx X-OFF character       */
            public byte ErrorChar;          /* Error replacement char          */
            public byte EofChar;            /* End of Input character          */
            public byte EvtChar;            /* Received Event character        */
            public ushort wReserved1;       /* Fill for now.                   */

            /// <summary>
            /// Flags with the width bits from shift on replaced by value.
            /// </summary>
            static uint Bits(uint flags, int shift, int width, uint value)
            {
                // Example: width 2 at shift 4 gives mask 0x30; value 1 then puts 0x10 in that
                // field, and every other bit of flags stays as it was.
                uint mask = ((1u << width) - 1) << shift;
                // Masking after the shift drops value bits wider than the field, so value 5 at
                // width 2, shift 4 gives 0x50 & 0x30 = 0x10.
                return (flags & ~mask) | ((value << shift) & mask);
            }
        }

        /// <summary>
        /// Last DCB and timeouts applied. ConfigSPI and the BitRate setter work on copies and store
        /// the result only after their native calls have succeeded.
        /// </summary>
        DCB SPIdcb;
        COMMTIMEOUTS SPIcommtimeouts;
        /// <summary>
        /// Cached values returned by the Mode and BitRate getters without asking the driver; they
        /// change only after the driver has accepted the new value.
        /// </summary>
        SPIMode InternalMode;
        uint InternalBitRate;

        #region DLL imports

        /// <summary>
        /// Native Windows CE comm calls that take a raw pointer to a stack copy of the struct,
        /// hence the unsafe declarations.
        /// </summary>
        [DllImport("coredll.dll")]
        unsafe private static extern Boolean GetCommState(IntPtr h,DCB* lpDCB);

        [DllImport("coredll.dll")]
        unsafe private static extern Boolean SetCommState(IntPtr h, DCB* lpDCB);

        [DllImport("coredll.dll")]
        unsafe private static extern Boolean GetCommTimeouts(IntPtr h, COMMTIMEOUTS* lpCommTimeouts);

        [DllImport("coredll.dll")]
        unsafe private static extern Boolean SetCommTimeouts(IntPtr h, COMMTIMEOUTS* lpCommTimeouts);

        #endregion

        /// <summary>
        /// Defaults are 9600 bits per second, mode value 0, chip-select polarity 0 (Low) and bit
        /// order 0 (MSB). The other overloads replace these from left to right.
        /// </summary>
        public SPI(SPIPort SPInumber)
        {
            ConfigSPI((uint)SPInumber, 9600, 0, 0, 0);
        }

        public SPI(SPIPort SPInumber, uint BitRate)
        {
            ConfigSPI((uint)SPInumber, BitRate, 0, 0, 0);
        }

        public SPI(SPIPort SPInumber, uint BitRate, SPIMode Mode)
        {
            ConfigSPI((uint)SPInumber, BitRate, Mode, 0, 0);
        }

        public SPI(SPIPort SPInumber, uint BitRate, SPIMode Mode, SPICSPolarity CSPol)
        {
            ConfigSPI((uint)SPInumber, BitRate, Mode, (uint)CSPol, 0);
        }

        public SPI(SPIPort SPInumber, uint BitRate, SPIMode Mode, SPICSPolarity CSPol, SPIBitOrder BitOrder)
        {
            ConfigSPI((uint)SPInumber, BitRate, Mode, (uint)CSPol, (uint)BitOrder);
        }

        /// <summary>
        /// Order matters here. Mode is checked before the device is opened, and framing and
        /// timeouts are set before the control codes. The line rate is written last from a fresh
        /// read of the comm state, so it lands on top of whatever the driver holds after those
        /// codes. Any failure throws and leaves SPIdcb and SPIcommtimeouts unchanged.
        /// </summary>
        unsafe private void ConfigSPI(uint SPInumber, uint BitRate, SPIMode Mode, uint CSPol, uint BitOrder)
        {
            // Starts from the saved structures, which are still all zero when this is called from
            // a constructor.
            DCB LocalSPIdcb = SPIdcb;
            COMMTIMEOUTS LocalSPIcommtimeouts = SPIcommtimeouts;
            string device;

            // Ports 1 to 4 select "SPI1:" to "SPI4:"; any other number throws ArgumentException
            // before anything is opened.
            switch (SPInumber)
            {
                case 1:
                    device = "SPI1:";
                    break;
                case 2:
                    device = "SPI2:";
                    break;
                case 3:
                    device = "SPI3:";
                    break;
                case 4:
                    device = "SPI4:";
                    break;
                default:
                    throw new ArgumentException();
            }

            // Accepts only values from 0 up to SPIMode.Mode3.
            if (Mode < 0 || Mode > SPIMode.Mode3)
                throw new ArgumentOutOfRangeException();

            if (!hSPI.CreateFile(device, GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE,
                ShareMode.NONE, CreationDisposition.OPEN_EXISTING, FileAttrib.NONE))
                throw new Exception("[SPI]CreateFile failed");

            // DCBlength must hold the struct size before GetCommState fills in the rest.
            LocalSPIdcb.DCBlength = (UInt32)sizeof(DCB);
            GetCommState(hSPI.FileHandle, &LocalSPIdcb);
            // This fixed 38400 is replaced later by 4 × BitRate; the default 9600 gives the same
            // 38400.
            LocalSPIdcb.BaudRate = 38400;
            LocalSPIdcb.fBinary = TRUE;
            LocalSPIdcb.fParity = TRUE;
            LocalSPIdcb.fOutxCtsFlow = FALSE;
            LocalSPIdcb.fOutxDsrFlow = FALSE;
            LocalSPIdcb.fDtrControl = DTR_CONTROL_DISABLE;
            LocalSPIdcb.fDsrSensitivity = FALSE;
            LocalSPIdcb.fTXContinueOnXoff = TRUE;
            LocalSPIdcb.fOutX = FALSE;
            LocalSPIdcb.fInX = FALSE;
            LocalSPIdcb.fErrorChar = FALSE;
            LocalSPIdcb.fNull = FALSE;
            LocalSPIdcb.fRtsControl = RTS_CONTROL_DISABLE;
            LocalSPIdcb.fAbortOnError = FALSE;
            // 8 data bits, no parity and one stop bit, with hardware and software flow control all
            // turned off above.
            LocalSPIdcb.ByteSize = 8;
            LocalSPIdcb.Parity = NOPARITY;
            LocalSPIdcb.StopBits = ONESTOPBIT;

            if (!SetCommState(hSPI.FileHandle, &LocalSPIdcb))
                throw new Exception("[SPI]SetCommState failed");

            GetCommTimeouts(hSPI.FileHandle, &LocalSPIcommtimeouts);
            LocalSPIcommtimeouts.ReadIntervalTimeout = MAXDWORD;
            LocalSPIcommtimeouts.ReadTotalTimeoutMultiplier = 0;
            LocalSPIcommtimeouts.ReadTotalTimeoutConstant = 0;
            // The write limit is 10 ms per byte plus 1000 ms, so a 100-byte write may take up to
            // 2000 ms before timing out.
            LocalSPIcommtimeouts.WriteTotalTimeoutMultiplier = 10;
            LocalSPIcommtimeouts.WriteTotalTimeoutConstant = 1000;

            if (!SetCommTimeouts(hSPI.FileHandle, &LocalSPIcommtimeouts))
                throw new Exception("[SPI]SetCommTimeouts failed");

            // One 4-byte buffer is reused for all three control codes; each value overwrites the
            // previous one before its call.
            byte[] ModeBuffer = new byte[4];

            FentetorMath.UintToBuff(ModeBuffer, 0, (uint)Mode, true);
            if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_CLOCK_MODE, ref ModeBuffer, ModeBuffer.Length, ref ModeBuffer, 0))
                throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_CLOCK_MODE failed");
            // Stored only after the driver accepted the mode, so the Mode getter reports what was
            // set.
            InternalMode = Mode;

            FentetorMath.UintToBuff(ModeBuffer, 0, CSPol, true);
            if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_CSPOL, ref ModeBuffer, ModeBuffer.Length, ref ModeBuffer, 0))
                throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_CSPOL failed");

            FentetorMath.UintToBuff(ModeBuffer, 0, BitOrder, true);
            if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_BITORDER, ref ModeBuffer, ModeBuffer.Length, ref ModeBuffer, 0))
                throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_BITORDER failed");

            // Reads the comm state again so the rate change starts from the driver's current
            // settings.
            GetCommState(hSPI.FileHandle, &LocalSPIdcb);
            // Example: BitRate 1000000 gives a BaudRate of 4000000.
            LocalSPIdcb.BaudRate = 4 * BitRate;
            if (!SetCommState(hSPI.FileHandle, &LocalSPIdcb))
                throw new Exception("[SPI]SetCommState failed");
            InternalBitRate = BitRate;

            // save DCB and COMMTIMEOUTS
            SPIdcb = LocalSPIdcb;
            SPIcommtimeouts = LocalSPIcommtimeouts;
        }

        /// <summary>
        /// The getter returns the cached value. The setter range-checks the value, sends it with
        /// the clock-mode control code and updates the cache only on success.
        /// </summary>
        public override Fentetor.Drivers.SPI.SPIMode Mode
        {
            get
            {
                return InternalMode;
            }
            set
            {
                if (value < 0 || value > SPIMode.Mode3)
                    throw new ArgumentOutOfRangeException();

                byte[] buffer = new byte[4];
                FentetorMath.UintToBuff(buffer, 0, (uint)value, true);
                if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_CLOCK_MODE, ref buffer, buffer.Length, ref buffer, 0))
                    throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_CLOCK_MODE failed");
                InternalMode = value;
            }
        }

        /// <summary>
        /// The getter asks the driver each time and casts the returned 4-byte value to the enum.
        /// The setter rejects values that are not defined members before calling the driver.
        /// </summary>
        public SPICSPolarity CSPol
        {
            get
            {
                uint ret;
                byte[] buffer = new byte[4];

                if (!hSPI.DeviceIOControl(IOCTL_SERIAL_GET_CSPOL, ref buffer, buffer.Length, ref buffer, 0))
                    throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_GET_CSPOL failed");

                ret = FentetorMath.BuffToUint(buffer, 0, true);
                return (SPICSPolarity)ret;
            }
            set
            {
                if (!Enum.IsDefined(typeof(SPICSPolarity), value))
                    throw new Exception("[SPI]DeviceIOControl Invalid value");

                byte[] buffer = new byte[4];
                FentetorMath.UintToBuff(buffer, 0, (uint)value, true);
                if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_CSPOL, ref buffer, buffer.Length, ref buffer, 0))
                    throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_CSPOL failed");
            }
        }

        /// <summary>
        /// Same pattern as CSPol, using the bit-order control codes; no cached copy is kept.
        /// </summary>
        public SPIBitOrder BitOrder
        {
            get
            {
                uint ret;
                byte[] buffer = new byte[4];

                if (!hSPI.DeviceIOControl(IOCTL_SERIAL_GET_BITORDER, ref buffer, buffer.Length, ref buffer, 0))
                    throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_GET_BITORDER failed");

                ret = FentetorMath.BuffToUint(buffer, 0, true);
                return (SPIBitOrder)ret;
            }
            set
            {
                if (!Enum.IsDefined(typeof(SPIBitOrder), value))
                    throw new Exception("[SPI]DeviceIOControl Invalid value");

                byte[] buffer = new byte[4];
                FentetorMath.UintToBuff(buffer, 0, (uint)value, true);
                if (!hSPI.DeviceIOControl(IOCTL_SERIAL_SET_BITORDER, ref buffer, buffer.Length, ref buffer, 0))
                    throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SET_BITORDER failed");
            }
        }

        /// <summary>
        /// The setter writes 4 × value as the line rate and keeps the saved timeouts. It updates
        /// SPIdcb and the cache only after SetCommState succeeds.
        /// </summary>
        public override unsafe uint BitRate
        {
            get
            {
                return InternalBitRate;
            }
            set
            {
                if (value < 0)
                    throw new Exception("[SPI]DeviceIOControl Invalid value");

                DCB LocalSPIdcb = SPIdcb;
                COMMTIMEOUTS LocalSPIcommtimeouts = SPIcommtimeouts;

                // Re-reading the state keeps the driver's other settings and overrides only
                // BaudRate.
                GetCommState(hSPI.FileHandle, &LocalSPIdcb);
                LocalSPIdcb.BaudRate = 4 * value;
                if (!SetCommState(hSPI.FileHandle, &LocalSPIdcb))
                    throw new Exception("[SPI]SetCommState failed");

                // save DCB and COMMTIMEOUTS
                SPIdcb = LocalSPIdcb;
                SPIcommtimeouts = LocalSPIcommtimeouts;
                InternalBitRate = value;
            }
        }

        /// <summary>
        /// Passes NumBytes as both the input and output size of one transfer control call, so both
        /// arrays must be at least NumBytes long. Returns the driver's reported byte count, with -1
        /// turned into an exception; a NumBytes of 0 is passed through.
        /// </summary>
        public override int Transfer(ref byte[] InBuffer, ref byte[] OutBuffer, int NumBytes)
        {
            if (InBuffer == null)
                throw new Exception("[SPI]DeviceIOControl InBuffer is null");

            if (OutBuffer == null)
                throw new Exception("[SPI]DeviceIOControl OutBuffer is null");

            if (NumBytes < 0)
                throw new Exception("[SPI]DeviceIOControl Invalid NumBytes value");

            int val = hSPI.DeviceIOControl_BytesRead(IOCTL_SERIAL_SPI_TRANSFER, ref InBuffer, NumBytes, ref OutBuffer, NumBytes);
            if (val == -1)
                throw new Exception("[SPI]DeviceIOControl IOCTL_SERIAL_SPI_TRANSFER failed");

            return val;
        }
    }
}
