/*
 * Asks the user for a device password and then sends one of three commands, chosen by the message
 * type given to the constructor: reboot, switch to DHCP, or set a static address. The OK button
 * and the Enter key run the same dispatch. If the device advertised a challenge, each command
 * first fetches a fresh challenge with a v2 request and sends an MD5 digest instead of the plain
 * password. A reply whose message is anything but the failure text closes the form with
 * DialogResult.OK; otherwise an error box appears and the dialog stays open for another try.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Device_Discovery
{
    public class Password_window : Form
    {
        private System.ComponentModel.IContainer components;
        private Label lbTitle;
        private TextBox tbPassword;
        private Button btOk;
        private Button btClose;

        /// <summary>
        /// The device found earlier: its challenge decides between the plain path and the digest
        /// path, and it supplies the cookie and MAC for the first request.
        /// </summary>
        private Device dev;
        /// <summary>
        /// Each typed password is added here before the device answers, so failed attempts are
        /// added too.
        /// </summary>
        public PasswordList pass_list;
        /// <summary>
        /// 0 means reboot, 1 means DHCP and 2 means static address; any other value makes OK and
        /// Enter do nothing.
        /// </summary>
        private int msg_type;
        /// <summary>
        /// Only the six-argument constructor sets these three; the static-address path parses them,
        /// so message type 2 needs that constructor or parsing a null string fails.
        /// </summary>
        private string ip;
        private string submask;
        private string gateway;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Password_window));
            this.lbTitle = new Label();
            this.tbPassword = new TextBox();
            this.btOk = new Button();
            this.btClose = new Button();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Location = new System.Drawing.Point(12, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(167, 13);
            this.lbTitle.TabIndex = 0;
            this.lbTitle.Text = "Insert the password for the device";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(15, 36);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(158, 20);
            this.tbPassword.TabIndex = 1;
            this.tbPassword.KeyUp += new KeyEventHandler(this.tbPassword_KeyUp);
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(15, 74);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 2;
            this.btOk.Text = "Ok";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new EventHandler(this.btOk_Click);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(106, 74);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // Password_window
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(193, 109);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lbTitle);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Password_window";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Enter Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Constructor for reboot and DHCP, which need no addresses; the address fields stay null.
        /// </summary>
        public Password_window(Device d, PasswordList password_list, int message_type)
        {
            InitializeComponent();
            dev = d;
            pass_list = password_list;
            msg_type = message_type;
        }

        /// <summary>
        /// Constructor for message type 2; ipToByte does no validation, so malformed address text
        /// throws while the packet is built.
        /// </summary>
        public Password_window(Device d, PasswordList password_list, int message_type, string ip, string submask, string gateway)
        {
            InitializeComponent();
            dev = d;
            pass_list = password_list;
            msg_type = message_type;

            this.ip = ip;
            this.submask = submask;
            this.gateway = gateway;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Same dispatch as the Enter handler below; DHCP is always requested with mode 1.
            if (msg_type == 0)
                rebootMsg();
            else if (msg_type == 1)
                dhcpMsg(1);
            else if (msg_type == 2)
                staticMsg();
        }

        private void rebootMsg()
        {
            // A non-empty challenge from discovery means the device expects a digest instead of
            // the plain password.
            if (dev.getChallenge() != null && dev.getChallenge().Length > 0)       // encrypted
            {
                encryptedReboot();
                return;
            }
            
            pass_list.Add(tbPassword.Text);
            // Starting from the failure text means a missing reply (null from a timeout) is
            // reported as a wrong password too.
            String result = "Authentication Failure";
            Device dev2 = Util.sendMessage(Util.getRebootMsg(dev, System.Text.Encoding.ASCII.GetBytes(tbPassword.Text),false));

            if (dev2 != null)
                result = dev2.getMsg();

            // Success is any reply text other than this exact failure string.
            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void encryptedReboot()
        {
            pass_list.Add(tbPassword.Text);

            // Asks the device, addressed by its MAC, for a fresh reply; dev2 then supplies the
            // challenge, version and vendor GUID, so the digest never uses the older challenge
            // held by dev.
            Device dev2 = Util.sendMessage(Util.getDvktV2Cookie(dev));
            String result = "Authentication Failure";
            if (dev2 != null)
                dev2 = Util.sendMessage(Util.getRebootMsg(dev2, Util.MD5Encrypt(tbPassword.Text, dev2, 5), true));
            if (dev2 != null)
                result = dev2.getMsg();

            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void dhcpMsg(int mode)
        {
            // mode goes into the packet as a single byte, so it must be 0-255.
            if (dev.getChallenge() != null && dev.getChallenge().Length > 0)       // encrypted
            {
                encryptedDhcp(mode);
                return;
            }

            pass_list.Add(tbPassword.Text);
            String result = "Authentication Failure";
            Device dev2 = Util.sendMessage(Util.getDhcpMsg(dev, mode, System.Text.Encoding.ASCII.GetBytes(tbPassword.Text), false));

            if (dev2 != null)
                result = dev2.getMsg();

            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }

        }

        private void encryptedDhcp(int mode)
        {
            pass_list.Add(tbPassword.Text);

            Device dev2 = Util.sendMessage(Util.getDvktV2Cookie(dev));
            String result = "Authentication Failure";
            if (dev2 != null)
                dev2 = Util.sendMessage(Util.getDhcpMsg(dev2, mode, Util.MD5Encrypt(tbPassword.Text, dev2, 7), true));
            if (dev2 != null)
                result = dev2.getMsg();

            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void staticMsg()
        {
            if (dev.getChallenge() != null && dev.getChallenge().Length > 0)       // encrypted
            {
                encryptedStatic();
                return;
            }

            pass_list.Add(tbPassword.Text);
            String result = "Authentication Failure";
            // The three address strings are encoded into the packet as four bytes each.
            Device dev2 = Util.sendMessage(Util.getStaticMsg(dev, ip, submask, gateway, System.Text.Encoding.ASCII.GetBytes(tbPassword.Text),false));

            if (dev2 != null)
                result = dev2.getMsg();

            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void encryptedStatic()
        {
            pass_list.Add(tbPassword.Text);

            Device dev2 = Util.sendMessage(Util.getDvktV2Cookie(dev));
            String result = "Authentication Failure";
            if (dev2 != null)
                dev2 = Util.sendMessage(Util.getStaticMsg(dev2, ip, submask, gateway, Util.MD5Encrypt(tbPassword.Text, dev2, 3, ip, submask, gateway), true));
            
            if(dev2 != null)
                result = dev2.getMsg();

            if (result.Equals("Authentication Failure"))
                MessageBox.Show("Wrong password", "Wrong password", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            // Cancel lets the caller tell a dismissed dialog from a successful command.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void tbPassword_KeyUp(object sender, KeyEventArgs e)
        {
          // Enter in the password box runs the same dispatch as the OK button, so both places must
          // change together.
          if (e.KeyValue == (int)Keys.Enter)
          {
               if (msg_type == 0)
                   rebootMsg();
               else if (msg_type == 1)
                   dhcpMsg(1);
               else if (msg_type == 2)
                   staticMsg();
          }
        }


    }
}
