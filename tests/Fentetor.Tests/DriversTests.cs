/*
 * Exercises the ConnectCore 9C drivers against one test board whose state every test shares: GPIO
 * and I/O expander pins, I2C, the real-time clock, SPI and the watchdog. Machine.Init prepares the
 * board once for the class. Press drives a pin from outside, and Board.Text returns what the board
 * has recorded. Each test acts through a driver and then checks the driver's read-back or the
 * board itself. Pin levels, the clock and open ports outlive a single test, so tests put back what
 * they change and run one at a time.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360;
using Xunit;
using Base = Fentetor.Drivers;
using Level = Fentetor.Drivers.GPIO.IoValue;
using Direction = Fentetor.Drivers.GPIO.DirectionValue;
using Irq = Fentetor.Drivers.GPIO.IrqValue;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The ConnectCore 9C drivers (DR-1 to DR-6) on the stubs/coredll board stand-in.
public class DriversTests
{
    static DriversTests()
    {
        // The static constructor runs once, before the first test of the class, so every test uses
        // the same machine set-up.
        Machine.Init();
    }

    /// <summary>
    /// Drives a pin level from outside the driver, as an external signal would. The expander tests
    /// reach expander pin n through 256 + n.
    /// </summary>
    static void Press(uint pin, Level level)
    {
        Board.Press(pin, level);
    }

    [Fact]
    public void GpioOutputStartsAtTheGivenLevelAndFollowsWrites()
    {
        GPIO led = new GPIO(10, Direction.Output, Level.High);
        Assert.Equal(Direction.Output, led.Direction);
        Assert.Equal(Level.High, led.Value);
        // The board records each write as a line holding the pin number and 0 or 1, so the initial
        // High shows up as "10 1".
        Assert.Contains("10 1\n", Board.Text());
        led.Value = Level.Low;
        Assert.Equal(Level.Low, led.Value);
        Assert.Contains("10 0\n", Board.Text());
    }

    [Fact]
    public void GpioInputReadsTheBoardAndPolls()
    {
        GPIO button = new GPIO(11, Direction.Input);
        Assert.Equal(Direction.Input, button.Direction);
        // An untouched input reads High, so polling for Low fails until Press pulls the pin Low.
        Assert.Equal(Level.High, button.Value);
        Assert.False(button.Poll(Level.Low, 2, 1));
        Press(11, Level.Low);
        Assert.True(button.Poll(Level.Low, 2, 1));
        // Writing a level to a pin configured as input throws, but changing its direction is
        // allowed.
        Assert.Throws<Exception>(() => button.Value = Level.High);
        button.Direction = Direction.Output;
        Assert.Equal(Direction.Output, button.Direction);
    }

    [Fact]
    public void GpioIrqModesKeepTheirFlagsAndBlockIsKept()
    {
        GPIO irq = new GPIO(12, Irq.IRQ_RISING);
        Assert.Equal(Irq.IRQ_RISING, irq.IrqMode);
        // Each of the four interrupt modes must read back exactly as it was set.
        foreach (Irq mode in new[] { Irq.IRQ_LOW, Irq.IRQ_HIGH, Irq.IRQ_FALLING, Irq.IRQ_RISING })
        {
            irq.IrqMode = mode;
            Assert.Equal(mode, irq.IrqMode);
        }
        irq.Block = true;
        Assert.True(irq.Block);
        irq.Block = false;
        Assert.False(irq.Block);
    }

    [Fact]
    public void GpioWaitReturnsOnceTheLevelMeetsTheIrqMode()
    {
        // Pin levels persist between tests, so the pin is set High first to keep Wait for IRQ_LOW
        // from returning at once. The thread lowers the pin after 100 ms, and Wait must then
        // return true.
        Press(13, Level.High);
        GPIO irq = new GPIO(13, Irq.IRQ_LOW);
        Thread press = new Thread(() => { Thread.Sleep(100); Press(13, Level.Low); });
        press.Start();
        Assert.True(irq.Wait());
        press.Join();
        // Wait on a pin opened as a plain input throws.
        Assert.Throws<Exception>(() => new GPIO(14, Direction.Input).Wait());
    }

    [Fact]
    public void GpioRejectsBadArguments()
    {
        // Undefined enum values are rejected. The constructors and the IrqMode setter throw
        // ArgumentException, while a bad level write or bad Poll arguments throw Exception.
        Assert.Throws<ArgumentException>(() => new GPIO(15, (Direction)7));
        Assert.Throws<ArgumentException>(() => new GPIO(15, Direction.Output, (Level)2));
        GPIO pin = new GPIO(15, Direction.Output);
        Assert.Throws<Exception>(() => pin.Value = (Level)5);
        // A second Poll argument of zero or a negative third argument is refused. The passing
        // calls use 2, 1 and 1, 0.
        Assert.Throws<Exception>(() => pin.Poll(Level.Low, 0, 1));
        Assert.Throws<Exception>(() => pin.Poll(Level.Low, 1, -1));
        Assert.Throws<ArgumentException>(() => pin.IrqMode = (Irq)9);
    }

    [Fact]
    public void ExpanderPinKeepsTheOtherPinsWhenConfigured()
    {
        GPIO_IOEXPANSOR input = new GPIO_IOEXPANSOR(1, Direction.Input);
        GPIO_IOEXPANSOR output = new GPIO_IOEXPANSOR(2, Direction.Output, Level.High);
        Assert.Equal(Direction.Input, input.Direction);
        Assert.Equal(Direction.Output, output.Direction);
        Assert.Equal(Level.High, output.Value);
        output.Value = Level.Low;
        Assert.Equal(Level.Low, output.Value);
        // Polling an expander output for the level it was just given succeeds at once.
        Assert.True(output.Poll(Level.Low, 1, 0));
        output.Direction = Direction.Input;
        Assert.Equal(Direction.Input, output.Direction);
        // Reconfiguring pin 2 must leave pin 1's direction as it was.
        Assert.Equal(Direction.Input, input.Direction);
        // Pin 8 is refused, so the expander pins accepted here stop at 7.
        Assert.Throws<ArgumentException>(() => new GPIO_IOEXPANSOR(8));

        // An output set High keeps its level while it is an input held Low and other pins are
        // configured or written.
        GPIO_IOEXPANSOR held = new GPIO_IOEXPANSOR(6, Direction.Output, Level.High);
        // Trace: pin 6 goes from output High to input, is held Low from outside, and then pin 5 is
        // configured. Turning pin 6 back to output must show High and not the Low on the pin. The
        // same must hold after pin 5 is written Low.
        held.Direction = Direction.Input;
        Press(256 + 6, Level.Low);
        GPIO_IOEXPANSOR other = new GPIO_IOEXPANSOR(5, Direction.Output, Level.High);
        held.Direction = Direction.Output;
        Assert.Equal(Level.High, held.Value);
        held.Direction = Direction.Input;
        other.Value = Level.Low;
        held.Direction = Direction.Output;
        Assert.Equal(Level.High, held.Value);
        held.Direction = Direction.Input;
        // Releases pin 6 to High so later tests find it as it was.
        Press(256 + 6, Level.High);
    }

    [Fact]
    public void ExpanderInvertFlipsAnInputPin()
    {
        GPIO_IOEXPANSOR input = new GPIO_IOEXPANSOR(4, Direction.Input);
        Assert.Equal(Level.High, input.Value);
        // With Invert set, the same High pin reads Low; clearing Invert restores High.
        input.Invert = true;
        Assert.True(input.Invert);
        Assert.Equal(Level.Low, input.Value);
        input.Invert = false;
        Assert.Equal(Level.High, input.Value);
        // An external Low on 256 + 4 reaches expander pin 4, so Poll for Low succeeds at once.
        Press(256 + 4, Level.Low);
        Assert.Equal(Level.Low, input.Value);
        Assert.True(input.Poll(Level.Low, 1, 0));
        // Puts the pin back to High. Wait is not available on an expander pin and throws.
        Press(256 + 4, Level.High);
        Assert.Equal(Level.High, input.Value);
        Assert.Throws<Exception>(() => input.Wait());
    }

    [Fact]
    public void I2CReadsAndWritesARegisterOfTheChipThatAnswers()
    {
        I2C i2c = new I2C();
        // Chip 0x20 answers. With a one-byte register address, register 2 is written and then read
        // back.
        i2c.Chip = 0x20;
        i2c.AddressLength = 1;
        i2c.Address = 2;
        byte[] data = { 0x10 };
        Assert.True(i2c.Write(ref data, 1));
        Assert.True(i2c.Read(ref data, 1));
        Assert.Equal(0x10, data[0]);
        data[0] = 0x40;
        Assert.True(i2c.Write(ref data, 1));
        byte[] back = new byte[1];
        Assert.True(i2c.Read(ref back, 1));
        Assert.Equal(0x40, back[0]);
        back[0] = 0;
        // Leaves the register at zero when the test ends.
        Assert.True(i2c.Write(ref back, 1));

        i2c.Chip = 0x21;
        // A chip that does not answer makes Read return false rather than throw, but a negative
        // length throws.
        Assert.False(i2c.Read(ref back, 1));
        Assert.Throws<Exception>(() => i2c.Read(ref data, -1));
    }

    /// <summary>
    /// Values built here differ only in year and hour, so each test can push one of those fields
    /// out of range.
    /// </summary>
    static Base.RTC.SystemTimeStruct Time(short year, short hour)
    {
        Base.RTC.SystemTimeStruct t = new Base.RTC.SystemTimeStruct();
        t.Year = year; t.Month = 6; t.Day = 15; t.Hour = hour; t.Minute = 30; t.Second = 10;
        t.DayWeek = DayOfWeek.Monday;
        return t;
    }

    [Fact]
    public void RtcSetsAndReadsTheClockAndSchedulesAlarms()
    {
        RTC rtc = new RTC();
        // The clock is saved first and restored in finally, so the changed time cannot leak into
        // other tests even when an assert fails.
        Base.RTC.SystemTimeStruct before = rtc.SystemTime;
        try
        {
            rtc.SystemTime = Time(2031, 8);
            Base.RTC.SystemTimeStruct now = rtc.SystemTime;
            Assert.Equal(2031, now.Year);
            Assert.Equal(15, now.Day);
            Assert.Equal(8, now.Hour);
            // The weekday is worked out from the date: the Monday passed in comes back as Sunday.
            Assert.Equal(DayOfWeek.Sunday, now.DayWeek);
            rtc.LocalTime = Time(2032, 9);
            Assert.Equal(2032, rtc.LocalTime.Year);
            // An alarm registered under a program name can be deleted by that same name.
            Assert.True(rtc.Alarm("app.exe", Time(2033, 7)));
            Assert.True(rtc.DeleteAlarm("app.exe"));
        }
        finally
        {
            rtc.SystemTime = before;
        }
    }

    [Fact]
    public void RtcRejectsTimesOutOfRange()
    {
        RTC rtc = new RTC();
        // Hour 24, year 1999 and hour -1 are each refused, and the exact message for a bad
        // SystemTime is checked.
        Assert.Equal("[RTC]Invalid SystemTime structure", Assert.Throws<Exception>(() => rtc.SystemTime = Time(2031, 24)).Message);
        Assert.Throws<Exception>(() => rtc.LocalTime = Time(1999, 8));
        Assert.Throws<Exception>(() => rtc.Alarm("app.exe", Time(2031, -1)));
        Base.RTC.SystemTimeStruct february = Time(2031, 8);
        // Day 31 in February is refused as well, so the check covers month lengths and not just
        // each field's plain range.
        february.Month = 2; february.Day = 31;
        Assert.Throws<Exception>(() => rtc.SystemTime = february);
    }

    [DllImport("coredll.dll")]
    static extern bool GetCommState(IntPtr h, byte[] dcb);

    // The port's native DCB: 28 bytes, the flag bits at offset 8 and ByteSize at 18.
    static byte[] Dcb(SPI spi)
    {
        // Reads the private hSPI field so that GetCommState can query the port's native handle
        // directly.
        Fentetor.Imported.DriverIO port = (Fentetor.Imported.DriverIO)typeof(SPI)
            .GetField("hSPI", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(spi);
        byte[] dcb = new byte[28];
        // The DCB's first field holds its own length, and it must be set before GetCommState fills
        // in the rest.
        dcb[0] = 28;
        Assert.True(GetCommState(port.FileHandle, dcb));
        return dcb;
    }

    static uint BaudRate(SPI spi)
    {
        // BaudRate is the second 32-bit field of the DCB, at offset 4.
        return BitConverter.ToUInt32(Dcb(spi), 4);
    }

    [Fact]
    public void SpiOpensWithItsSettingsChangesThemAndTransfers()
    {
        SPI spi = new SPI(Base.SPI.SPIPort.SPI2, 500000, Base.SPI.SPIMode.Mode2, SPI.SPICSPolarity.High, SPI.SPIBitOrder.LSB);
        Assert.Equal(Base.SPI.SPIMode.Mode2, spi.Mode);
        Assert.Equal(SPI.SPICSPolarity.High, spi.CSPol);
        Assert.Equal(SPI.SPIBitOrder.LSB, spi.BitOrder);
        // The port runs at four times the requested bit rate: 500000 gives 2000000 here, and 9600
        // gives 38400 below.
        Assert.Equal(2000000u, BaudRate(spi));
        byte[] dcb = Dcb(spi);
        Assert.Equal(0x83u, BitConverter.ToUInt32(dcb, 8)); // fBinary, fParity, fTXContinueOnXoff
        Assert.Equal(8, dcb[18]);
        spi.Mode = Base.SPI.SPIMode.Mode3;
        spi.CSPol = SPI.SPICSPolarity.Low;
        spi.BitOrder = SPI.SPIBitOrder.MSB;
        spi.BitRate = 9600;
        Assert.Equal(Base.SPI.SPIMode.Mode3, spi.Mode);
        Assert.Equal(SPI.SPICSPolarity.Low, spi.CSPol);
        Assert.Equal(SPI.SPIBitOrder.MSB, spi.BitOrder);
        Assert.Equal(38400u, BaudRate(spi));

        byte[] output = { 0xA5, 0x5A }, input = new byte[2];
        // Transfer returns the number of bytes moved, and input comes back equal to output.
        Assert.Equal(2, spi.Transfer(ref output, ref input, 2));
        Assert.Equal(output, input);
        // SPI2 is still held open by spi, so a second open throws. GC.KeepAlive keeps spi
        // reachable until after this check.
        Assert.Throws<Exception>(() => new SPI(Base.SPI.SPIPort.SPI2));
        GC.KeepAlive(spi);
    }

    [Fact]
    public void SpiRejectsBadArguments()
    {
        // The port and mode values are outside their enums. A bad port throws ArgumentException; a
        // bad mode throws ArgumentOutOfRangeException in both the constructor and the setter.
        Assert.Throws<ArgumentException>(() => new SPI((Base.SPI.SPIPort)5));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SPI(Base.SPI.SPIPort.SPI3, 9600, (Base.SPI.SPIMode)4));
        SPI spi = new SPI(Base.SPI.SPIPort.SPI4);
        Assert.Throws<ArgumentOutOfRangeException>(() => spi.Mode = (Base.SPI.SPIMode)4);
        Assert.Throws<Exception>(() => spi.CSPol = (SPI.SPICSPolarity)2);
        byte[] data = new byte[1];
        Assert.Throws<Exception>(() => spi.Transfer(ref data, ref data, -1));
    }

    [Fact]
    public void WatchDogStartsRefreshesAndStops()
    {
        WatchDog dog = new WatchDog(1000, Base.WatchDog.WatchDogAction.ResetDevice);
        // Refresh succeeds only between Start and Stop.
        Assert.False(dog.Refresh());
        Assert.True(dog.Start());
        Assert.True(dog.Refresh());
        Assert.True(dog.Stop());
        Assert.False(dog.Refresh());
        // Action 3 and a zero timeout are both refused, with different exception types.
        Assert.Throws<ArgumentException>(() => new WatchDog(1000, (Base.WatchDog.WatchDogAction)3));
        Assert.Throws<Exception>(() => new WatchDog(0, Base.WatchDog.WatchDogAction.KillProcess));
    }
}
