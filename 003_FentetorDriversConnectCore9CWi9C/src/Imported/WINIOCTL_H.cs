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
        METHOD_IN_DIRECT = 1,
        METHOD_OUT_DIRECT = 2,
        METHOD_NEITHER = 3,
    }

    public enum AccessType : uint
    {
        FILE_ANY_ACCESS = 0,
        FILE_READ_ACCESS = 1,
        FILE_WRITE_ACCESS = 2,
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
        FILE_SHARE_READ = 1,
        FILE_SHARE_WRITE = 2,
    }

    public enum CreationDisposition : uint
    {
        CREATE_NEW = 1,
        CREATE_ALWAYS = 2,
        OPEN_EXISTING = 3,
        OPEN_ALWAYS = 4,
        TRUNCATE_EXISTING = 5,
    }

    [Flags]
    public enum FileAttrib : uint
    {
        Zero = 0,
        NONE = 0,
        FILE_ATTRIBUTE_NORMAL = 0x80,
    }

    /// <summary>
    /// The control-code macro of winioctl.h.
    /// </summary>
    public class WINIOCTL_H
    {
        public static uint CTL_CODE(DeviceType DeviceType, uint Function, MethodType Method, AccessType Access)
        {
            return ((uint)DeviceType << 16) | ((uint)Access << 14) | (Function << 2) | (uint)Method;
        }
    }
}
