using System;
using Fentetor.Drivers.ConnectCore_9C_Wi_9C_9P_9360;
using Base = Fentetor.Drivers;

// Uses each ConnectCore 9C driver once and prints what came back.
class Program
{
    static void Main()
    {
        GPIO led = new GPIO(5, Base.GPIO.DirectionValue.Output, Base.GPIO.IoValue.High);
        Console.WriteLine("GPIO 5: " + led.Direction + ", " + led.Value);
        led.Value = Base.GPIO.IoValue.Low;
        Console.WriteLine("GPIO 5 after writing Low: " + led.Value);
        GPIO button = new GPIO(6, Base.GPIO.DirectionValue.Input);
        Console.WriteLine("GPIO 6 (input) polls High: " + button.Poll(Base.GPIO.IoValue.High, 3, 10));

        GPIO_IOEXPANSOR pin = new GPIO_IOEXPANSOR(3, Base.GPIO.DirectionValue.Output, Base.GPIO.IoValue.High);
        Console.WriteLine("Expander pin 3: " + pin.Direction + ", " + pin.Value);
        GPIO_IOEXPANSOR expanderInput = new GPIO_IOEXPANSOR(4, Base.GPIO.DirectionValue.Input);
        Console.WriteLine("Expander pin 4 (input): " + expanderInput.Value);

        I2C i2c = new I2C();
        i2c.Chip = 0x20;
        i2c.AddressLength = 1;
        i2c.Address = 3;
        byte[] config = new byte[1];
        i2c.Read(ref config, 1);
        Console.WriteLine("I2C 0x20 register 3: 0x" + config[0].ToString("X2"));

        RTC rtc = new RTC();
        Base.RTC.SystemTimeStruct t = rtc.SystemTime;
        Console.WriteLine("RTC system time: {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2} ({6})", t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, t.DayWeek);
        t.Year = 2030;
        rtc.SystemTime = t;
        Console.WriteLine("RTC year after setting 2030: " + rtc.SystemTime.Year);
        Console.WriteLine("RTC alarm set: " + rtc.Alarm("\\Windows\\app.exe", t) + ", deleted: " + rtc.DeleteAlarm("\\Windows\\app.exe"));

        SPI spi = new SPI(Base.SPI.SPIPort.SPI1, 1000000, Base.SPI.SPIMode.Mode1, SPI.SPICSPolarity.High, SPI.SPIBitOrder.LSB);
        byte[] output = { 1, 2, 3 }, input = new byte[3];
        Console.WriteLine("SPI1 " + spi.BitRate + " bit/s, " + spi.Mode + ", CS " + spi.CSPol + ", " + spi.BitOrder
            + ": transferred " + spi.Transfer(ref output, ref input, 3) + " bytes, got back " + BitConverter.ToString(input));

        WatchDog dog = new WatchDog(1000, Base.WatchDog.WatchDogAction.ResetDevice);
        Console.WriteLine("WatchDog start: " + dog.Start() + ", refresh: " + dog.Refresh() + ", stop: " + dog.Stop());
    }
}
