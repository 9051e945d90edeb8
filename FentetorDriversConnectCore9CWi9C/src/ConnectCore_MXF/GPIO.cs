using System;

namespace Fentetor.Drivers.ConnectCore_MXF
{
    /// <summary>
    /// A GPIO pin of the i.MX51 / i.MX53 ConnectCore modules, named by its port (bank of 32 pins)
    /// and its pin in that port; it talks to the same "PIO1:" driver as the 9C pins, with the pin
    /// numbered port * 32 + pin.
    /// </summary>
    public class GPIO : Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360.GPIO
    {
        private const uint PINS_PER_PORT = 32;

        public enum Port : uint
        {
            Port0 = 0,
            Port1 = 1,
            Port2 = 2,
            Port3 = 3,
            Port4 = 4,
            Port5 = 5,
            Port6 = 6,
        }

        public GPIO(Port PinPort, uint PinNumber, DirectionValue PinDirection, IoValue PinValue)
            : base((uint)PinPort * PINS_PER_PORT + PinNumber, PinDirection, PinValue)
        {
        }
    }
}
