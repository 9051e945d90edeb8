using System;

namespace Fentetor.Drivers
{
    /// <summary>
    /// An I2C bus master.
    /// </summary>
    public abstract class I2C
    {
        public abstract bool Read(ref byte[] Buffer, int count);

        public abstract bool Write(ref byte[] Buffer, int count);
    }
}
