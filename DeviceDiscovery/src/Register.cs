/*
 * A dialog that registers one device with a web service, identified by a MAC address, an IMEI
 * number or a raw ID, under a saved or a custom account. On construction it loads the saved
 * account from a file whose path comes from RegistryHelper. Each edit reruns checks that share
 * lbError, pbError and btRegister, so the last check to run decides whether Register is enabled.
 * Clicking Register copies the chosen identifier and credentials into fields and starts a worker
 * thread, while the UI thread blocks in a modal wait dialog. The worker sends the request, closes
 * the wait dialog and shows the outcome through Invoke on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace Device_Discovery
{
    public class Register : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.Label lbError;
        private System.Windows.Forms.GroupBox gbDevIdentification;
        private System.Windows.Forms.GroupBox gbAccountSettings;
        private System.Windows.Forms.TextBox tbId;
        private System.Windows.Forms.TextBox tbImei;
        private System.Windows.Forms.TextBox tbMac;
        private System.Windows.Forms.RadioButton rbId;
        private System.Windows.Forms.RadioButton rbImei;
        private System.Windows.Forms.RadioButton rbMac;
        private System.Windows.Forms.Label lbDevIdentification;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.Label lbUser;
        private System.Windows.Forms.Label lbServer;
        private System.Windows.Forms.RadioButton rbCustomAccount;
        private System.Windows.Forms.RadioButton rbCurrentAccount;
        private System.Windows.Forms.LinkLabel llCreateAccount;
        private System.Windows.Forms.LinkLabel llConfigAccount;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btRegister;
        private System.Windows.Forms.Panel pnHeader;
        private System.Windows.Forms.PictureBox pbHeader;
        private System.Windows.Forms.PictureBox pbError;
        private System.Windows.Forms.PictureBox pbIFentetor;

        /// <summary>
        /// Identifier placed in the request body; set from the checked identifier option when
        /// Register is clicked.
        /// </summary>
        private string id;

        /// <summary>
        /// Saved account read by fillData; null until a read succeeds, and kept unchanged when a
        /// later read fails.
        /// </summary>
        private string current_server;
        private string current_user;
        private string current_pass;

        /// <summary>
        /// Credentials the worker thread uses; filled on the UI thread before the thread starts, so
        /// the worker reads only these fields and never the controls.
        /// </summary>
        private string server;
        private string user;
        private string pass;

        /// <summary>
        /// Created on the UI thread in btRegister_Click and closed from the worker through
        /// CloseWaitWindow.
        /// </summary>
        private WaitDialog wait_window;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Register));
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbError = new System.Windows.Forms.Label();
            this.gbDevIdentification = new System.Windows.Forms.GroupBox();
            this.tbId = new System.Windows.Forms.TextBox();
            this.tbImei = new System.Windows.Forms.TextBox();
            this.tbMac = new System.Windows.Forms.TextBox();
            this.rbId = new System.Windows.Forms.RadioButton();
            this.rbImei = new System.Windows.Forms.RadioButton();
            this.rbMac = new System.Windows.Forms.RadioButton();
            this.lbDevIdentification = new System.Windows.Forms.Label();
            this.gbAccountSettings = new System.Windows.Forms.GroupBox();
            this.pbIFentetor = new System.Windows.Forms.PictureBox();
            this.llCreateAccount = new System.Windows.Forms.LinkLabel();
            this.llConfigAccount = new System.Windows.Forms.LinkLabel();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbUser = new System.Windows.Forms.Label();
            this.lbServer = new System.Windows.Forms.Label();
            this.rbCustomAccount = new System.Windows.Forms.RadioButton();
            this.rbCurrentAccount = new System.Windows.Forms.RadioButton();
            this.btClose = new System.Windows.Forms.Button();
            this.btRegister = new System.Windows.Forms.Button();
            this.pnHeader = new System.Windows.Forms.Panel();
            this.pbError = new System.Windows.Forms.PictureBox();
            this.pbHeader = new System.Windows.Forms.PictureBox();
            this.gbDevIdentification.SuspendLayout();
            this.gbAccountSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetor)).BeginInit();
            this.pnHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.Location = new System.Drawing.Point(3, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(98, 13);
            this.lbTitle.TabIndex = 0;
            this.lbTitle.Text = "Register Device";
            // 
            // lbError
            // 
            this.lbError.AutoSize = true;
            this.lbError.Location = new System.Drawing.Point(25, 31);
            this.lbError.Name = "lbError";
            this.lbError.Size = new System.Drawing.Size(240, 13);
            this.lbError.TabIndex = 1;
            this.lbError.Text = "This dialog allows the devices registration to iFentetor.";
            // 
            // gbDevIdentification
            // 
            this.gbDevIdentification.Controls.Add(this.tbId);
            this.gbDevIdentification.Controls.Add(this.tbImei);
            this.gbDevIdentification.Controls.Add(this.tbMac);
            this.gbDevIdentification.Controls.Add(this.rbId);
            this.gbDevIdentification.Controls.Add(this.rbImei);
            this.gbDevIdentification.Controls.Add(this.rbMac);
            this.gbDevIdentification.Controls.Add(this.lbDevIdentification);
            this.gbDevIdentification.Location = new System.Drawing.Point(12, 70);
            this.gbDevIdentification.Name = "gbDevIdentification";
            this.gbDevIdentification.Size = new System.Drawing.Size(371, 147);
            this.gbDevIdentification.TabIndex = 2;
            this.gbDevIdentification.TabStop = false;
            this.gbDevIdentification.Text = "Device Identification";
            // 
            // tbId
            // 
            this.tbId.Enabled = false;
            this.tbId.Location = new System.Drawing.Point(116, 112);
            this.tbId.MaxLength = 35;
            this.tbId.Name = "tbId";
            this.tbId.Size = new System.Drawing.Size(243, 20);
            this.tbId.TabIndex = 6;
            this.tbId.TextChanged += new System.EventHandler(this.tbId_TextChanged);
            // 
            // tbImei
            // 
            this.tbImei.Enabled = false;
            this.tbImei.Location = new System.Drawing.Point(116, 86);
            this.tbImei.MaxLength = 15;
            this.tbImei.Name = "tbImei";
            this.tbImei.Size = new System.Drawing.Size(243, 20);
            this.tbImei.TabIndex = 5;
            this.tbImei.TextChanged += new System.EventHandler(this.tbImei_TextChanged);
            // 
            // tbMac
            // 
            this.tbMac.Location = new System.Drawing.Point(116, 60);
            this.tbMac.MaxLength = 17;
            this.tbMac.Name = "tbMac";
            this.tbMac.Size = new System.Drawing.Size(243, 20);
            this.tbMac.TabIndex = 4;
            this.tbMac.TextChanged += new System.EventHandler(this.tbMac_TextChanged);
            // 
            // rbId
            // 
            this.rbId.AutoSize = true;
            this.rbId.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbId.Location = new System.Drawing.Point(10, 115);
            this.rbId.Name = "rbId";
            this.rbId.Size = new System.Drawing.Size(76, 17);
            this.rbId.TabIndex = 3;
            this.rbId.Text = "Device ID:";
            this.rbId.UseVisualStyleBackColor = true;
            this.rbId.CheckedChanged += new System.EventHandler(this.rbId_CheckedChanged);
            // 
            // rbImei
            // 
            this.rbImei.AutoSize = true;
            this.rbImei.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbImei.Location = new System.Drawing.Point(10, 87);
            this.rbImei.Name = "rbImei";
            this.rbImei.Size = new System.Drawing.Size(87, 17);
            this.rbImei.TabIndex = 2;
            this.rbImei.Text = "Device IMEI:";
            this.rbImei.UseVisualStyleBackColor = true;
            this.rbImei.CheckedChanged += new System.EventHandler(this.rbImei_CheckedChanged);
            // 
            // rbMac
            // 
            this.rbMac.AutoSize = true;
            this.rbMac.Checked = true;
            this.rbMac.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbMac.Location = new System.Drawing.Point(10, 60);
            this.rbMac.Name = "rbMac";
            this.rbMac.Size = new System.Drawing.Size(88, 17);
            this.rbMac.TabIndex = 1;
            this.rbMac.TabStop = true;
            this.rbMac.Text = "Device MAC:";
            this.rbMac.UseVisualStyleBackColor = true;
            this.rbMac.CheckedChanged += new System.EventHandler(this.rbMac_CheckedChanged);
            // 
            // lbDevIdentification
            // 
            this.lbDevIdentification.AutoSize = true;
            this.lbDevIdentification.Location = new System.Drawing.Point(7, 20);
            this.lbDevIdentification.Name = "lbDevIdentification";
            this.lbDevIdentification.Size = new System.Drawing.Size(352, 26);
            this.lbDevIdentification.TabIndex = 0;
            this.lbDevIdentification.Text = "Enter a device\'s MAC address, if the device doesn\'t have a MAC address\r\nthen add i" +
                "t by IMEI number or device ID.";
            // 
            // gbAccountSettings
            // 
            this.gbAccountSettings.Controls.Add(this.pbIFentetor);
            this.gbAccountSettings.Controls.Add(this.llCreateAccount);
            this.gbAccountSettings.Controls.Add(this.llConfigAccount);
            this.gbAccountSettings.Controls.Add(this.tbPassword);
            this.gbAccountSettings.Controls.Add(this.tbUser);
            this.gbAccountSettings.Controls.Add(this.tbServer);
            this.gbAccountSettings.Controls.Add(this.lbPassword);
            this.gbAccountSettings.Controls.Add(this.lbUser);
            this.gbAccountSettings.Controls.Add(this.lbServer);
            this.gbAccountSettings.Controls.Add(this.rbCustomAccount);
            this.gbAccountSettings.Controls.Add(this.rbCurrentAccount);
            this.gbAccountSettings.Location = new System.Drawing.Point(12, 223);
            this.gbAccountSettings.Name = "gbAccountSettings";
            this.gbAccountSettings.Size = new System.Drawing.Size(371, 190);
            this.gbAccountSettings.TabIndex = 3;
            this.gbAccountSettings.TabStop = false;
            this.gbAccountSettings.Text = "iFentetor Account Settings";
            // 
            // pbIFentetor
            // 
            this.pbIFentetor.Image = ((System.Drawing.Image)(resources.GetObject("pbIFentetor.Image")));
            this.pbIFentetor.Location = new System.Drawing.Point(37, 157);
            this.pbIFentetor.Name = "pbIFentetor";
            this.pbIFentetor.Size = new System.Drawing.Size(16, 16);
            this.pbIFentetor.TabIndex = 10;
            this.pbIFentetor.TabStop = false;
            // 
            // llCreateAccount
            // 
            this.llCreateAccount.AutoSize = true;
            this.llCreateAccount.Location = new System.Drawing.Point(59, 160);
            this.llCreateAccount.Name = "llCreateAccount";
            this.llCreateAccount.Size = new System.Drawing.Size(136, 13);
            this.llCreateAccount.TabIndex = 9;
            this.llCreateAccount.TabStop = true;
            this.llCreateAccount.Text = "Create a new iFentetor Account";
            this.llCreateAccount.Click += new System.EventHandler(this.llCreateAccount_Click);
            // 
            // llConfigAccount
            // 
            this.llConfigAccount.AutoSize = true;
            this.llConfigAccount.Location = new System.Drawing.Point(179, 22);
            this.llConfigAccount.Name = "llConfigAccount";
            this.llConfigAccount.Size = new System.Drawing.Size(95, 13);
            this.llConfigAccount.TabIndex = 8;
            this.llConfigAccount.TabStop = true;
            this.llConfigAccount.Text = "Configure Account";
            this.llConfigAccount.Click += new System.EventHandler(this.llConfigAccount_Click);
            // 
            // tbPassword
            // 
            this.tbPassword.Enabled = false;
            this.tbPassword.Location = new System.Drawing.Point(116, 127);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(243, 20);
            this.tbPassword.TabIndex = 7;
            this.tbPassword.TextChanged += new System.EventHandler(this.CustomAccountTextBoxes_TextChanged);
            // 
            // tbUser
            // 
            this.tbUser.Enabled = false;
            this.tbUser.Location = new System.Drawing.Point(116, 100);
            this.tbUser.Name = "tbUser";
            this.tbUser.Size = new System.Drawing.Size(243, 20);
            this.tbUser.TabIndex = 6;
            this.tbUser.TextChanged += new System.EventHandler(this.CustomAccountTextBoxes_TextChanged);
            // 
            // tbServer
            // 
            this.tbServer.Enabled = false;
            this.tbServer.Location = new System.Drawing.Point(116, 73);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(243, 20);
            this.tbServer.TabIndex = 5;
            this.tbServer.TextChanged += new System.EventHandler(this.CustomAccountTextBoxes_TextChanged);
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(34, 130);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(79, 13);
            this.lbPassword.TabIndex = 4;
            this.lbPassword.Text = "iFentetor Password:";
            // 
            // lbUser
            // 
            this.lbUser.AutoSize = true;
            this.lbUser.Location = new System.Drawing.Point(34, 103);
            this.lbUser.Name = "lbUser";
            this.lbUser.Size = new System.Drawing.Size(55, 13);
            this.lbUser.TabIndex = 3;
            this.lbUser.Text = "iFentetor User:";
            // 
            // lbServer
            // 
            this.lbServer.AutoSize = true;
            this.lbServer.Location = new System.Drawing.Point(34, 73);
            this.lbServer.Name = "lbServer";
            this.lbServer.Size = new System.Drawing.Size(64, 13);
            this.lbServer.TabIndex = 2;
            this.lbServer.Text = "iFentetor Server:";
            // 
            // rbCustomAccount
            // 
            this.rbCustomAccount.AutoSize = true;
            this.rbCustomAccount.Location = new System.Drawing.Point(10, 44);
            this.rbCustomAccount.Name = "rbCustomAccount";
            this.rbCustomAccount.Size = new System.Drawing.Size(171, 17);
            this.rbCustomAccount.TabIndex = 1;
            this.rbCustomAccount.Text = "Specify a custom iFentetor account";
            this.rbCustomAccount.UseVisualStyleBackColor = true;
            this.rbCustomAccount.CheckedChanged += new System.EventHandler(this.rbCustomAccount_CheckedChanged);
            // 
            // rbCurrentAccount
            // 
            this.rbCurrentAccount.AutoSize = true;
            this.rbCurrentAccount.Checked = true;
            this.rbCurrentAccount.Location = new System.Drawing.Point(10, 20);
            this.rbCurrentAccount.Name = "rbCurrentAccount";
            this.rbCurrentAccount.Size = new System.Drawing.Size(163, 17);
            this.rbCurrentAccount.TabIndex = 0;
            this.rbCurrentAccount.TabStop = true;
            this.rbCurrentAccount.Text = "Use the current iFentetor account";
            this.rbCurrentAccount.UseVisualStyleBackColor = true;
            this.rbCurrentAccount.CheckedChanged += new System.EventHandler(this.rbCurrentAccount_CheckedChanged);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(308, 423);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 4;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btRegister
            // 
            this.btRegister.Enabled = false;
            this.btRegister.Location = new System.Drawing.Point(227, 423);
            this.btRegister.Name = "btRegister";
            this.btRegister.Size = new System.Drawing.Size(75, 23);
            this.btRegister.TabIndex = 5;
            this.btRegister.Text = "Register";
            this.btRegister.UseVisualStyleBackColor = true;
            this.btRegister.Click += new System.EventHandler(this.btRegister_Click);
            // 
            // pnHeader
            // 
            this.pnHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnHeader.Controls.Add(this.pbError);
            this.pnHeader.Controls.Add(this.pbHeader);
            this.pnHeader.Controls.Add(this.lbTitle);
            this.pnHeader.Controls.Add(this.lbError);
            this.pnHeader.Location = new System.Drawing.Point(0, 0);
            this.pnHeader.Name = "pnHeader";
            this.pnHeader.Size = new System.Drawing.Size(396, 66);
            this.pnHeader.TabIndex = 6;
            // 
            // pbError
            // 
            this.pbError.Image = ((System.Drawing.Image)(resources.GetObject("pbError.Image")));
            this.pbError.Location = new System.Drawing.Point(3, 31);
            this.pbError.Name = "pbError";
            this.pbError.Size = new System.Drawing.Size(16, 16);
            this.pbError.TabIndex = 3;
            this.pbError.TabStop = false;
            this.pbError.Visible = false;
            // 
            // pbHeader
            // 
            this.pbHeader.Image = ((System.Drawing.Image)(resources.GetObject("pbHeader.Image")));
            this.pbHeader.Location = new System.Drawing.Point(321, 0);
            this.pbHeader.Name = "pbHeader";
            this.pbHeader.Size = new System.Drawing.Size(75, 66);
            this.pbHeader.TabIndex = 2;
            this.pbHeader.TabStop = false;
            // 
            // Register
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 458);
            this.Controls.Add(this.pnHeader);
            this.Controls.Add(this.btRegister);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.gbAccountSettings);
            this.Controls.Add(this.gbDevIdentification);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Register";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register";
            this.gbDevIdentification.ResumeLayout(false);
            this.gbDevIdentification.PerformLayout();
            this.gbAccountSettings.ResumeLayout(false);
            this.gbAccountSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetor)).EndInit();
            this.pnHeader.ResumeLayout(false);
            this.pnHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).EndInit();
            this.ResumeLayout(false);

        }

        public Register()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the text boxes.
            fillData();
        }

        private void fillData()
        {
            // Default server shown first; it stays if the file cannot be opened.
            tbServer.Text = "developer.idigi.com";

            String file = RegistryHelper.getIdigiPath();
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.StreamReader reader = new System.IO.StreamReader(fs);

                String buffer = "";
                // The file is read as three lines: a server line with an "IP=" or "Server="
                // prefix, then a user line whose first 5 characters are stripped, then a password
                // line whose first 9 characters are stripped before Base64 decoding, e.g.
                // "Server=host" gives "host" after Remove(0, 7).
                if ((buffer = reader.ReadLine()) != null)
                {
                    if (buffer.StartsWith("IP="))
                    {
                        current_server = buffer.Remove(0, 3);
                    }
                    else if (buffer.StartsWith("Server="))
                    {
                        current_server = buffer.Remove(0, 7);
                    }
                    String user = reader.ReadLine();
                    String pass = reader.ReadLine();
                    current_user = user.Remove(0, 5);
                    current_pass = Util.Base64_Decode(pass.Remove(0, 9));
                }
                reader.Close();

                // When the first line matches neither prefix, current_server is still null here.
                tbServer.Text = current_server;
                tbUser.Text = current_user;
                tbPassword.Text = current_pass;

                // Only disables Register when a server, user or password box is empty; it never
                // enables it.
                checkEmpty();
            }
            catch { }

        }

        /// <summary>
        /// Any exception ends the load with no message, and the boxes keep whatever was assigned
        /// before it.
        /// </summary>
        private void btClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Enables only the MAC box and revalidates it, so the message and button follow the newly
        /// chosen identifier type.
        /// </summary>
        private void rbMac_CheckedChanged(object sender, System.EventArgs e)
        {
            tbMac.Enabled = true;
            tbImei.Enabled = false;
            tbId.Enabled = false;

            checkMac();
        }

        private void rbImei_CheckedChanged(object sender, System.EventArgs e)
        {
            tbMac.Enabled = false;
            tbImei.Enabled = true;
            tbId.Enabled = false;

            checkImei();
        }

        private void rbId_CheckedChanged(object sender, System.EventArgs e)
        {
            tbMac.Enabled = false;
            tbImei.Enabled = false;
            tbId.Enabled = true;

            checkId();
        }

        /// <summary>
        /// Disables the account boxes without rerunning any check, so the button keeps the state
        /// the last check left.
        /// </summary>
        private void rbCurrentAccount_CheckedChanged(object sender, System.EventArgs e)
        {
            tbServer.Enabled = false;
            tbUser.Enabled = false;
            tbPassword.Enabled = false;
        }

        private void rbCustomAccount_CheckedChanged(object sender, System.EventArgs e)
        {
            tbServer.Enabled = true;
            tbUser.Enabled = true;
            tbPassword.Enabled = true;

            checkEmpty();
        }

        /// <summary>
        /// Fixes the identifier and credentials before the worker starts; a raw ID is sent exactly
        /// as typed.
        /// </summary>
        private void btRegister_Click(object sender, System.EventArgs e)
        {
            if (rbMac.Checked)
            {
                id = Util.getIdFromMac(tbMac.Text);
            }
            else if (rbImei.Checked)
            {
                id = Util.getIdFromImei(tbImei.Text);
            }
            else if (rbId.Checked)
            {
                id = tbId.Text;
            }

            if (rbCurrentAccount.Checked)
            {
                // The saved values are used, not the box contents, for the current account.
                server = current_server;
                user = current_user;
                pass = current_pass;
            }
            else if (rbCustomAccount.Checked)
            {
                server = tbServer.Text;
                user = tbUser.Text;
                pass = tbPassword.Text;
            }

            // The wait window is made before the thread starts, so the thread closes this one.
            wait_window = new WaitDialog("Registering device...", "Progress information");
            ThreadStart threadDelegate = new ThreadStart(registerDevice);
            Thread registerThread = new Thread(threadDelegate);
            registerThread.Start();
            // Blocks until the worker closes the dialog through CloseWaitWindow.
            wait_window.ShowDialog();
        }

        private delegate void showRegisterResultCallback(string code);
        /// <summary>
        /// When called from the worker, it re-enters itself on the UI thread through Invoke, which
        /// is synchronous, so the worker waits until the message box is dismissed.
        /// </summary>
        private void showRegisterResult(string code)
        {
            if (this.InvokeRequired)
            {
                showRegisterResultCallback d = new showRegisterResultCallback(showRegisterResult);
                this.Invoke(d, new object[] { code });
            }
            else
            {
                show_msg(code);
            }
        }

        /// <summary>
        /// Worker thread body; the wait dialog is closed before the result is shown so that
        /// ShowDialog in btRegister_Click returns first.
        /// </summary>
        private void registerDevice()
        {
            String result = sendRegister();
            CloseWaitWindow();
            showRegisterResult(result);
        }

        private delegate void CloseWaitWindowCallback();
        /// <summary>
        /// Both the dialog and this form are created on the UI thread, so invoking on this form
        /// reaches the dialog's thread; setCanClose(true) runs before Close.
        /// </summary>
        private void CloseWaitWindow()
        {
            if (wait_window != null)
            {
                if (wait_window.InvokeRequired)
                {
                    CloseWaitWindowCallback d = new CloseWaitWindowCallback(CloseWaitWindow);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    wait_window.setCanClose(true);
                    wait_window.Close();
                }
            }
        }

        /// <summary>
        /// code is either the response body or an exception message; for an HTTP error status the
        /// WebException message contains the code in parentheses, e.g. "(401) Unauthorized", which
        /// selects the 401 branch, while a name-resolution failure falls through to the generic
        /// text.
        /// </summary>
        private void show_msg(string code)
        {
            String title = "";
            String msg = "";

            // Success is recognised only by a location element in the body; a success response
            // without one is reported as an error.
            if (code.Contains("<location>"))
            {
                title = "Device successfully registered";
                msg = "Device was successfully registered to iFentetor.";
            }
            else if (code.Contains("(400)"))
            {
                title = "Device already registered";
                msg = "Couldn't complete the operation.\nError 400: Specified device is already registered.";
            }
            else if (code.Contains("(401)"))
            {
                title = "Error registering device";
                msg = "There was an error trying to register the selected device:\nError 401 - Unauthorized";
            }
            else if (code.Contains("(404)"))
            {
                title = "Error registering device";
                msg = "There was an error trying to register the selected device:\nError 404 - Not Found";
            }
            else
            {
                title = "Error registering device";
                msg = "There was an error trying to register the selected device. Check your settings and try again.";
            }

            // The icon is chosen by comparing the message text, so changing the success text means
            // changing both places.
            if (msg.Equals("Device was successfully registered to iFentetor."))
            {
                System.Windows.Forms.MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Posts an XML body such as
        /// &lt;DeviceCore&gt;&lt;devConnectwareId&gt;ID&lt;/devConnectwareId&gt;&lt;/DeviceCore&gt;
        /// with the stored credentials and returns the response text, or the exception message on
        /// any failure, including non-success status codes, which GetResponse raises as
        /// WebException.
        /// </summary>
        private String sendRegister()
        {
            Stream requestStream = null;
            WebResponse webResponse = null;
            try
            {
                // A server left empty (no saved account) fails here, with the settings message.
                WebRequest webRequest = WebRequest.Create("https://" + server + "/ws/DeviceCore ");
                webRequest.Method = "POST";

                webRequest.Credentials = new NetworkCredential(user, pass);

                String strPost = "<DeviceCore><devConnectwareId>" + id + "</devConnectwareId></DeviceCore>";
                byte[] buffer = Encoding.UTF8.GetBytes(strPost);

                webRequest.ContentType = "text/xml";
                // ContentLength is the UTF-8 byte count, not the string length, so it stays
                // correct for non-ASCII input.
                webRequest.ContentLength = buffer.Length;

                requestStream = webRequest.GetRequestStream();
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();

                webResponse = webRequest.GetResponse();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            Console.WriteLine(((HttpWebResponse)webResponse).StatusDescription);

            // The request stream variable is reused to hold the response stream.
            requestStream = webResponse.GetResponseStream();
            StreamReader responseStreamReader = new StreamReader(requestStream);

            String returnValue = responseStreamReader.ReadToEnd();
            Console.WriteLine(returnValue);

            responseStreamReader.Close();
            requestStream.Close();
            webResponse.Close();

            return returnValue;
        }


        /// <summary>
        /// checkMac runs first and may enable Register, then checkEmpty can disable it again
        /// whenever an account box is empty, whichever account option is chosen.
        /// </summary>
        private void tbMac_TextChanged(object sender, EventArgs e)
        {
            checkMac();
            checkEmpty();
        }

        /// <summary>
        /// The expected format has six two-character groups and five colons, 6*2+5 = 17 characters,
        /// which matches the box's MaxLength.
        /// </summary>
        private void checkMac()
        {
            if (!Util.isMAC(tbMac.Text))
            {
                lbError.Text = "Invalid MAC format. MAC Format:\nXX:XX:XX:XX:XX:XX";
                btRegister.Enabled = false;
                pbError.Visible = true;
            }
            else
            {
                lbError.Text = "This dialog allows the devices registration to iFentetor";
                btRegister.Enabled = true;
                pbError.Visible = false;
            }

            if (rbCustomAccount.Checked)
            {
                checkEmpty();
            }
        }

        private void tbImei_TextChanged(object sender, EventArgs e)
        {
            checkImei();
        }

        /// <summary>
        /// Fifteen digits match the IMEI box's MaxLength of 15.
        /// </summary>
        private void checkImei()
        {
            if (!Util.isIMEI(tbImei.Text))
            {
                lbError.Text = "Invalid IMEI format. IMEI Format:\nNNNNNNNNNNNNNNN (15 digits)";
                btRegister.Enabled = false;
                pbError.Visible = true;
            }
            else
            {
                lbError.Text = "This dialog allows the devices registration to iFentetor";
                btRegister.Enabled = true;
                pbError.Visible = false;
            }

            if (rbCustomAccount.Checked)
            {
                checkEmpty();
            }
        }

        private void tbId_TextChanged(object sender, EventArgs e)
        {
            checkId();
        }

        /// <summary>
        /// Four 8-character groups and three hyphens give 35 characters, the ID box's MaxLength.
        /// </summary>
        private void checkId()
        {
            if (!Util.isID(tbId.Text))
            {
                lbError.Text = "Invalid ID format. ID Format:\nXXXXXXXX-XXXXXXXX-XXXXXXXX-XXXXXXXX";
                btRegister.Enabled = false;
                pbError.Visible = true;
            }
            else
            {
                lbError.Text = "This dialog allows the devices registration to iFentetor";
                btRegister.Enabled = true;
                pbError.Visible = false;
            }

            if (rbCustomAccount.Checked)
            {
                checkEmpty();
            }
        }

        /// <summary>
        /// checkEmpty runs first, then the identifier check sets the button from the identifier's
        /// validity; with a custom account, that check ends by calling checkEmpty again, so an
        /// empty account field has the last word.
        /// </summary>
        private void CustomAccountTextBoxes_TextChanged(object sender, EventArgs e)
        {
            checkEmpty();

            if (rbMac.Checked)
            {
                checkMac();
            }
            else if (rbImei.Checked)
            {
                checkImei();
            }
            else if (rbId.Checked)
            {
                checkId();
            }
        }

        /// <summary>
        /// Fields are checked in the order server, user, password, and only the first empty one's
        /// message is shown; the boxes are read even when the saved account is selected, since they
        /// display it.
        /// </summary>
        private void checkEmpty()
        {
            if (tbServer.Text.Length == 0)
            {
                btRegister.Enabled = false;
                pbError.Visible = true;
                lbError.Text = "iFentetor server must be specified";
            }
            else if (tbUser.Text.Length == 0)
            {
                btRegister.Enabled = false;
                pbError.Visible = true;
                lbError.Text = "iFentetor login must be specified";
            }
            else if (tbPassword.Text.Length == 0)
            {
                btRegister.Enabled = false;
                pbError.Visible = true;
                lbError.Text = "iFentetor password must be specified";
            }
        }

        private void llConfigAccount_Click(object sender, EventArgs e)
        {
            AccountConfig config = new AccountConfig();
            config.ShowDialog();
            // Rereads the file after the modal dialog closes, so current_* and the boxes reflect
            // any saved change.
            fillData();
        }

        private void llCreateAccount_Click(object sender, EventArgs e)
        {
            Browser browser = new Browser();
            browser.ShowDialog();
        }

    }
}
