/*
 * Names the Win32 numbers used to open drivers and build their control codes; CTL_CODE packs them
 * into one 32-bit code.
 */
using System;

namespace Fentetor.Imported
{
    public enum DeviceType : uint
    {
        FILE_DEVICE_SERIAL_PORT = 0x0000001b,
        FILE_DEVICE_BUS_EXTENDER = 0x0000002a,
        FILE_DEVICE_I2C = 0x00008000,
    }

    public enum MethodType : uint
    {
        METHOD_BUFFERED = 0,
    }

    public enum AccessType : uint
    {
        FILE_ANY_ACCESS = 0,
    }

    [Flags]
    public enum GenericAccessRights : uint
    {
        GENERIC_READ = 0x80000000,
        GENERIC_WRITE = 0x40000000,
    }

    [Flags]
    public enum ShareMode : uint
    {
        Zero = 0,
        NONE = 0,
    }

    public enum CreationDisposition : uint
    {
        OPEN_EXISTING = 3,
    }

    [Flags]
    public enum FileAttrib : uint
    {
        Zero = 0,
        NONE = 0,
    }

    /// <summary>
    /// The control-code macro of winioctl.h.
    /// </summary>
    public class WINIOCTL_H
    {
        public static uint CTL_CODE(DeviceType DeviceType, uint Function, MethodType Method, AccessType Access)
        {
            // The device type fills bits 16-31, access bits 14-15, function bits 2-13 and method
            // bits 0-1. For example, the I2C type with function 1, buffered and any access, gives
            // 0x80000004. A function above 0xFFF would spill into the access bits.
            return ((uint)DeviceType << 16) | ((uint)Access << 14) | (Function << 2) | (uint)Method;
        }
    }
}
