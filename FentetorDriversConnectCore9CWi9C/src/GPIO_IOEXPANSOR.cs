/*
 * Controls one pin of an eight-bit I2C expander through four one-byte registers: input, output,
 * polarity inversion and configuration. ConfigIO sets the chip and address length once; later
 * accesses only switch the register address. Each change reads the register byte, alters this
 * pin's bit and writes the byte back, so the other seven pins keep their state. IrqMode, Block and
 * Wait always throw.
 */
using System;
using Fentetor.Common;

namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360 {
	/// <summary>
	/// Summary description for GPIO_IOEXPANSOR.
	/// </summary>
	public class GPIO_IOEXPANSOR : Fentetor.Drivers.GPIO {
		#region Private Fields

		/// <summary>
		/// Chip address and register indices; the register index is sent as a one-byte address.
		/// </summary>
		private const byte CFG_I2C_GPIO_EXP_ADDR = 0x20; 
		private const uint CFG_I2C_GPIO_EXP_ADDR_LEN = 1;
		private const uint I2C_READ_INPUT = 0x0;
		private const uint I2C_RW_OUTPUT = 0x1;
		private const uint I2C_RW_POL_INVERT = 0x2;
		private const uint I2C_RW_CONFIG = 0x3;


		/// <summary>
		/// Bit mask for this pin in every register byte, set once by ConfigIO; pin 3 gives 1
		/// &lt;&lt; 3 = 0x08.
		/// </summary>
		byte IO_PinNumber;

		private uint direction;

		/// <summary>
		/// Per-instance helper; Chip and AddressLength are set only in ConfigIO, so the properties
		/// rely on a constructor having run it.
		/// </summary>
		I2C I2CFunctions = new I2C();

		#endregion

		#region Constructor

		/// <summary>
		/// The default configuration is an output driven low.
		/// </summary>
		public GPIO_IOEXPANSOR(uint PinNumber)
		{

			ConfigIO( (PinNumber) , (uint)DirectionValue.Output, (uint)IoValue.Low);
		}

		public GPIO_IOEXPANSOR(uint PinNumber, DirectionValue PinDirection)
		{

			ConfigIO( (PinNumber) , (uint)PinDirection, (uint)IoValue.Low);
		}

		public GPIO_IOEXPANSOR(uint PinNumber, DirectionValue PinDirection, IoValue PinValue)
		{

			ConfigIO( (PinNumber) , (uint)PinDirection, (uint)PinValue);
		}

		#endregion

		#region Private Computing Functions

		private void ConfigIO (uint PinNumber, uint PinDirection, uint PinValue)
		{
			byte[] buff = new byte[1];

			// Only pins 0 to 7 are accepted; larger numbers throw before any bus access.
			if (PinNumber > 7 || PinNumber < 0) 
				throw new ArgumentException ();

			IO_PinNumber = (byte) ( 1 << (byte) PinNumber);

			I2CFunctions.Chip = CFG_I2C_GPIO_EXP_ADDR;
			I2CFunctions.Address = I2C_RW_CONFIG;
			I2CFunctions.AddressLength = CFG_I2C_GPIO_EXP_ADDR_LEN;
			I2CFunctions.Read(ref buff, 1);

			// In the configuration register a set bit marks an input and a cleared bit an output,
			// the same mapping the Direction getter decodes; for inputs PinValue is not used.
			if (PinDirection == (uint)DirectionValue.Input) 
			{
				buff[0] = (byte) (buff[0] | IO_PinNumber);
				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");
				return;
			}
			else if (PinDirection == (uint)DirectionValue.Output) 
			{
				// The direction is written as output before the output level is set.
				buff[0] = (byte) (buff[0] & ~IO_PinNumber);
				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");

				// The output level is based on the output register, so the other pins keep their
				// output levels.
				I2CFunctions.Address = I2C_RW_OUTPUT;
				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");
				if (PinValue == (uint)IoValue.Low)	
					buff[0] = (byte) (buff[0] & ~IO_PinNumber);
				else if (PinValue == (uint)IoValue.High) 
					buff[0] = (byte) (buff[0] | IO_PinNumber);
				else 
					throw new ArgumentException ();

				I2CFunctions.Address = I2C_RW_OUTPUT;
				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");
			}
			else 
			{
				throw new ArgumentException ();
			}
		}

		#endregion

		#region Public Properties

		public override DirectionValue Direction
		{ 
			get
			{ 
				// A set bit in the configuration register reads as Input, a cleared bit as Output.
				byte[] buff = new byte[1];

				I2CFunctions.Address = I2C_RW_CONFIG;

				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");

				if ((buff[0] & IO_PinNumber) == IO_PinNumber)
					return DirectionValue.Input;
				else 
					return DirectionValue.Output;
			}

			set
			{ 
				// Out-of-range directions throw after the register read but before any write.
				byte[] buff = new byte[1];

				this.direction = (uint)value;

				I2CFunctions.Address = I2C_RW_CONFIG;


				I2CFunctions.Read(ref buff, 1);

				if (direction == (uint)DirectionValue.Input) 
					buff[0] = (byte) (buff[0] | IO_PinNumber);
				else if (direction == (uint)DirectionValue.Output) 
					buff[0] = (byte) (buff[0] & ~IO_PinNumber);
				else 
					throw new ArgumentException ();
				
				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");

			}
			
		}

		public override IrqValue IrqMode
		{ 
			get {
				throw new Exception("[GPIO_IOEXPANSOR]Irq not supported"); 
			}
			set { 
				throw new Exception("[GPIO_IOEXPANSOR]Irq not supported"); 
			}
		}


		public override bool Block
		{ 
			get {
				throw new Exception("[GPIO_IOEXPANSOR]Block not supported"); 
			}
			set { 
				throw new Exception("[GPIO_IOEXPANSOR]Block not supported"); 
			}
		}


		public override IoValue Value
		{ 
			get 
			{
				// Reads the input register, not the output register written by the setter.
				byte[] buff = new byte[1];
				
				I2CFunctions.Address = I2C_READ_INPUT;

				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");

				if ((buff[0] & IO_PinNumber) == IO_PinNumber) 
					return IoValue.High;
				else 
					return IoValue.Low;
			}
			set
			{
									
				byte[] buff = new byte[1];
				
				// The output register is read, changed at this pin and written back, so the other
				// pins keep their output levels.
				I2CFunctions.Address = I2C_RW_OUTPUT;

				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");

				if (value == IoValue.Low) 
					buff[0] = (byte) (buff[0] & ~IO_PinNumber);
				else if (value == IoValue.High) 
					buff[0] = (byte) (buff[0] | IO_PinNumber);
				else 
					throw new ArgumentException ();

				I2CFunctions.Address = I2C_RW_OUTPUT;
				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");
			}
		}

		//
		// Summary:
		// Property that gets or sets the polarity inversion of the pin.
		//
		public bool Invert 
		{
			get
			{
				// The pin's bit in the polarity register is set when inversion is on.
				byte[] buff = new byte[1];

				I2CFunctions.Address = I2C_RW_POL_INVERT;

				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");

				if ((buff[0] & IO_PinNumber) == IO_PinNumber) 
					return true;

				return false;
			}

			set
			{
				// Read-modify-write of the polarity register: true sets this pin's bit, false
				// clears it.
				byte[] buff = new byte[1];

				I2CFunctions.Address = I2C_RW_POL_INVERT;

				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");
				
				if (value) 
					buff[0] = (byte) (buff[0] | IO_PinNumber);
				else 
					buff[0] = (byte) (buff[0] & ~IO_PinNumber);

				if(!I2CFunctions.Write(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Write failed");
			}
		}
		#endregion

		#region GPIO Members

		public override bool Wait()
		{
			throw new Exception("[GPIO_IOEXPANSOR]Wait method not supported"); 
		}

		public override bool Poll(Fentetor.Drivers.GPIO.IoValue value, uint tries, int sleep)
		{
			// tries is unsigned, so only 0 throws; sleep is in milliseconds.
			if (tries <= 0)
				throw new Exception("[GPIO_IOEXPANSOR]Invalid tries value");
			if (sleep < 0)
				throw new Exception("[GPIO_IOEXPANSOR]Invalid sleep value");

			byte[] buff = new byte[1];

			// Set once before the loop because nothing in the loop changes the register address.
			I2CFunctions.Address = I2C_READ_INPUT;

			// Compares this pin's input bit with value and sleeps after each miss; tries 3 and
			// sleep 10 spend about 30 ms sleeping before returning false.
			for (int i=0; i < tries; i++){
				if(!I2CFunctions.Read(ref buff, 1))
					throw new Exception("[GPIO_IOEXPANSOR]Read failed");

				if ((buff[0] & IO_PinNumber) == IO_PinNumber) {
					if (value == IoValue.High)
						return true;
				}
				else 
				{
					if (value == IoValue.Low)
						return true;
				}
				System.Threading.Thread.Sleep(sleep);
			}
			return false;
		}

		#endregion

	}
}
