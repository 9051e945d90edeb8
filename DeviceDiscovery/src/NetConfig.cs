using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace Device_Discovery
{
	public class NetConfig : System.Windows.Forms.Form
	{
		#region Atributes
        DialogResult pass_window_result = DialogResult.OK; //default result
        Device dev = null;
        public PasswordList pass_list;

		#endregion

		#region Necessary stuff
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.GroupBox gbNetSettings;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Label lbGateway;
		private System.Windows.Forms.Label lbSubmask;
		private System.Windows.Forms.Label lbIpAddress;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.TextBox tbGateway;
		private System.Windows.Forms.TextBox tbSubmask;
		private System.Windows.Forms.TextBox tbIpAddress;
		private System.Windows.Forms.Label lbDevice;
		private System.Windows.Forms.Label lbMacAddress;
		private System.Windows.Forms.Label lbDeviceData;
		private System.Windows.Forms.Label lbMacAddressData;
		private System.Windows.Forms.RadioButton rbAutomatically;
		private System.Windows.Forms.RadioButton rbManually;
        private System.Windows.Forms.Label lbError;
        private System.Windows.Forms.PictureBox pbError;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetConfig));
            this.lbTitle = new System.Windows.Forms.Label();
            this.gbNetSettings = new System.Windows.Forms.GroupBox();
            this.tbGateway = new System.Windows.Forms.TextBox();
            this.tbSubmask = new System.Windows.Forms.TextBox();
            this.tbIpAddress = new System.Windows.Forms.TextBox();
            this.lbGateway = new System.Windows.Forms.Label();
            this.lbSubmask = new System.Windows.Forms.Label();
            this.lbIpAddress = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.lbDevice = new System.Windows.Forms.Label();
            this.lbMacAddress = new System.Windows.Forms.Label();
            this.lbDeviceData = new System.Windows.Forms.Label();
            this.lbMacAddressData = new System.Windows.Forms.Label();
            this.rbAutomatically = new System.Windows.Forms.RadioButton();
            this.rbManually = new System.Windows.Forms.RadioButton();
            this.lbError = new System.Windows.Forms.Label();
            this.pbError = new System.Windows.Forms.PictureBox();
            this.gbNetSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Location = new System.Drawing.Point(12, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(328, 39);
            this.lbTitle.TabIndex = 0;
            this.lbTitle.Text = "The network settings can be asssigned automatically if your network\r\nsupports thi" +
                "s capability. Otherwise you need to ask your network\r\nadministrator for the appr" +
                "opiate network settings.";
            // 
            // gbNetSettings
            // 
            this.gbNetSettings.Controls.Add(this.tbGateway);
            this.gbNetSettings.Controls.Add(this.tbSubmask);
            this.gbNetSettings.Controls.Add(this.tbIpAddress);
            this.gbNetSettings.Controls.Add(this.lbGateway);
            this.gbNetSettings.Controls.Add(this.lbSubmask);
            this.gbNetSettings.Controls.Add(this.lbIpAddress);
            this.gbNetSettings.Location = new System.Drawing.Point(15, 186);
            this.gbNetSettings.Name = "gbNetSettings";
            this.gbNetSettings.Size = new System.Drawing.Size(334, 121);
            this.gbNetSettings.TabIndex = 1;
            this.gbNetSettings.TabStop = false;
            this.gbNetSettings.Text = "Network settings";
            // 
            // tbGateway
            // 
            this.tbGateway.Enabled = false;
            this.tbGateway.Location = new System.Drawing.Point(119, 84);
            this.tbGateway.MaxLength = 15;
            this.tbGateway.Name = "tbGateway";
            this.tbGateway.Size = new System.Drawing.Size(206, 20);
            this.tbGateway.TabIndex = 5;
            this.tbGateway.TextChanged += new System.EventHandler(this.TextBoxes_TextChanged);
            // 
            // tbSubmask
            // 
            this.tbSubmask.Enabled = false;
            this.tbSubmask.Location = new System.Drawing.Point(119, 57);
            this.tbSubmask.MaxLength = 15;
            this.tbSubmask.Name = "tbSubmask";
            this.tbSubmask.Size = new System.Drawing.Size(206, 20);
            this.tbSubmask.TabIndex = 4;
            this.tbSubmask.TextChanged += new System.EventHandler(this.TextBoxes_TextChanged);
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Enabled = false;
            this.tbIpAddress.Location = new System.Drawing.Point(119, 30);
            this.tbIpAddress.MaxLength = 15;
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.Size = new System.Drawing.Size(206, 20);
            this.tbIpAddress.TabIndex = 3;
            this.tbIpAddress.TextChanged += new System.EventHandler(this.TextBoxes_TextChanged);
            // 
            // lbGateway
            // 
            this.lbGateway.AutoSize = true;
            this.lbGateway.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbGateway.Location = new System.Drawing.Point(6, 87);
            this.lbGateway.Name = "lbGateway";
            this.lbGateway.Size = new System.Drawing.Size(89, 13);
            this.lbGateway.TabIndex = 2;
            this.lbGateway.Text = "Default Gateway:";
            // 
            // lbSubmask
            // 
            this.lbSubmask.AutoSize = true;
            this.lbSubmask.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSubmask.Location = new System.Drawing.Point(6, 60);
            this.lbSubmask.Name = "lbSubmask";
            this.lbSubmask.Size = new System.Drawing.Size(73, 13);
            this.lbSubmask.TabIndex = 1;
            this.lbSubmask.Text = "Subnet Mask:";
            // 
            // lbIpAddress
            // 
            this.lbIpAddress.AutoSize = true;
            this.lbIpAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbIpAddress.Location = new System.Drawing.Point(6, 33);
            this.lbIpAddress.Name = "lbIpAddress";
            this.lbIpAddress.Size = new System.Drawing.Size(61, 13);
            this.lbIpAddress.TabIndex = 0;
            this.lbIpAddress.Text = "IP Address:";
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(274, 336);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(193, 336);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // lbDevice
            // 
            this.lbDevice.AutoSize = true;
            this.lbDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDevice.Location = new System.Drawing.Point(31, 77);
            this.lbDevice.Name = "lbDevice";
            this.lbDevice.Size = new System.Drawing.Size(51, 13);
            this.lbDevice.TabIndex = 4;
            this.lbDevice.Text = "Device:";
            // 
            // lbMacAddress
            // 
            this.lbMacAddress.AutoSize = true;
            this.lbMacAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMacAddress.Location = new System.Drawing.Point(31, 104);
            this.lbMacAddress.Name = "lbMacAddress";
            this.lbMacAddress.Size = new System.Drawing.Size(86, 13);
            this.lbMacAddress.TabIndex = 5;
            this.lbMacAddress.Text = "MAC Address:";
            // 
            // lbDeviceData
            // 
            this.lbDeviceData.AutoSize = true;
            this.lbDeviceData.Location = new System.Drawing.Point(131, 77);
            this.lbDeviceData.Name = "lbDeviceData";
            this.lbDeviceData.Size = new System.Drawing.Size(35, 13);
            this.lbDeviceData.TabIndex = 6;
            this.lbDeviceData.Text = "label7";
            // 
            // lbMacAddressData
            // 
            this.lbMacAddressData.AutoSize = true;
            this.lbMacAddressData.Location = new System.Drawing.Point(131, 104);
            this.lbMacAddressData.Name = "lbMacAddressData";
            this.lbMacAddressData.Size = new System.Drawing.Size(35, 13);
            this.lbMacAddressData.TabIndex = 7;
            this.lbMacAddressData.Text = "label8";
            // 
            // rbAutomatically
            // 
            this.rbAutomatically.AutoSize = true;
            this.rbAutomatically.Checked = true;
            this.rbAutomatically.Location = new System.Drawing.Point(24, 135);
            this.rbAutomatically.Name = "rbAutomatically";
            this.rbAutomatically.Size = new System.Drawing.Size(200, 17);
            this.rbAutomatically.TabIndex = 8;
            this.rbAutomatically.TabStop = true;
            this.rbAutomatically.Text = "Obtain network settings automatically";
            this.rbAutomatically.UseVisualStyleBackColor = true;
            this.rbAutomatically.CheckedChanged += new System.EventHandler(this.rbAutomatically_CheckedChanged);
            // 
            // rbManually
            // 
            this.rbManually.AutoSize = true;
            this.rbManually.Location = new System.Drawing.Point(24, 159);
            this.rbManually.Name = "rbManually";
            this.rbManually.Size = new System.Drawing.Size(194, 17);
            this.rbManually.TabIndex = 9;
            this.rbManually.Text = "Manually configure network settings";
            this.rbManually.UseVisualStyleBackColor = true;
            this.rbManually.CheckedChanged += new System.EventHandler(this.rbManually_CheckedChanged);
            // 
            // lbError
            // 
            this.lbError.AutoSize = true;
            this.lbError.Location = new System.Drawing.Point(34, 316);
            this.lbError.Name = "lbError";
            this.lbError.Size = new System.Drawing.Size(35, 13);
            this.lbError.TabIndex = 11;
            this.lbError.Text = "label9";
            // 
            // pbError
            // 
            this.pbError.Image = ((System.Drawing.Image)(resources.GetObject("pbError.Image")));
            this.pbError.Location = new System.Drawing.Point(12, 313);
            this.pbError.Name = "pbError";
            this.pbError.Size = new System.Drawing.Size(16, 16);
            this.pbError.TabIndex = 12;
            this.pbError.TabStop = false;
            this.pbError.Visible = false;
            // 
            // NetConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(361, 371);
            this.Controls.Add(this.pbError);
            this.Controls.Add(this.lbError);
            this.Controls.Add(this.rbManually);
            this.Controls.Add(this.rbAutomatically);
            this.Controls.Add(this.lbMacAddressData);
            this.Controls.Add(this.lbDeviceData);
            this.Controls.Add(this.lbMacAddress);
            this.Controls.Add(this.lbDevice);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.gbNetSettings);
            this.Controls.Add(this.lbTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Network Settings";
            this.gbNetSettings.ResumeLayout(false);
            this.gbNetSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
        
        public NetConfig(Device d, PasswordList password_list)
		{
			InitializeComponent();
            pass_list = password_list;
			dev = d;
            lbDeviceData.Text = dev.getHwName();
			lbMacAddressData.Text = dev.getMac();
            tbIpAddress.Text = dev.getIpAddr().ToString();
            tbSubmask.Text = dev.getSubMask().ToString();
            tbGateway.Text = dev.getGateway().ToString();
            if (d.getDhcp().Equals("DHCP"))
                rbAutomatically.Checked = true;                
            else
                rbManually.Checked = true;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void rbAutomatically_CheckedChanged(object sender, EventArgs e)
		{
			tbIpAddress.Enabled = false;
			tbSubmask.Enabled = false;
			tbGateway.Enabled = false;
            lbError.Text = "";
            pbError.Visible = false;
            btOk.Enabled = true;
		}

        private void rbManually_CheckedChanged(object sender, EventArgs e)
		{	
			tbIpAddress.Enabled = true;
			tbSubmask.Enabled = true;
            tbGateway.Enabled = true;            
            checkSettings();
		}
	
		private void btOk_Click(object sender, EventArgs e)
		{
            if (dev.getChallenge() != null && dev.getChallenge().Length > 0) //v2
            {
                sendEncrypted();
            }
            else
            {
                //not encrypted
                string ip = tbIpAddress.Text;
                string subnet = tbSubmask.Text;
                string gateway = tbGateway.Text;
                string msg = "Authentication Failure";
                int i = 0;
                if (rbAutomatically.Checked)
                {		
                    Device d = Util.sendMessage(Util.getDhcpMsg(dev, 1)); //first send empty pass
                    if(d != null)
                        msg = d.getMsg();


                    while (msg.Equals("Authentication Failure"))
                    {
                        if (i < pass_list.GetCount()) //test passwords
                        {
                            d = Util.sendMessage(Util.getDhcpMsg(dev, 1, Encoding.ASCII.GetBytes(pass_list.Get(i)), false));
                            i++;
                            if (d != null)
                                msg = d.getMsg();
                        }

                        else
                        {
                            //request password
                            Password_window f = new Password_window(dev, pass_list, 1);
                            pass_window_result = f.ShowDialog();
                            if(pass_window_result == DialogResult.OK)
                                pass_list = f.pass_list;

                            msg = "finish"; //exit loop
                        }
	
                    }//end while

                }//end if
            

                else  if (rbManually.Checked)
                {
                    Device d = Util.sendMessage(Util.getStaticMsg(dev, ip, subnet, gateway));
                    if (d != null)
                        msg = d.getMsg();


                    while (msg.Equals("Authentication Failure"))
                    {
                        if (i < pass_list.GetCount())
                        {
                            d = Util.sendMessage(Util.getStaticMsg(dev, ip, subnet, gateway, Encoding.ASCII.GetBytes(pass_list.Get(i)), false));
                            i++;
                            if (d != null)
                                msg = d.getMsg();
                        }
			
                        else
                        {
                            //request password
                            Password_window f = new Password_window(dev,pass_list, 2, ip, subnet, gateway);
                            pass_window_result = f.ShowDialog();
                            if(pass_window_result == DialogResult.OK)
                                pass_list = f.pass_list;

                            msg = "finish"; //exit loop
                        }
				    
                    }//end while
                }//end if
            }

            if (pass_window_result == DialogResult.OK)
            {
                //ask to restart the device
                Thread.Sleep(1000);
                NetConfigRestart f = new NetConfigRestart(dev, pass_list);
                if (f.ShowDialog() == DialogResult.OK)
                    pass_list = f.pass_list;

                DialogResult = DialogResult.OK;
            }
            else
                DialogResult = DialogResult.Cancel;
            this.Close();
		}

        private void TextBoxes_TextChanged(object sender, EventArgs e)
        {
            checkSettings();
        }

        private void checkSettings()
        {
            string ip = tbIpAddress.Text;
            string subMask = tbSubmask.Text;
            string gateway = tbGateway.Text;

            string error = "";

            if (ip.Equals(""))
                error = "IP Address not especified.";
            else if(!Util.isIP(ip))
                error = "The IP " + ip + " is not a correct IP.";

            else if(subMask.Equals(""))
                error = "Subnet Mask not especified.";
            else if (!Util.isIP(subMask))
                error = "The Subnet Mask " + subMask + " is invalid.";

            else if (gateway.Equals(""))
                error = "Gateway not especified.";
            else if (!Util.isIP(gateway))
                error = "The Gateway " + gateway + " is invalid.";

            
            
            if (error.Length > 0)
            {
                lbError.Text = error;
                btOk.Enabled = false;
                pbError.Visible = true;
            }
            else
            {
                lbError.Text = "";
                btOk.Enabled = true;
                pbError.Visible = false;
            }

        }

        private void sendEncrypted()
        {
            Device d;
            int i = 0;

            string ip = tbIpAddress.Text;
            string subnet = tbSubmask.Text;
            string gateway = tbGateway.Text;
            string msg = "Authentication Failure";


            if (rbAutomatically.Checked)
            {
                while (msg.Equals("Authentication Failure"))
			    {
                    if (i < pass_list.GetCount())
				    {
                        d = Util.sendMessage(Util.getDvktV2Cookie(dev)); // get this device's challenge
                        if (d != null) // no answer: the next password is tried
                            d = Util.sendMessage(Util.getDhcpMsg(d, 1, 
                                                                 Util.MD5Encrypt(pass_list.Get(i), d, 7), true));
                        i++;
                        if (d != null)
                            msg = d.getMsg();
                    }
			
				    else
				    {
                        //request password
                        Password_window f = new Password_window(dev, pass_list, 1);
                        pass_window_result = f.ShowDialog();
                        if (pass_window_result == DialogResult.OK)
                            pass_list = f.pass_list;

                        msg = "finish"; //force exit
				    }
	
                }//end while
            } //end if

            else if (rbManually.Checked)
            {
                while (msg.Equals("Authentication Failure"))
                {
                    if (i < pass_list.GetCount())
                    {
                        d = Util.sendMessage(Util.getDvktV2Cookie(dev)); // get this device's challenge
                        if (d != null) // no answer: the next password is tried
                            d = Util.sendMessage(Util.getStaticMsg(d, ip, subnet, gateway,
                                                                   Util.MD5Encrypt(pass_list.Get(i), d, 3, ip, subnet, gateway), true));
                        i++;
                        if (d != null)
                            msg = d.getMsg();
                    }

                    else
                    {
                        //request password
                        Password_window f = new Password_window(dev, pass_list, 2, ip, subnet, gateway);
                        pass_window_result = f.ShowDialog();
                        if (pass_window_result == DialogResult.OK)
                            pass_list = f.pass_list;

                        msg = "finish"; //force exit
                    }

                }//end while
            } //end if
        }//end secure
    
    }//close class

}//close namespace
