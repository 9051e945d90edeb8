/*
 * Drives a single pin through a device that is opened by name and shared by every instance through
 * one static handle. Each instance keeps a cached five-field message for its pin. Every operation
 * copies that message, changes fields, serializes it to bytes and hands it to the device with
 * DeviceIOControl, ReadFile or WriteFile. The copy is stored back only after the call succeeds.
 * Input/output pins are configured through ConfigIO and interrupt pins inline in their
 * constructor; later setters resend the message with the release-then-config code pair or the
 * block code.
 */
using System;
using Fentetor.Common;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360 {
	/// <summary>
	/// Summary description for GPIO.
	/// </summary>
	public class GPIO : Fentetor.Drivers.GPIO {
		#region Private Fields
		/// <summary>
		/// Cached message for this pin; every method edits a local copy and assigns it back only
		/// after the device call returns, so a failed call leaves this at its last successful
		/// state.
		/// </summary>
		private GPIOMessageNS9XXX gpioM;
		/// <summary>
		/// Static, so all pins share one handle; the constructors open it only while FileHandle
		/// still equals -1, and later instances reuse it.
		/// </summary>
		static DriverIO hGPIO = new DriverIO();

		/// <summary>
		/// Trigger bits in uiFlags: bit 1 is set for RISING and FALLING, bit 2 for LOW and FALLING,
		/// as the switches and the IrqMode getter map them.
		/// </summary>
		private const uint FLAG_INTR_LEVEL = 1;
		private const uint FLAG_INTR_INVER = 2;

		private const uint GPIO_UNCONFIG = 0;
		private const uint GPIO_INPUT = 1;
		private const uint GPIO_OUTPUT = 2;

		/// <summary>
		/// uiMode value that only the IrqValue constructor sets; Wait refuses to run without it,
		/// and the Direction getter throws on it.
		/// </summary>
		private const uint GPIO_IRQ = 3;

		private uint direction;
		private uint irqmode;
		
		#endregion

		#region Private Structures
		/// <summary>
		/// Managed form of the message; the field order matches the byte offsets written by
		/// ConvertGpioMtoBuffer.
		/// </summary>
		private struct GPIOMessageNS9XXX {
			public uint uiPin;
			public uint uiMode;
			public bool bBlock;
			public uint uiFlags;
			public uint uiValue;		
		}

		#endregion

	#region Private Functions

		/// <summary>
		/// All four codes share device type, buffered method and access, and differ only in the
		/// function number that CTL_CODE packs in.
		/// </summary>
		private static uint IOCTL_GPIO_CONFIG { 
			get {
				return WINIOCTL_H.CTL_CODE(
					DeviceType.FILE_DEVICE_BUS_EXTENDER, 
					2050, 
					MethodType.METHOD_BUFFERED, 
					AccessType.FILE_ANY_ACCESS);
			}
		}

		private static uint IOCTL_GPIO_WAIT_FOR_IRQ { 
			get {
				return WINIOCTL_H.CTL_CODE(
					DeviceType.FILE_DEVICE_BUS_EXTENDER, 
					2051, 
					MethodType.METHOD_BUFFERED, 
					AccessType.FILE_ANY_ACCESS);
			}
		}

		private static uint IOCTL_GPIO_RELEASE { 
			get {
				return WINIOCTL_H.CTL_CODE(
					DeviceType.FILE_DEVICE_BUS_EXTENDER, 
					2052, 
					MethodType.METHOD_BUFFERED, 
					AccessType.FILE_ANY_ACCESS);	
			}
		}

		private static uint IOCTL_GPIO_BLOCK { 
			get {
				return WINIOCTL_H.CTL_CODE(
					DeviceType.FILE_DEVICE_BUS_EXTENDER, 
					2053, 
					MethodType.METHOD_BUFFERED, 
					AccessType.FILE_ANY_ACCESS);
			}
		}

		#endregion
		
	#region Constructor
		/// <summary>
		/// Configures the pin as an input with value 0.
		/// </summary>
		public GPIO(uint PinNumber)
			: base(){

				ConfigIO (PinNumber, GPIO_INPUT, 0);
		}

		public GPIO(uint PinNumber, DirectionValue PinDirection)
			: base(){

				ConfigIO (PinNumber, (uint)PinDirection, 0);
		}

		public GPIO(uint PinNumber, DirectionValue PinDirection, IoValue PinValue)
			: base(){

				ConfigIO (PinNumber, (uint)PinDirection, (uint)PinValue);
			}

		/// <summary>
		/// Configures an interrupt pin: mode GPIO_IRQ, not blocking, value 0, with trigger flags
		/// from IrqMode; only this constructor makes Wait usable.
		/// </summary>
		public GPIO(uint PinNumber, IrqValue IrqMode)
			: base(){

				GPIOMessageNS9XXX gpioM=this.gpioM;

				//Opening driver.

				if (hGPIO.FileHandle == new IntPtr(-1))
					if (!hGPIO.CreateFile("PIO1:",
						GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE,
						ShareMode.Zero,
						CreationDisposition.OPEN_EXISTING,
						FileAttrib.Zero))
						throw new Exception("[GPIO]CreateFile failed");

				gpioM.uiPin=PinNumber;
				gpioM.bBlock=false;
				gpioM.uiFlags=0;
				gpioM.uiValue=0;
			
				gpioM.uiMode=GPIO_IRQ;
			


				//Config flags
				switch (IrqMode)
				{
					// ~3u clears the two trigger bits and keeps any higher ones; from 0,
					// IRQ_FALLING gives (0 & ~3) | (1 | 2) = 3, RISING 1, LOW 2, HIGH 0.
					case IrqValue.IRQ_LOW:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | FLAG_INTR_INVER;
						break;
					case IrqValue.IRQ_HIGH:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u);
						break;
					case IrqValue.IRQ_FALLING:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | (FLAG_INTR_LEVEL | FLAG_INTR_INVER);
						break;
					case IrqValue.IRQ_RISING:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | FLAG_INTR_LEVEL;
						break;
					default:
						// An undefined enum value is rejected before anything is sent, but after
						// the device may have been opened.
						throw new ArgumentException();
				}

				//Convert GPIOMessageNS9XXX to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM) ;

				// Output length is 0, so the call only delivers the message; the instance cache is
				// updated below only when it returns true.
				if (!hGPIO.DeviceIOControl(
					IOCTL_GPIO_CONFIG, 
					ref InBuff, 
					InBuff.Length, 
					ref InBuff, 
					0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_CONFIG failed");
				}

				this.gpioM = gpioM;
				
		}

		#endregion

	#region Public Methods
		/// <summary>
		/// Checks that PinValue is 0 or 1 and sends it as the configured level.
		/// </summary>
		private void ConfigIO (uint PinNumber, uint PinDirection, uint PinValue){

			GPIOMessageNS9XXX gpioM=this.gpioM;

			//Opening driver.

			if (hGPIO.FileHandle == new IntPtr(-1))
				if (!hGPIO.CreateFile("PIO1:",
					GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE,
					ShareMode.Zero,
					CreationDisposition.OPEN_EXISTING,
					FileAttrib.Zero))
					throw new Exception("[GPIO]CreateFile failed");

			gpioM.uiPin = PinNumber;
			
			//Config of Pin values.
			if (PinValue != 0 && PinValue != 1){
					throw new ArgumentException();
			} else {
				gpioM.uiValue = PinValue;
			}

			
			//Config of Pin direction.
			if (PinDirection == (uint)DirectionValue.Input) 
				gpioM.uiMode = GPIO_INPUT;
			else if (PinDirection == (uint)DirectionValue.Output) 
				gpioM.uiMode = GPIO_OUTPUT;
			else 
				throw new ArgumentException();

			// Flags are cleared, so a pin configured here never carries interrupt trigger bits.
			gpioM.bBlock = false;
			gpioM.uiFlags = 0;

			//Convert GPIOMessageNS9XXX to byte[]
			byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

			if (!hGPIO.DeviceIOControl(
				IOCTL_GPIO_CONFIG, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_CONFIG failed");
				}

			this.gpioM = gpioM;

		}
		
		/// <summary>
		/// Writes the five fields as 4-byte words at offsets 0, 4, 8, 12 and 16 of a 24-byte
		/// builder, with bBlock as 1 or 0; the array length is whatever the builder reports as its
		/// size.
		/// </summary>
		private byte[] ConvertGpioMtoBuffer(GPIOMessageNS9XXX gpioM){

			StructBuilder myStruct=new StructBuilder(24);//uiPin+ uiMode + bBlock + uiFlags + uiValue
			byte[] RetBuff;
			byte[] pinBuffer=new byte[4];
			byte[] modeBuffer=new byte[4];
			byte[] blockBuffer=new byte[4];	//C++ bool = 4 byte
			byte[] flagsBuffer=new byte[4];
			byte[] valueBuffer=new byte[4];

			// Convert uiPin
			FentetorMath.UintToBuff(pinBuffer,0,gpioM.uiPin,true);
			myStruct.Set(0,pinBuffer,sizeof(uint));
			// Convert uiMode
			FentetorMath.UintToBuff(modeBuffer,0,gpioM.uiMode,true);
			myStruct.Set(sizeof(uint),modeBuffer,sizeof(uint));
			// Convert bBlock
			if (gpioM.bBlock==false)
				FentetorMath.UintToBuff(blockBuffer,0,0,true);
			else 
				FentetorMath.UintToBuff(blockBuffer,0,1,true);
			myStruct.Set(sizeof(uint)*2,blockBuffer,sizeof(uint));
			// Convert uiFlags
			FentetorMath.UintToBuff(flagsBuffer,0,gpioM.uiFlags,true);
			myStruct.Set(sizeof(uint)*3,flagsBuffer,sizeof(uint));
			// Convert uiValue
			FentetorMath.UintToBuff(valueBuffer,0,gpioM.uiValue,true);
			myStruct.Set(sizeof(uint)*4,valueBuffer,sizeof(uint));
			// Convert all 
			RetBuff = new byte[myStruct.GetSize()];
			myStruct.Get(0,ref RetBuff);

			return RetBuff;
		}

		/// <summary>
		/// Reads the same offsets back; the bBlock word maps to true only when it is exactly 1, any
		/// other value gives false.
		/// </summary>
		private GPIOMessageNS9XXX ConvertBuffertoGpioM (byte[] buffer){

			StructBuilder myStruct=new StructBuilder(24);
			GPIOMessageNS9XXX gpioM;

			// Convert uiPin
			gpioM.uiPin=FentetorMath.BuffToUint(buffer,0,true);
			// Convert uiMode
			gpioM.uiMode=FentetorMath.BuffToUint(buffer,sizeof(uint),true);
			// Convert bBlock
			uint bBlock=FentetorMath.BuffToUint(buffer,sizeof(uint)*2,true);
			if (bBlock==1)
				gpioM.bBlock=true;
			else 
				gpioM.bBlock=false;
			
			// Convert uiFlags
			gpioM.uiFlags=FentetorMath.BuffToUint(buffer,sizeof(uint)*3,true);
			// Convert uiValue
			gpioM.uiValue=FentetorMath.BuffToUint(buffer,sizeof(uint)*4,true);
			
			return gpioM;
		}

		#endregion	
		#region Public Properties
		public override Fentetor.Drivers.GPIO.DirectionValue Direction { 
			get { 

				// ReadFile fills a buffer preloaded with the cached message, and the decoded
				// result replaces the cache before the mode is checked.
				GPIOMessageNS9XXX gpioM=this.gpioM;

				//Convert the messages to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				if (hGPIO.ReadFile(InBuff, InBuff.Length) == -1)
					throw new Exception("[GPIO]ReadFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;

				if (gpioM.uiMode == GPIO_INPUT) return DirectionValue.Input;
				if (gpioM.uiMode == GPIO_OUTPUT) return DirectionValue.Output;

				// Reached for GPIO_IRQ or any other mode word; the cache has already been
				// overwritten with the read result.
				throw new Exception("[GPIO]Not defined DirectionValue");
			}

			set { 

				GPIOMessageNS9XXX gpioM=this.gpioM;

				this.direction=(UInt32)value;

				if (direction == (uint)DirectionValue.Input) 
					gpioM.uiMode = GPIO_INPUT;
				else if (direction == (uint)DirectionValue.Output) 
					gpioM.uiMode = GPIO_OUTPUT;
				else 
					throw new ArgumentException();

			//Convert GPIOMessageNS9XXX to byte[]
			byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

			// Release is sent first, then config; if release succeeds but config fails the cache
			// keeps the old mode. The cached flags and value are resent unchanged, and an
			// interrupt pin switched here loses GPIO_IRQ, so Wait then throws.
			if (!hGPIO.DeviceIOControl(
				IOCTL_GPIO_RELEASE, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_RELEASE failed");
				}

			if (!hGPIO.DeviceIOControl(
				IOCTL_GPIO_CONFIG, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_CONFIG failed");
				}

				this.gpioM = gpioM;
			}
		}

		public override IrqValue IrqMode { 
			get { 

				// Bits above the two trigger bits in the read flags do not affect the decoded
				// mode.
				GPIOMessageNS9XXX gpioM=this.gpioM;

				//Convert the messages to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				if (hGPIO.ReadFile(InBuff, InBuff.Length) == -1)
					throw new Exception("[GPIO]ReadFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;

				// This decoding is the reverse of the switch in the setter and in the IRQ
				// constructor.
				if ((FLAG_INTR_LEVEL==(gpioM.uiFlags & FLAG_INTR_LEVEL))){
					if ((FLAG_INTR_INVER==(gpioM.uiFlags & FLAG_INTR_INVER))){
						return IrqValue.IRQ_FALLING;
					}else{
						return IrqValue.IRQ_RISING;
					}
				}else{
					if ((FLAG_INTR_INVER==(gpioM.uiFlags & FLAG_INTR_INVER))){
						return IrqValue.IRQ_LOW;
					}else{
						return IrqValue.IRQ_HIGH;
					}
				}
			}

			set { 		
				
				GPIOMessageNS9XXX gpioM=this.gpioM;
				
				// Only uiFlags changes; uiMode stays as it was, so setting IrqMode on an input or
				// output pin does not make Wait usable.
				this.irqmode=(UInt32)value;
				
				//Config flags
				switch (irqmode)
				{
					case (uint)IrqValue.IRQ_LOW:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | FLAG_INTR_INVER;
						break;
					case (uint)IrqValue.IRQ_HIGH:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u);
						break;
					case (uint)IrqValue.IRQ_FALLING:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | (FLAG_INTR_LEVEL | FLAG_INTR_INVER);
						break;
					case (uint)IrqValue.IRQ_RISING:
						gpioM.uiFlags=(gpioM.uiFlags & ~3u) | FLAG_INTR_LEVEL;
						break;
					default:
						throw new ArgumentException();
				}

			//Convert GPIOMessageNS9XXX to byte[]
			byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

			// Same release-then-config order as the Direction setter, sending the new flags with
			// the cached mode.
			if (!hGPIO.DeviceIOControl(
				IOCTL_GPIO_RELEASE, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_RELEASE failed");
				}

			if (!hGPIO.DeviceIOControl(
				IOCTL_GPIO_CONFIG, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_CONFIG failed");
				}

				this.gpioM = gpioM;


			}
		}

		public override bool Block { 
			get { 
				// Returns the device's bBlock, which decodes as true only for a word of exactly 1.
				GPIOMessageNS9XXX gpioM=this.gpioM;

				//Convert the messages to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				if (hGPIO.ReadFile(InBuff, InBuff.Length) == -1)
					throw new Exception("[GPIO]ReadFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;

				if (gpioM.bBlock == false) return false;
				else if (gpioM.bBlock == true) return true;

				return false;		
			}

			set {  
				// Only the block code is sent; no release or config precedes it.
				GPIOMessageNS9XXX gpioM=this.gpioM;

				if (value==true) 
					gpioM.bBlock = true;
				else if (value==false) 
					gpioM.bBlock = false;

				//Convert GPIOMessageNS9XXX to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);
			
				if (!hGPIO.DeviceIOControl(
					IOCTL_GPIO_BLOCK , 
					ref InBuff, 
					InBuff.Length, 
					ref InBuff, 
					0)){
					throw new Exception("[GPIO]DeviceIOControl IOCTL_GPIO_BLOCK failed");
				}

				this.gpioM = gpioM;

			}
		}

		public override IoValue Value { 
			get { 

				// Only a device value word of exactly 1 reads as High; any other word reads as
				// Low.
				GPIOMessageNS9XXX gpioM=this.gpioM;

				//Convert the messages to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				if (hGPIO.ReadFile(InBuff, InBuff.Length) == -1)
					throw new Exception("[GPIO]ReadFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;


				if(gpioM.uiValue == 1) 
					return IoValue.High;

				return IoValue.Low;
			}

			set {  
				// Values that are not IoValue members throw here, before any device call.
				if (!(System.Enum.IsDefined (typeof (Fentetor.Drivers.GPIO.IoValue), value)))
					throw new Exception("[GPIO]Invalid value");

				GPIOMessageNS9XXX gpioM=this.gpioM;

				if (value == IoValue.High) 
					gpioM.uiValue = 1;
				else if (value == IoValue.Low) 
					gpioM.uiValue = 0;


				//Convert GPIOMessageNS9XXX to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				// After WriteFile the same buffer is decoded into the cache, so whatever it holds
				// after the call becomes the cached state.
				if (hGPIO.WriteFile(InBuff, InBuff.Length) == -1)
					throw new Exception("[GPIO]WriteFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;

			}
		}

		#endregion

		#region GPIO Members

		public override bool Wait()
		{
			// Returns the device call's result instead of throwing when it fails.
			GPIOMessageNS9XXX gpioM=this.gpioM;

			if (gpioM.uiMode != GPIO_IRQ)
				throw new Exception("[GPIO]GPIO not configured as interrupt");

			//Convert GPIOMessageNS9XXX to byte[]
			byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

			return hGPIO.DeviceIOControl(
				IOCTL_GPIO_WAIT_FOR_IRQ, 
				ref InBuff, 
				InBuff.Length, 
				ref InBuff, 
				0);
		}

		public override bool Poll(Fentetor.Drivers.GPIO.IoValue value, uint tries, int sleep)
		{
			// tries is unsigned, so only 0 throws here; sleep is in milliseconds.
			if (tries <= 0)
				throw new Exception("[GPIO]tries invalid value");
			if (sleep < 0)
				throw new Exception("[GPIO]sleep invalid value");

			GPIOMessageNS9XXX gpioM=this.gpioM;

			// Sleeps after every non-matching read, including the last: tries 3 and sleep 10 make
			// 3 reads and 30 ms of sleeping before returning false.
			for (int i=0; i < tries;i++){
				//Convert the messages to byte[]
				byte[] InBuff = ConvertGpioMtoBuffer(gpioM);

				// Each read starts from the last decoded message, and the cache follows every
				// read; the match is against the enum's numeric value.
				if (hGPIO.ReadFile(InBuff) == -1)
					throw new Exception("[GPIO]ReadFile failed");

				//Convert the messages to GPIOMessageNS9XXX
				gpioM=ConvertBuffertoGpioM(InBuff);

				this.gpioM = gpioM;

			
				if(gpioM.uiValue == (uint) value)
					return true;
				
				System.Threading.Thread.Sleep(sleep); 

			}
			return false;
		}

		#endregion
	}

}
