/*
 * Modal settings dialog that loads a three-line key=value file from the path given by
 * RegistryHelper.getIdigiPath, lets the user choose a server by IP address or by host name, takes
 * a login and password, and rewrites the file on OK. The constructor fills the controls from the
 * file. After that, every text or radio change runs checkSettings, which keeps OK disabled and the
 * error icon shown while a required field is empty or invalid. The password is written through
 * Util.Base64_Encode and read back through Util.Base64_Decode, so the two must stay inverses.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Device_Discovery
{
    /// <summary>
    /// Dialog for the server and account settings.
    /// </summary>
    public class AccountConfig : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label lbTitle;
        private Label lbConfig;
        private GroupBox gbServerSettings;
        private ComboBox cbHostName;
        private TextBox tbIpAddress;
        private RadioButton rbHostName;
        private RadioButton rbIpAddress;
        private GroupBox gbAccountSettings;
        private TextBox tbPassword;
        private TextBox tbUserName;
        private LinkLabel llNewAccount;
        private Label lbPassword;
        private Label lbUserName;
        private Button btCancel;
        private Button btOk;
        private Panel pnHeader;
        private Label lbError;
        private PictureBox pbError;
        private PictureBox pbIFentetor;

        /// <summary>
        /// The default host name is set before the file is read so that a Server= line replaces it,
        /// and checkSettings runs last so the error line matches whatever ended up loaded.
        /// </summary>
        public AccountConfig()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // show only the important icon
            this.pbError.Enabled = false;

            // set default
            this.cbHostName.Text = "developer.idigi.com";

            // Get registry config
            String path = RegistryHelper.getIdigiPath();

            // Read the file
            try
            {
                FileStream fp = new FileStream(path, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fp);

                String Buffer = "";
                // The expected layout is IP=<address> or Server=<host>, then User=<name>, then
                // Password=<encoded>. Each prefix is stripped by its length: "IP=" is 3
                // characters, "Server=" 7, "User=" 5 and "Password=" 9. An empty file leaves every
                // default in place.
                if ((Buffer = sr.ReadLine()) != null)
                {
                    if (Buffer.StartsWith("IP="))
                    {
                        this.tbIpAddress.Text = Buffer.Remove(0, 3);
                        this.rbIpAddress.Checked = true;
                    }
                    else if (Buffer.StartsWith("Server="))
                    {
                        this.cbHostName.Text = Buffer.Remove(0, 7);
                    }

                    // If the user or password line is missing, ReadLine returns null and Remove
                    // throws. The empty catch then keeps whatever fields were already set, as it
                    // does for a missing or unreadable file.
                    String username = sr.ReadLine();
                    String password = sr.ReadLine();
                    this.tbUserName.Text = username.Remove(0, 5);
                    this.tbPassword.Text = Util.Base64_Decode(password.Remove(0, 9));
                }
                sr.Close();
                fp.Close();
            }
            catch
            {
            }

            checkSettings();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void rbIpAddress_CheckedChanged(object sender, EventArgs e)
        {
            this.tbIpAddress.Enabled = true;
            this.cbHostName.Enabled = false;
            this.btOk.Enabled = true;

            checkSettings();
        }

        private void rbHostName_CheckedChanged(object sender, EventArgs e)
        {
            this.tbIpAddress.Enabled = false;
            this.cbHostName.Enabled = true;
            this.btOk.Enabled = true;

            checkSettings();
        }

        /// <summary>
        /// Later checks overwrite earlier ones, so only the last failing rule is shown. With both
        /// login and password empty, the password message wins. Any message disables OK and shows
        /// the icon; an empty string enables OK and hides it.
        /// </summary>
        private void checkSettings()
        {
            String error = "";

            if (this.rbIpAddress.Checked)
            {
                if (this.tbIpAddress.Text.Equals("")) error = "iFentetor Server IP Address must be specified.";
                // valid ip
                else if (!Util.isIP(this.tbIpAddress.Text)) error = "The IP " + 
                    this.tbIpAddress.Text + " is not a correct IP.";
            }
            else
            {
                if (cbHostName.Text.Equals("")) error = "iFentetor Server Host Name must be specified.";
            }

            if (tbUserName.Text.Equals("")) error = "iFentetor Account login must be specified.";
            if (tbPassword.Text.Equals("")) error = "iFentetor Account password must be specified.";

            lbError.Text = error;
            if (error.Length > 0)
            {
                this.btOk.Enabled = false;
                this.pbError.Visible = true;
            }
            else
            {
                this.btOk.Enabled = true;
                this.pbError.Visible = false;
            }
        }

        /// <summary>
        /// FileMode.Create truncates the old file, so only the lines written here remain, and the
        /// server line is written only for the checked radio button. On an exception the message is
        /// shown, DialogResult is never set to OK, and the dialog still closes.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                String path = RegistryHelper.getIdigiPath();

                // Write file (erase old config)
                FileStream fp = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fp);

                if (this.rbIpAddress.Checked)
                {
                    sw.WriteLine("IP=" + this.tbIpAddress.Text);
                }
                else if (this.rbHostName.Checked)
                {
                    sw.WriteLine("Server=" + this.cbHostName.Text);
                }

                sw.WriteLine("User=" + this.tbUserName.Text);
                sw.WriteLine("Password=" + 
                    Util.Base64_Encode(this.tbPassword.Text));
                sw.Close();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Close();
        }

        /// <summary>
        /// This shared handler is wired to the host-name box, the IP box, and the login and
        /// password boxes, so validation runs on every keystroke.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            checkSettings();
        }

        private void llNewAccount_Click(object sender, EventArgs e)
        {
            // open a new browser window to create an iFentetor account
            Browser browser = new Browser();
            browser.ShowDialog();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: it makes the host-name radio initially checked with the IP box
        /// disabled, hides the error icon, and wires every handler above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountConfig));
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbConfig = new System.Windows.Forms.Label();
            this.gbServerSettings = new System.Windows.Forms.GroupBox();
            this.cbHostName = new System.Windows.Forms.ComboBox();
            this.tbIpAddress = new System.Windows.Forms.TextBox();
            this.rbHostName = new System.Windows.Forms.RadioButton();
            this.rbIpAddress = new System.Windows.Forms.RadioButton();
            this.gbAccountSettings = new System.Windows.Forms.GroupBox();
            this.pbIFentetor = new System.Windows.Forms.PictureBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.llNewAccount = new System.Windows.Forms.LinkLabel();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbUserName = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.pnHeader = new System.Windows.Forms.Panel();
            this.pbError = new System.Windows.Forms.PictureBox();
            this.lbError = new System.Windows.Forms.Label();
            this.gbServerSettings.SuspendLayout();
            this.gbAccountSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetor)).BeginInit();
            this.pnHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.Location = new System.Drawing.Point(3, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(142, 17);
            this.lbTitle.TabIndex = 1;
            this.lbTitle.Text = "iFentetor Configuration";
            // 
            // lbConfig
            // 
            this.lbConfig.AutoSize = true;
            this.lbConfig.Location = new System.Drawing.Point(9, 67);
            this.lbConfig.Name = "lbConfig";
            this.lbConfig.Size = new System.Drawing.Size(114, 13);
            this.lbConfig.TabIndex = 2;
            this.lbConfig.Text = "Set iFentetor Configuration:";
            // 
            // gbServerSettings
            // 
            this.gbServerSettings.Controls.Add(this.cbHostName);
            this.gbServerSettings.Controls.Add(this.tbIpAddress);
            this.gbServerSettings.Controls.Add(this.rbHostName);
            this.gbServerSettings.Controls.Add(this.rbIpAddress);
            this.gbServerSettings.Location = new System.Drawing.Point(12, 92);
            this.gbServerSettings.Name = "gbServerSettings";
            this.gbServerSettings.Size = new System.Drawing.Size(268, 83);
            this.gbServerSettings.TabIndex = 3;
            this.gbServerSettings.TabStop = false;
            this.gbServerSettings.Text = "iFentetor Server Settings";
            // 
            // cbHostName
            // 
            this.cbHostName.FormattingEnabled = true;
            this.cbHostName.Items.AddRange(new object[] {
            "developer.idigi.com"});
            this.cbHostName.Location = new System.Drawing.Point(92, 46);
            this.cbHostName.Name = "cbHostName";
            this.cbHostName.Size = new System.Drawing.Size(170, 21);
            this.cbHostName.TabIndex = 3;
            this.cbHostName.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Enabled = false;
            this.tbIpAddress.Location = new System.Drawing.Point(92, 19);
            this.tbIpAddress.MaxLength = 15;
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.Size = new System.Drawing.Size(170, 20);
            this.tbIpAddress.TabIndex = 2;
            this.tbIpAddress.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // rbHostName
            // 
            this.rbHostName.AutoSize = true;
            this.rbHostName.Checked = true;
            this.rbHostName.Location = new System.Drawing.Point(7, 47);
            this.rbHostName.Name = "rbHostName";
            this.rbHostName.Size = new System.Drawing.Size(81, 17);
            this.rbHostName.TabIndex = 1;
            this.rbHostName.TabStop = true;
            this.rbHostName.Text = "Host Name:";
            this.rbHostName.UseVisualStyleBackColor = true;
            this.rbHostName.CheckedChanged += new System.EventHandler(this.rbHostName_CheckedChanged);
            // 
            // rbIpAddress
            // 
            this.rbIpAddress.AutoSize = true;
            this.rbIpAddress.Location = new System.Drawing.Point(7, 19);
            this.rbIpAddress.Name = "rbIpAddress";
            this.rbIpAddress.Size = new System.Drawing.Size(79, 17);
            this.rbIpAddress.TabIndex = 0;
            this.rbIpAddress.Text = "IP Address:";
            this.rbIpAddress.UseVisualStyleBackColor = true;
            this.rbIpAddress.CheckedChanged += new System.EventHandler(this.rbIpAddress_CheckedChanged);
            // 
            // gbAccountSettings
            // 
            this.gbAccountSettings.Controls.Add(this.pbIFentetor);
            this.gbAccountSettings.Controls.Add(this.tbPassword);
            this.gbAccountSettings.Controls.Add(this.tbUserName);
            this.gbAccountSettings.Controls.Add(this.llNewAccount);
            this.gbAccountSettings.Controls.Add(this.lbPassword);
            this.gbAccountSettings.Controls.Add(this.lbUserName);
            this.gbAccountSettings.Location = new System.Drawing.Point(12, 181);
            this.gbAccountSettings.Name = "gbAccountSettings";
            this.gbAccountSettings.Size = new System.Drawing.Size(268, 101);
            this.gbAccountSettings.TabIndex = 4;
            this.gbAccountSettings.TabStop = false;
            this.gbAccountSettings.Text = "iFentetor Account Settings";
            // 
            // pbIFentetor
            // 
            this.pbIFentetor.Image = ((System.Drawing.Image)(resources.GetObject("pbIFentetor.Image")));
            this.pbIFentetor.Location = new System.Drawing.Point(10, 72);
            this.pbIFentetor.Name = "pbIFentetor";
            this.pbIFentetor.Size = new System.Drawing.Size(16, 16);
            this.pbIFentetor.TabIndex = 5;
            this.pbIFentetor.TabStop = false;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(82, 47);
            this.tbPassword.MaxLength = 100;
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(180, 20);
            this.tbPassword.TabIndex = 4;
            this.tbPassword.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(82, 20);
            this.tbUserName.MaxLength = 100;
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(180, 20);
            this.tbUserName.TabIndex = 3;
            this.tbUserName.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // llNewAccount
            // 
            this.llNewAccount.AutoSize = true;
            this.llNewAccount.Location = new System.Drawing.Point(31, 75);
            this.llNewAccount.Name = "llNewAccount";
            this.llNewAccount.Size = new System.Drawing.Size(136, 13);
            this.llNewAccount.TabIndex = 2;
            this.llNewAccount.TabStop = true;
            this.llNewAccount.Text = "Create a new iFentetor Account";
            this.llNewAccount.Click += new System.EventHandler(this.llNewAccount_Click);
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(7, 50);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(56, 13);
            this.lbPassword.TabIndex = 1;
            this.lbPassword.Text = "Password:";
            // 
            // lbUserName
            // 
            this.lbUserName.AutoSize = true;
            this.lbUserName.Location = new System.Drawing.Point(7, 23);
            this.lbUserName.Name = "lbUserName";
            this.lbUserName.Size = new System.Drawing.Size(63, 13);
            this.lbUserName.TabIndex = 0;
            this.lbUserName.Text = "User Name:";
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(208, 293);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 8;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(127, 293);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 9;
            this.btOk.Text = "OK";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // pnHeader
            // 
            this.pnHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnHeader.Controls.Add(this.pbError);
            this.pnHeader.Controls.Add(this.lbError);
            this.pnHeader.Controls.Add(this.lbTitle);
            this.pnHeader.Location = new System.Drawing.Point(0, 0);
            this.pnHeader.Name = "pnHeader";
            this.pnHeader.Size = new System.Drawing.Size(298, 54);
            this.pnHeader.TabIndex = 10;
            // 
            // pbError
            // 
            this.pbError.Image = ((System.Drawing.Image)(resources.GetObject("pbError.Image")));
            this.pbError.Location = new System.Drawing.Point(6, 29);
            this.pbError.Name = "pbError";
            this.pbError.Size = new System.Drawing.Size(16, 16);
            this.pbError.TabIndex = 3;
            this.pbError.TabStop = false;
            this.pbError.Visible = false;
            // 
            // lbError
            // 
            this.lbError.AutoSize = true;
            this.lbError.Location = new System.Drawing.Point(28, 32);
            this.lbError.Name = "lbError";
            this.lbError.Size = new System.Drawing.Size(35, 13);
            this.lbError.TabIndex = 2;
            this.lbError.Text = "label5";
            // 
            // AccountConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(295, 328);
            this.Controls.Add(this.pnHeader);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.gbAccountSettings);
            this.Controls.Add(this.gbServerSettings);
            this.Controls.Add(this.lbConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AccountConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "iFentetor Configuration";
            this.gbServerSettings.ResumeLayout(false);
            this.gbServerSettings.PerformLayout();
            this.gbAccountSettings.ResumeLayout(false);
            this.gbAccountSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetor)).EndInit();
            this.pnHeader.ResumeLayout(false);
            this.pnHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
