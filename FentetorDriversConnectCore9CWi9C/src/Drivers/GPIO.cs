using System;

namespace Fentetor.Drivers
{
    /// <summary>
    /// A general purpose I/O pin of a board.
    /// </summary>
    public abstract class GPIO
    {
        public enum DirectionValue
        {
            Input = 0,
            Output = 1,
        }

        public enum IoValue
        {
            Low = 0,
            High = 1,
        }

        public enum IrqValue
        {
            IRQ_LOW = 0,
            IRQ_HIGH = 1,
            IRQ_FALLING = 2,
            IRQ_RISING = 3,
        }

        public abstract DirectionValue Direction { get; set; }

        public abstract IrqValue IrqMode { get; set; }

        public abstract bool Block { get; set; }

        public abstract IoValue Value { get; set; }

        /// <summary>
        /// Waits for the pin's interrupt.
        /// </summary>
        public abstract bool Wait();

        /// <summary>
        /// Reads the pin up to tries times, sleep milliseconds apart, until it reads value.
        /// </summary>
        public abstract bool Poll(IoValue value, uint tries, int sleep);
    }
}
