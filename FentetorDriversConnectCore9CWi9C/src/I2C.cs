/*
 * Drives an I2C bus through the device opened as "I2C1:". It packs the chip number, register
 * address, address length, a data buffer and a count into a 20-byte message and hands it to the
 * driver with a read or write control code. The open handle is static, so every instance shares
 * it, and only the first constructor to find it unopened opens it. Chip, Address and AddressLength
 * fill a per-instance message record. Read and Write copy that record, attach the data and
 * serialize it through a scratch layout object, then issue the control code and parse the returned
 * bytes back into the record and the caller's buffer.
 */
using System;
using System.Text;

using Fentetor.Common;
using Fentetor.Imported;
using Fentetor.Drivers;


namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360
{
    public class I2C : Fentetor.Drivers.I2C
    {
        /// <summary>
        /// Shared by all instances; the constructor takes a FileHandle of -1 to mean the device is
        /// not open yet.
        /// </summary>
        static DriverIO hI2C = new DriverIO();

        /// <summary>
        /// Built from the I2C device type with function numbers 2048 for write and 2049 for read,
        /// buffered method and any access; each getter recomputes its code.
        /// </summary>
        static uint IOCTL_I2C_WRITE { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_I2C, 2048, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_I2C_READ { get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_I2C, 2049, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }

        /// <summary>
        /// Plain managed form of one transfer; Read and Write work on a copy of it and store the
        /// parsed reply back.
        /// </summary>
        private struct I2CMessage
        {
            public uint chip;
            public uint addr;
            public uint alen;
            public byte[] buffer;
            public int count;
        }

        /// <summary>
        /// Holds the settings from Chip, Address and AddressLength between calls, and whatever the
        /// last successful transfer returned.
        /// </summary>
        I2CMessage I2CM;

        /// <summary>
        /// Fixed 20-byte layout of the message passed to the driver: chip at offset 0, addr at 4,
        /// alen at 8, the data structure attached at 12 and count at 16, each integer written as 4
        /// bytes.
        /// </summary>
        private class I2C_MESSAGE
        {
            private StructBuilder pBuffer;
            private StructBuilder cStruct;

            public I2C_MESSAGE()
            {
                cStruct = new StructBuilder(20);
                pBuffer = new StructBuilder(1); 
            }

            public UInt32 chip
            {
                get
                {
                    byte[] Value = new byte[4];

                    cStruct.Get(0, 4, ref Value);

                    return (uint)FentetorMath.BuffToInt(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[4];

                    FentetorMath.UintToBuff(Value, 0, value, true);

                    cStruct.Set(0, Value);
                }
            }

            public UInt32 addr
            {
                get
                {
                    byte[] Value = new byte[4];

                    cStruct.Get(4, 4, ref Value);

                    return (uint)FentetorMath.BuffToInt(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[4];

                    FentetorMath.UintToBuff(Value, 0, value, true);

                    cStruct.Set(4, Value);
                }
            }

            public UInt32 alen
            {
                get
                {
                    byte[] Value = new byte[4];

                    cStruct.Get(8, 4, ref Value);

                    return (uint)FentetorMath.BuffToInt(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[4];

                    FentetorMath.UintToBuff(Value, 0, value, true);

                    cStruct.Set(8, Value);
                }
            }

            public int count
            {
                get
                {
                    byte[] Value = new byte[4];

                    cStruct.Get(16, 4, ref Value);

                    return FentetorMath.BuffToInt(Value, 0, true);
                }
                set
                {
                    byte[] Value = new byte[4];

                    FentetorMath.IntToBuff(Value, 0, value, true);

                    cStruct.Set(16, Value);
                }
            }

            public byte[] buffer
            {
                get
                {
                    byte[] Value = new byte[pBuffer.GetSize()];

                    pBuffer.Get(0, pBuffer.GetSize(), ref Value);

                    return Value;
                }
                set
                {
                    pBuffer.Set(0, value);

                    // Attaching the data structure at offset 12 is what links the data bytes into
                    // the serialized message, so buffer must be set before GetBytes.
                    cStruct.SetStruct(12, pBuffer);
                }
            }

            /// <summary>
            /// Returns the whole 20-byte message as currently laid out in cStruct.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] data = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref data);

                return data;
            }

            /// <summary>
            /// Overwrites the layout from offset 0 with the driver's reply, so the property getters
            /// then read the new values.
            /// </summary>
            public void SetBytes(byte[] data)
            {
                cStruct.Set(0, data);
            }
        }

        /// <summary>
        /// Scratch layout reused by both conversions; it keeps the fields of whichever message was
        /// last packed or parsed.
        /// </summary>
        I2C_MESSAGE I2C_M = new I2C_MESSAGE();

        public I2C()
        {
             if (hI2C.FileHandle == (IntPtr)(-1) && !hI2C.CreateFile("I2C1:", GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE,
                ShareMode.NONE, CreationDisposition.OPEN_EXISTING, FileAttrib.NONE))
                throw new Exception("[I2C]CreateFile failed");
        }

        /// <summary>
        /// Every field, including buffer, is written before serializing, so no value from an
        /// earlier message is left in the returned bytes.
        /// </summary>
        private byte[] ConvertI2CMtoBuffer(I2CMessage i2cM)
        {
            this.I2C_M.chip = i2cM.chip;
            this.I2C_M.alen = i2cM.alen;
            this.I2C_M.addr = i2cM.addr;
            this.I2C_M.buffer = i2cM.buffer;
            this.I2C_M.count = i2cM.count;

            return I2C_M.GetBytes();
        }

        /// <summary>
        /// Expects bytes in the same 20-byte layout; the data comes back through the structure
        /// attached at offset 12 rather than being sliced from the incoming array here.
        /// </summary>
        private I2CMessage ConvertBuffertoI2CM(byte[] buffer)
        {
            I2CMessage i2cM = new I2CMessage();

            I2C_M.SetBytes(buffer);

            i2cM.chip = I2C_M.chip;
            i2cM.alen = I2C_M.alen;
            i2cM.addr = I2C_M.addr;
            i2cM.buffer = I2C_M.buffer;
            i2cM.count = I2C_M.count;

            return i2cM;
        }

        /// <summary>
        /// Chip, Address and AddressLength only change the stored record; they reach the driver on
        /// the next Read or Write.
        /// </summary>
        public UInt32 Chip
        {
            get
            {
                return I2CM.chip;
            }
            set
            {
                I2CM.chip = value;
            }
        }

        public UInt32 Address
        {
            get
            {
                return I2CM.addr;
            }
            set
            {
                I2CM.addr = value;
            }
        }

        public UInt32 AddressLength
        {
            get
            {
                return I2CM.alen;
            }
            set
            {
                I2CM.alen = value;
            }
        }

        #region derived members

        /// <summary>
        /// Sends the stored chip, address and address length under the read control code, with the
        /// caller's array as data and a count field of 1. The count argument is only checked for
        /// being non-negative. On success, the parsed reply replaces the stored record and Buffer
        /// is replaced by the data read back, so the caller's array reference changes. If the
        /// driver call fails, it returns false and leaves both unchanged.
        /// </summary>
        public override bool Read(ref byte[] Buffer, int count)
        {
            if (Buffer == null)
                throw new Exception("[SPI]DeviceIOControl Buffer is null");

            if (count < 0)
                throw new Exception("[SPI]Invalid count value");

            byte[] TempData; // temporary data

            I2CMessage i2cM = I2CM;

            i2cM.buffer = Buffer;
            i2cM.count = 1;

            TempData = ConvertI2CMtoBuffer(i2cM);

            // The serialized message goes in as input with an output length of 0, and the same
            // array is then parsed as the reply.
            if (!hI2C.DeviceIOControl(IOCTL_I2C_READ, ref TempData, TempData.Length, ref TempData, 0))
                return false;

            i2cM = ConvertBuffertoI2CM(TempData);
            I2CM = i2cM;
            Buffer = I2CM.buffer;

            return true;
        }

        /// <summary>
        /// Same round trip as Read, but with the write control code. On success, the stored record
        /// and the caller's Buffer reference are replaced from the reply. Buffer needs at least one
        /// element, because Buffer[0] is indexed.
        /// </summary>
        public override bool Write(ref byte[] Buffer, int count)
        {
            if (Buffer == null)
                throw new Exception("[SPI]DeviceIOControl Buffer is null");

            if (count < 0)
                throw new Exception("[SPI]Invalid count value");

            byte[] TempData; // temporary data

            I2CMessage i2cM = I2CM;

            // Only Buffer[0] is sent, in a message buffer of its own.
            i2cM.buffer = new byte[] { Buffer[0] };
            i2cM.count = 1;

            TempData = ConvertI2CMtoBuffer(i2cM);

            if (!hI2C.DeviceIOControl(IOCTL_I2C_WRITE, ref TempData, TempData.Length, ref TempData, 0))
                return false;

            i2cM = ConvertBuffertoI2CM(TempData);
            I2CM = i2cM;
            Buffer = I2CM.buffer;

            return true;
        }

        #endregion
    }
}
