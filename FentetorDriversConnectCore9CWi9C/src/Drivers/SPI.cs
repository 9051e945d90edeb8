using System;

namespace Fentetor.Drivers
{
    /// <summary>
    /// An SPI port of a board.
    /// </summary>
    public abstract class SPI
    {
        public enum SPIPort : uint
        {
            SPI1 = 1,
            SPI2 = 2,
            SPI3 = 3,
            SPI4 = 4,
        }

        public enum SPIMode : uint
        {
            Mode0 = 0,
            Mode1 = 1,
            Mode2 = 2,
            Mode3 = 3,
        }

        public abstract SPIMode Mode { get; set; }

        public abstract uint BitRate { get; set; }

        public abstract int Transfer(ref byte[] InBuffer, ref byte[] OutBuffer, int NumBytes);
    }
}
