/*
 * Drives the GPIO LED and button form against a simulated board, checking that each supported
 * model uses the right pins and that physical or on-screen button presses toggle the matching LED.
 * Each test sets the model with Model and may first set button levels with Board.Press. Start then
 * builds and shows the form, and Pump lets it handle events before assertions read Board.Text
 * lines such as "74 1\n". In these tests Low stands for a pressed button and High for a released
 * one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TestGPIO;
using Xunit;
using Level = Fentetor.Drivers.GPIO.IoValue;

// The LED/button test program (GP-1 to GP-3): GPIO_Main as Program.Main creates it, on the board stand-in.
public class TestGPIOTests
{
    // Pins of Led1, Led2, Button1 and Button2 as port * 32 + pin.
    const uint MX51_LED1 = 74, MX51_BUTTON1 = 70;

    /// <summary>
    /// Writes the model name as the Shortname value under System\Module after Machine.Init, so the
    /// form built next picks that model's pins.
    /// </summary>
    static void Model(string name)
    {
        Machine.Init();
        Registry.LocalMachine.CreateSubKey("System\\Module").SetValue("Shortname", name);
    }

    static void Pump()
    {
        Ui.Pump();
    }

    static bool Visible(Form form, string picture)
    {
        return form.Controls[picture].Visible;
    }

    /// <summary>
    /// Fires the named handler on the picture with a left click at 5,5, then pumps so the form has
    /// reacted before the caller asserts.
    /// </summary>
    static void Mouse(Form form, string picture, string handler)
    {
        Ui.Raise(form.Controls[picture], handler, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        Pump();
    }

    /// <summary>
    /// The model must be set before the constructor runs, because the constructor is where an
    /// unknown model is rejected.
    /// </summary>
    static GPIO_Main Start(string model)
    {
        Model(model);
        GPIO_Main form = new GPIO_Main();
        form.Show();
        Pump();
        return form;
    }

    [Theory]
    [InlineData("CCXMX51", 74u, 73u, 70u, 1u)]
    [InlineData("CCXMX53", 148u, 204u, 96u, 97u)]
    public void EachModelBindsItsPins(string model, uint led1, uint led2, uint button1, uint button2)
    {
        // Buttons start High, so the form sees no press when it starts.
        foreach (uint pin in new[] { led1, led2, button1, button2 })
            Board.Press(pin, Level.High);
        using (GPIO_Main form = Start(model))
        {
            Assert.Contains(led1 + " 0\n", Board.Text());
            Assert.Contains(led2 + " 0\n", Board.Text());
            // Pairs each button with its LED: the first press drives the LED to 1 and the second
            // back to 0, e.g. pin 70 gives "74 1" then "74 0" on CCXMX51.
            foreach (uint[] pins in new[] { new[] { button1, led1 }, new[] { button2, led2 } })
                for (int level = 1; level >= 0; level--)
                {
                    Board.Press(pins[0], Level.Low);
                    Pump();
                    Assert.Contains(pins[1] + " " + level + "\n", Board.Text());
                    // Releasing between presses makes each Low a new press.
                    Board.Press(pins[0], Level.High);
                    Pump();
                }
            form.Close();
        }
    }

    [Fact]
    public void AnotherModelIsNotSupported()
    {
        Model("CCXMX99");
        GPIO_Main form;
        using (Modals modals = new Modals())
        {
            form = new GPIO_Main();
            // The constructor alone raises this message, before the form is shown.
            Assert.Equal(new[] { "Platform not supported" }, modals.Messages);
        }
        // An unsupported model leaves the Led1 field unset.
        Assert.Null(Ui.Field<object>(form, "Led1"));
    }

    [Fact]
    public void ClickingEitherPictureOfAButtonTogglesItsLed()
    {
        using (GPIO_Main form = Start("CCXMX51"))
        {
            Mouse(form, "button1_off", "OnMouseDown");
            Assert.Contains(MX51_LED1 + " 1\n", Board.Text());
            // While pressed, both off pictures and both LED-on pictures are hidden.
            Assert.False(Visible(form, "button1_off") || Visible(form, "button12_off"));
            Assert.False(Visible(form, "led1_on") || Visible(form, "led12_on"));
            Mouse(form, "button1_off", "OnMouseUp");
            Assert.True(Visible(form, "button1_off") && Visible(form, "button12_off"));

            // The button's second picture toggles the same LED back.
            Mouse(form, "button12_off", "OnMouseDown");
            Assert.Contains(MX51_LED1 + " 0\n", Board.Text());
            Assert.True(Visible(form, "led1_on") && Visible(form, "led12_on"));
            Mouse(form, "button12_off", "OnMouseUp");
            form.Close();
        }
    }

    [Fact]
    public void APressedButtonTogglesItsLedOnceAndTheReleaseOnlyRedraws()
    {
        Board.Press(MX51_BUTTON1, Level.High);
        using (GPIO_Main form = Start("CCXMX51"))
        {
            Board.Press(MX51_BUTTON1, Level.Low);
            Pump();
            Assert.Contains(MX51_LED1 + " 1\n", Board.Text());
            Assert.False(Visible(form, "button1_off"));
            // Pumping again while the button is held must not toggle the LED a second time.
            Pump();
            Assert.Contains(MX51_LED1 + " 1\n", Board.Text());

            Board.Press(MX51_BUTTON1, Level.High);
            Pump();
            // Release keeps the LED at 1 and only restores the off picture.
            Assert.Contains(MX51_LED1 + " 1\n", Board.Text());
            Assert.True(Visible(form, "button1_off"));

            Board.Press(MX51_BUTTON1, Level.Low);
            Pump();
            Assert.Contains(MX51_LED1 + " 0\n", Board.Text());
            Board.Press(MX51_BUTTON1, Level.High);
            Pump();
            form.Close();
        }
    }
}
