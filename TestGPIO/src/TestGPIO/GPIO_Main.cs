/*
 * Two GPIO outputs drive LEDs and two GPIO inputs act as switches, mirrored by picture-box images
 * on a small form. The constructor reads the board's module name from the registry, picks the pin
 * mapping and chooses which image set shows. Load records the inputs' starting levels and starts a
 * 25 ms timer. On each tick Refresh compares every input with its last level, and a change to Low
 * toggles the paired LED like a mouse press on its image. The static LED-state bytes keep the
 * mouse and the polling in step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Fentetor.Drivers;

namespace TestGPIO
{
    public class GPIO_Main : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Ticks every 25 ms, about 40 polls per second, and runs Refresh; it is enabled only in
        /// Load and disabled on Closing.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Each LED and button has two images, such as led1_on and led12_on; every handler sets
        /// both of a pair, so whichever set the constructor leaves on top is the one seen.
        /// </summary>
        private System.Windows.Forms.PictureBox led2_on;
        private System.Windows.Forms.PictureBox led1_on;
        private System.Windows.Forms.PictureBox button2_off;
        private System.Windows.Forms.PictureBox button1_off;
        private System.Windows.Forms.PictureBox Background2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox led22_on;
        private System.Windows.Forms.PictureBox led12_on;
        private System.Windows.Forms.PictureBox button22_off;
        private System.Windows.Forms.PictureBox button12_off;
        /// <summary>
        /// Assigned only in a supported-module branch of the constructor.
        /// </summary>
        GPIO Led1;
        GPIO Led2;
        GPIO Button1;
        GPIO Button2;
        /// <summary>
        /// Last level read from each input; Refresh acts only when a fresh read differs from it.
        /// </summary>
        private static byte CurrentSwitchState1 = 0;
        private static byte CurrentSwitchState2 = 0;
        /// <summary>
        /// 0 means the LED was last driven Low, 1 means High; it flips on each mouse press or input
        /// press.
        /// </summary>
        private static byte CurrentLEDState1 = 0;
        private static byte CurrentLEDState2 = 0;

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose, not from the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form. Both images of each button get the same MouseDown and MouseUp
        /// handlers, and led2_on and led22_on start hidden until Load shows them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GPIO_Main));
            this.timer1 = new System.Windows.Forms.Timer();
            this.led2_on = new System.Windows.Forms.PictureBox();
            this.led1_on = new System.Windows.Forms.PictureBox();
            this.button2_off = new System.Windows.Forms.PictureBox();
            this.button1_off = new System.Windows.Forms.PictureBox();
            this.Background2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.led22_on = new System.Windows.Forms.PictureBox();
            this.led12_on = new System.Windows.Forms.PictureBox();
            this.button22_off = new System.Windows.Forms.PictureBox();
            this.button12_off = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 25;
            this.timer1.Tick += new System.EventHandler(this.Refresh);
            // 
            // led2_on
            // 
            this.led2_on.Image = ((System.Drawing.Image)(resources.GetObject("led2_on.Image")));
            this.led2_on.Location = new System.Drawing.Point(164, 129);
            this.led2_on.Name = "led2_on";
            this.led2_on.Size = new System.Drawing.Size(26, 16);
            this.led2_on.Visible = false;
            // 
            // led1_on
            // 
            this.led1_on.Image = ((System.Drawing.Image)(resources.GetObject("led1_on.Image")));
            this.led1_on.Location = new System.Drawing.Point(38, 128);
            this.led1_on.Name = "led1_on";
            this.led1_on.Size = new System.Drawing.Size(25, 16);
            // 
            // button2_off
            // 
            this.button2_off.Image = ((System.Drawing.Image)(resources.GetObject("button2_off.Image")));
            this.button2_off.Location = new System.Drawing.Point(232, 106);
            this.button2_off.Name = "button2_off";
            this.button2_off.Size = new System.Drawing.Size(28, 29);
            this.button2_off.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button2_push);
            this.button2_off.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button2_no_push);
            // 
            // button1_off
            // 
            this.button1_off.Image = ((System.Drawing.Image)(resources.GetObject("button1_off.Image")));
            this.button1_off.Location = new System.Drawing.Point(99, 103);
            this.button1_off.Name = "button1_off";
            this.button1_off.Size = new System.Drawing.Size(28, 29);
            this.button1_off.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button1_push);
            this.button1_off.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button1_no_push);
            // 
            // Background2
            // 
            this.Background2.Image = ((System.Drawing.Image)(resources.GetObject("Background2.Image")));
            this.Background2.Location = new System.Drawing.Point(-2, -20);
            this.Background2.Name = "Background2";
            this.Background2.Size = new System.Drawing.Size(320, 234);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(-2, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(320, 215);
            // 
            // led22_on
            // 
            this.led22_on.Image = ((System.Drawing.Image)(resources.GetObject("led22_on.Image")));
            this.led22_on.Location = new System.Drawing.Point(201, 135);
            this.led22_on.Name = "led22_on";
            this.led22_on.Size = new System.Drawing.Size(22, 34);
            this.led22_on.Visible = false;
            // 
            // led12_on
            // 
            this.led12_on.Image = ((System.Drawing.Image)(resources.GetObject("led12_on.Image")));
            this.led12_on.Location = new System.Drawing.Point(88, 133);
            this.led12_on.Name = "led12_on";
            this.led12_on.Size = new System.Drawing.Size(22, 35);
            // 
            // button22_off
            // 
            this.button22_off.Image = ((System.Drawing.Image)(resources.GetObject("button22_off.Image")));
            this.button22_off.Location = new System.Drawing.Point(200, 57);
            this.button22_off.Name = "button22_off";
            this.button22_off.Size = new System.Drawing.Size(25, 27);
            this.button22_off.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button2_push);
            this.button22_off.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button2_no_push);
            // 
            // button12_off
            // 
            this.button12_off.Image = ((System.Drawing.Image)(resources.GetObject("button12_off.Image")));
            this.button12_off.Location = new System.Drawing.Point(84, 56);
            this.button12_off.Name = "button12_off";
            this.button12_off.Size = new System.Drawing.Size(27, 27);
            this.button12_off.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button1_push);
            this.button12_off.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button1_no_push);
            // 
            // GPIO_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(318, 215);
            this.Controls.Add(this.led22_on);
            this.Controls.Add(this.led12_on);
            this.Controls.Add(this.button22_off);
            this.Controls.Add(this.button12_off);
            this.Controls.Add(this.Background2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.led2_on);
            this.Controls.Add(this.led1_on);
            this.Controls.Add(this.button2_off);
            this.Controls.Add(this.button1_off);
            this.MaximizeBox = false;
            this.Name = "GPIO_Main";
            this.Text = "Test GPIO";
            this.Load += new System.EventHandler(this.GPIO_Main_Load);
            this.Closed += new System.EventHandler(this.GPIO_Main_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GPIO_Main_Closing);
            this.ResumeLayout(false);

        }
        public GPIO_Main()
        {

            // Reads the module short name under HKLM\System\Module, which selects the pin mapping
            // below.
            Microsoft.Win32.RegistryKey OSkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("System");
            Microsoft.Win32.RegistryKey OSModKey = OSkey.OpenSubKey("Module");
            String OSModuleName = (String)OSModKey.GetValue("Shortname");
            OSModKey.Close();
            OSkey.Close();
            // Must run before the SendToBack calls, because the picture boxes are created here.
            InitializeComponent();

            // Exact, case-sensitive match against the module name.
            if (String.Compare("CCXMX51", OSModuleName) == 0)
            {
 
                // Each call moves a control to the bottom, so pictureBox1 ends lowest and the
                // other first-set images sit beneath Background2, leaving the second-set images
                // drawn over it.
                Background2.SendToBack();
                button2_off.SendToBack();
                button1_off.SendToBack();
                led1_on.SendToBack();
                led2_on.SendToBack();
                pictureBox1.SendToBack();


                // Both LEDs start as outputs driven Low, which matches the LED-state bytes
                // starting at 0.
                Led1 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port2, 10,
                                                GPIO.DirectionValue.Output, GPIO.IoValue.Low);
                Led2 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port2, 9,
                                                 GPIO.DirectionValue.Output, GPIO.IoValue.Low);
                Button1 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port2, 6,
                                                 GPIO.DirectionValue.Input, GPIO.IoValue.Low);
                Button2 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port0, 1,
                                                GPIO.DirectionValue.Input, GPIO.IoValue.Low);

            }
            else if (String.Compare("CCXMX53", OSModuleName) == 0)
            {
                Background2.SendToBack();
                button2_off.SendToBack();
                button1_off.SendToBack();
                led1_on.SendToBack();
                led2_on.SendToBack();
                pictureBox1.SendToBack();


                // Same roles on this module, only the ports and pins differ.
                Led1 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port4, 20,
                                                GPIO.DirectionValue.Output, GPIO.IoValue.Low);
                Led2 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port6, 12,
                                                 GPIO.DirectionValue.Output, GPIO.IoValue.Low);
                Button1 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port3, 0,
                                                 GPIO.DirectionValue.Input, GPIO.IoValue.Low);
                Button2 = new Fentetor.Drivers.ConnectCore_MXF.GPIO(Fentetor.Drivers.ConnectCore_MXF.GPIO.Port.Port3, 1,
                                                GPIO.DirectionValue.Input, GPIO.IoValue.Low);


            }
            else 
            {
                // With no match the GPIO fields stay unset and the form is closed before it is
                // shown.
                MessageBox.Show("Platform not supported");
                this.Close();
            }
            
            
        }

        private void GPIO_Main_Load(object sender, EventArgs e)
        {
            // All LED images shown, the picture that goes with state 0.
            led1_on.Visible = true;
            led2_on.Visible = true;
            led12_on.Visible = true;
            led22_on.Visible = true;

            // Taken before the timer starts, so the first tick sees no change unless an input
            // really moves.
            CurrentSwitchState1 = (byte)Button1.Value;
            CurrentSwitchState2 = (byte)Button2.Value;

            timer1.Enabled = true;
        }

        /// <summary>
        /// A press on either image of the first button toggles LED 1 and the state byte, and hides
        /// its LED images when the LED is driven High.
        /// </summary>
        private void Button1_push(object sender, MouseEventArgs e)
        {
            button1_off.Visible = false;
            button12_off.Visible = false;

            if (CurrentLEDState1 == 0)
            {
                Led1.Value = GPIO.IoValue.High;
                CurrentLEDState1 = 1;
                led1_on.Visible = false;
                led12_on.Visible = false;
            }
            else
            {
                Led1.Value = GPIO.IoValue.Low;
                CurrentLEDState1 = 0;
                led1_on.Visible = true;
                led12_on.Visible = true;
            }
        }

        /// <summary>
        /// Release only restores the button images; the LED keeps its new level.
        /// </summary>
        private void Button1_no_push(object sender, MouseEventArgs e)
        {
            button1_off.Visible = true;
            button12_off.Visible = true;
        }

        private void Button2_push(object sender, MouseEventArgs e)
        {
            button2_off.Visible = false;
            button22_off.Visible = false;

            if (CurrentLEDState2 == 0)
            {
                Led2.Value = GPIO.IoValue.High;
                CurrentLEDState2 = 1;
                led2_on.Visible = false;
                led22_on.Visible = false;
            }
            else
            {
                Led2.Value = GPIO.IoValue.Low;
                CurrentLEDState2 = 0;
                led2_on.Visible = true;
                led22_on.Visible = true;
            }
        }

        private void Button2_no_push(object sender, MouseEventArgs e)
        {
            button2_off.Visible = true;
            button22_off.Visible = true;
        }

        /// <summary>
        /// Detects edges rather than levels: if the first input reads High and then Low, the stored
        /// byte changes once and the LED toggles once, and holding the switch Low causes no further
        /// toggles.
        /// </summary>
        private void Refresh(object sender, EventArgs e)
        {
            if (CurrentSwitchState1 != (byte)Button1.Value)
            {
                CurrentSwitchState1 = (byte) Button1.Value;
   
                // A change to Low counts as a press and toggles LED 1 exactly as Button1_push
                // does.
                if (Button1.Value == GPIO.IoValue.Low)
                {
                    button1_off.Visible = false;
                    button12_off.Visible = false;

                    if (CurrentLEDState1 == 0)
                    {
                        Led1.Value = GPIO.IoValue.High;
                        CurrentLEDState1 = 1;
                        led1_on.Visible = false;
                        led12_on.Visible = false;
                    }
                    else
                    {
                        Led1.Value = GPIO.IoValue.Low;
                        CurrentLEDState1 = 0;
                        led1_on.Visible = true;
                        led12_on.Visible = true;
                    }
                }
                else
                {
                    // A change back to High counts as a release and only restores the button
                    // images.
                    button1_off.Visible = true;
                    button12_off.Visible = true;
                }
                
            }

            // Same edge handling for the second input and LED 2.
            if (CurrentSwitchState2 != (byte)Button2.Value)
            {
                CurrentSwitchState2 = (byte)Button2.Value;

                if (Button2.Value == GPIO.IoValue.Low)
                {
                    button2_off.Visible = false;
                    button22_off.Visible = false;

                    if (CurrentLEDState2 == 0)
                    {
                        Led2.Value = GPIO.IoValue.High;
                        CurrentLEDState2 = 1;
                        led2_on.Visible = false;
                        led22_on.Visible = false;
                    }
                    else
                    {
                        Led2.Value = GPIO.IoValue.Low;
                        CurrentLEDState2 = 0;
                        led2_on.Visible = true;
                        led22_on.Visible = true;
                    }
                }
                else 
                {
                    button2_off.Visible = true;
                    button22_off.Visible = true;
                }
            
            }
        }


        private void GPIO_Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops polling so no further tick reads or writes the pins while the form closes.
            timer1.Enabled = false;
        }

        private void GPIO_Main_Closed(object sender, EventArgs e)
        {

        }


    }
}
