using System.Collections.Generic;
using System.Windows.Forms;
namespace Device_Discovery
{
    partial class MainWindow : Form
    {
        /// <summary>
        /// Contains information about all devices finded
        /// </summary>
        private List<Device> devices = new List<Device>();
        /// <summary>
        /// Contains dialogs of waiting information
        /// </summary>
        private WaitDialog wait_window;
        /// <summary>
        /// List for passwords
        /// </summary>
        private PasswordList pass_list;


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Form

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.lvDevList = new System.Windows.Forms.ListView();
            this.chIpAddress = new System.Windows.Forms.ColumnHeader();
            this.chMacAddress = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chDevice = new System.Windows.Forms.ColumnHeader();
            this.chDeviceId = new System.Windows.Forms.ColumnHeader();
            this.lbTitle = new System.Windows.Forms.Label();
            this.pnHeader = new System.Windows.Forms.Panel();
            this.lbSubtitle = new System.Windows.Forms.Label();
            this.pbHeader = new System.Windows.Forms.PictureBox();
            this.pnButtons = new System.Windows.Forms.Panel();
            this.btRegister = new System.Windows.Forms.Button();
            this.btConfigure = new System.Windows.Forms.Button();
            this.btRestart = new System.Windows.Forms.Button();
            this.lbDevFound = new System.Windows.Forms.Label();
            this.btRefresh = new System.Windows.Forms.Button();
            this.lbDetails = new System.Windows.Forms.Label();
            this.lbIFentetor = new System.Windows.Forms.Label();
            this.lbIFentetorPanel = new System.Windows.Forms.Label();
            this.llSelected = new System.Windows.Forms.LinkLabel();
            this.llManually = new System.Windows.Forms.LinkLabel();
            this.btClose = new System.Windows.Forms.Button();
            this.pnDetails = new System.Windows.Forms.Panel();
            this.lbDeviceInfo = new System.Windows.Forms.Label();
            this.lbDeviceName = new System.Windows.Forms.Label();
            this.pbIFentetorSelected = new System.Windows.Forms.PictureBox();
            this.pbIFentetorManually = new System.Windows.Forms.PictureBox();
            this.ttButtons = new System.Windows.Forms.ToolTip(this.components);
            this.pnHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).BeginInit();
            this.pnButtons.SuspendLayout();
            this.pnDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetorSelected)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetorManually)).BeginInit();
            this.SuspendLayout();
            // 
            // lvDevList
            // 
            this.lvDevList.Alignment = System.Windows.Forms.ListViewAlignment.SnapToGrid;
            this.lvDevList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chIpAddress,
            this.chMacAddress,
            this.chName,
            this.chDevice,
            this.chDeviceId});
            this.lvDevList.FullRowSelect = true;
            this.lvDevList.GridLines = true;
            this.lvDevList.Location = new System.Drawing.Point(228, 118);
            this.lvDevList.MultiSelect = false;
            this.lvDevList.Name = "lvDevList";
            this.lvDevList.Size = new System.Drawing.Size(552, 264);
            this.lvDevList.TabIndex = 0;
            this.lvDevList.UseCompatibleStateImageBehavior = false;
            this.lvDevList.View = System.Windows.Forms.View.Details;
            this.lvDevList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvDevList_KeyUp);
            this.lvDevList.Click += new System.EventHandler(this.lvDevList_Click);
            // 
            // chIpAddress
            // 
            this.chIpAddress.Text = "IP Address";
            this.chIpAddress.Width = 90;
            // 
            // chMacAddress
            // 
            this.chMacAddress.Text = "MAC Address";
            this.chMacAddress.Width = 110;
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 50;
            // 
            // chDevice
            // 
            this.chDevice.Text = "Device";
            this.chDevice.Width = 170;
            // 
            // chDeviceId
            // 
            this.chDeviceId.Text = "Device ID";
            this.chDeviceId.Width = 210;
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.Location = new System.Drawing.Point(3, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(166, 17);
            this.lbTitle.TabIndex = 1;
            this.lbTitle.Text = "Fentetor Device Discovery";
            // 
            // pnHeader
            // 
            this.pnHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnHeader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pnHeader.Controls.Add(this.lbSubtitle);
            this.pnHeader.Controls.Add(this.pbHeader);
            this.pnHeader.Controls.Add(this.lbTitle);
            this.pnHeader.Location = new System.Drawing.Point(0, 0);
            this.pnHeader.Name = "pnHeader";
            this.pnHeader.Size = new System.Drawing.Size(796, 67);
            this.pnHeader.TabIndex = 2;
            // 
            // lbSubtitle
            // 
            this.lbSubtitle.AutoSize = true;
            this.lbSubtitle.Location = new System.Drawing.Point(3, 36);
            this.lbSubtitle.Name = "lbSubtitle";
            this.lbSubtitle.Size = new System.Drawing.Size(541, 13);
            this.lbSubtitle.TabIndex = 3;
            this.lbSubtitle.Text = "Fentetor Device Discovery tools allows to look for Fentetor devices connected to your LAN" +
                " or PC and register them in Fentetor.";
            // 
            // pbHeader
            // 
            this.pbHeader.Image = ((System.Drawing.Image)(resources.GetObject("pbHeader.Image")));
            this.pbHeader.Location = new System.Drawing.Point(718, 0);
            this.pbHeader.Name = "pbHeader";
            this.pbHeader.Size = new System.Drawing.Size(75, 66);
            this.pbHeader.TabIndex = 2;
            this.pbHeader.TabStop = false;
            // 
            // pnButtons
            // 
            this.pnButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnButtons.Controls.Add(this.btRegister);
            this.pnButtons.Controls.Add(this.btConfigure);
            this.pnButtons.Controls.Add(this.btRestart);
            this.pnButtons.Controls.Add(this.lbDevFound);
            this.pnButtons.Controls.Add(this.btRefresh);
            this.pnButtons.Location = new System.Drawing.Point(228, 91);
            this.pnButtons.Name = "pnButtons";
            this.pnButtons.Size = new System.Drawing.Size(552, 29);
            this.pnButtons.TabIndex = 3;
            // 
            // btRegister
            // 
            this.btRegister.FlatAppearance.BorderSize = 0;
            this.btRegister.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRegister.Image = ((System.Drawing.Image)(resources.GetObject("btRegister.Image")));
            this.btRegister.Location = new System.Drawing.Point(418, 2);
            this.btRegister.Name = "btRegister";
            this.btRegister.Size = new System.Drawing.Size(25, 25);
            this.btRegister.TabIndex = 4;
            this.ttButtons.SetToolTip(this.btRegister, "Register to iFentetor");
            this.btRegister.UseVisualStyleBackColor = true;
            this.btRegister.Click += new System.EventHandler(this.btRegister_Click);
            // 
            // btConfigure
            // 
            this.btConfigure.FlatAppearance.BorderSize = 0;
            this.btConfigure.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btConfigure.Image = ((System.Drawing.Image)(resources.GetObject("btConfigure.Image")));
            this.btConfigure.Location = new System.Drawing.Point(460, 2);
            this.btConfigure.Name = "btConfigure";
            this.btConfigure.Size = new System.Drawing.Size(25, 25);
            this.btConfigure.TabIndex = 3;
            this.ttButtons.SetToolTip(this.btConfigure, "Configure network settings");
            this.btConfigure.UseVisualStyleBackColor = true;
            this.btConfigure.Click += new System.EventHandler(this.btConfigure_Click);
            // 
            // btRestart
            // 
            this.btRestart.FlatAppearance.BorderSize = 0;
            this.btRestart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRestart.Image = ((System.Drawing.Image)(resources.GetObject("btRestart.Image")));
            this.btRestart.Location = new System.Drawing.Point(491, 2);
            this.btRestart.Name = "btRestart";
            this.btRestart.Size = new System.Drawing.Size(25, 25);
            this.btRestart.TabIndex = 2;
            this.ttButtons.SetToolTip(this.btRestart, "Restart device");
            this.btRestart.UseVisualStyleBackColor = true;
            this.btRestart.Click += new System.EventHandler(this.btRestart_Click);
            // 
            // lbDevFound
            // 
            this.lbDevFound.AutoSize = true;
            this.lbDevFound.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDevFound.Location = new System.Drawing.Point(4, 7);
            this.lbDevFound.Name = "lbDevFound";
            this.lbDevFound.Size = new System.Drawing.Size(93, 13);
            this.lbDevFound.TabIndex = 1;
            this.lbDevFound.Text = "Devices found:";
            // 
            // btRefresh
            // 
            this.btRefresh.AutoSize = true;
            this.btRefresh.FlatAppearance.BorderSize = 0;
            this.btRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btRefresh.Image")));
            this.btRefresh.Location = new System.Drawing.Point(522, 2);
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(25, 25);
            this.btRefresh.TabIndex = 0;
            this.ttButtons.SetToolTip(this.btRefresh, "Refresh list");
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            // 
            // lbDetails
            // 
            this.lbDetails.BackColor = System.Drawing.SystemColors.HighlightText;
            this.lbDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDetails.Location = new System.Drawing.Point(13, 91);
            this.lbDetails.Name = "lbDetails";
            this.lbDetails.Size = new System.Drawing.Size(209, 18);
            this.lbDetails.TabIndex = 4;
            this.lbDetails.Text = "Details";
            // 
            // lbIFentetor
            // 
            this.lbIFentetor.BackColor = System.Drawing.SystemColors.HighlightText;
            this.lbIFentetor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbIFentetor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbIFentetor.Location = new System.Drawing.Point(13, 272);
            this.lbIFentetor.Name = "lbIFentetor";
            this.lbIFentetor.Size = new System.Drawing.Size(209, 18);
            this.lbIFentetor.TabIndex = 6;
            this.lbIFentetor.Text = "iFentetor";
            // 
            // lbIFentetorPanel
            // 
            this.lbIFentetorPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbIFentetorPanel.Location = new System.Drawing.Point(13, 290);
            this.lbIFentetorPanel.Name = "lbIFentetorPanel";
            this.lbIFentetorPanel.Size = new System.Drawing.Size(209, 92);
            this.lbIFentetorPanel.TabIndex = 7;
            this.lbIFentetorPanel.Text = "You can register a Fentetor device into an iFentetor\r\naccount from this dialog.";
            // 
            // llSelected
            // 
            this.llSelected.AutoSize = true;
            this.llSelected.Location = new System.Drawing.Point(45, 333);
            this.llSelected.Name = "llSelected";
            this.llSelected.Size = new System.Drawing.Size(124, 13);
            this.llSelected.TabIndex = 8;
            this.llSelected.TabStop = true;
            this.llSelected.Text = "Register selected device";
            this.llSelected.Click += new System.EventHandler(this.btRegister_Click);
            // 
            // llManually
            // 
            this.llManually.AutoSize = true;
            this.llManually.Location = new System.Drawing.Point(45, 355);
            this.llManually.Name = "llManually";
            this.llManually.Size = new System.Drawing.Size(125, 13);
            this.llManually.TabIndex = 9;
            this.llManually.TabStop = true;
            this.llManually.Text = "Register device manually";
            this.llManually.Click += new System.EventHandler(this.llManually_Click);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(705, 388);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 10;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // pnDetails
            // 
            this.pnDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnDetails.Controls.Add(this.lbDeviceInfo);
            this.pnDetails.Controls.Add(this.lbDeviceName);
            this.pnDetails.Location = new System.Drawing.Point(13, 109);
            this.pnDetails.Name = "pnDetails";
            this.pnDetails.Size = new System.Drawing.Size(209, 156);
            this.pnDetails.TabIndex = 11;
            // 
            // lbDeviceInfo
            // 
            this.lbDeviceInfo.Location = new System.Drawing.Point(3, 31);
            this.lbDeviceInfo.Name = "lbDeviceInfo";
            this.lbDeviceInfo.Size = new System.Drawing.Size(201, 123);
            this.lbDeviceInfo.TabIndex = 1;
            // 
            // lbDeviceName
            // 
            this.lbDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDeviceName.Location = new System.Drawing.Point(4, 0);
            this.lbDeviceName.Name = "lbDeviceName";
            this.lbDeviceName.Size = new System.Drawing.Size(200, 31);
            this.lbDeviceName.TabIndex = 0;
            this.lbDeviceName.Text = "No device selected";
            // 
            // pbIFentetorSelected
            // 
            this.pbIFentetorSelected.Image = ((System.Drawing.Image)(resources.GetObject("pbIFentetorSelected.Image")));
            this.pbIFentetorSelected.Location = new System.Drawing.Point(24, 330);
            this.pbIFentetorSelected.Name = "pbIFentetorSelected";
            this.pbIFentetorSelected.Size = new System.Drawing.Size(16, 16);
            this.pbIFentetorSelected.TabIndex = 12;
            this.pbIFentetorSelected.TabStop = false;
            // 
            // pbIFentetorManually
            // 
            this.pbIFentetorManually.Image = ((System.Drawing.Image)(resources.GetObject("pbIFentetorManually.Image")));
            this.pbIFentetorManually.Location = new System.Drawing.Point(24, 352);
            this.pbIFentetorManually.Name = "pbIFentetorManually";
            this.pbIFentetorManually.Size = new System.Drawing.Size(16, 16);
            this.pbIFentetorManually.TabIndex = 13;
            this.pbIFentetorManually.TabStop = false;
            // 
            // ttButtons
            // 
            this.ttButtons.AutoPopDelay = 5000;
            this.ttButtons.InitialDelay = 300;
            this.ttButtons.ReshowDelay = 500;
            this.ttButtons.ShowAlways = true;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 423);
            this.Controls.Add(this.pbIFentetorManually);
            this.Controls.Add(this.pbIFentetorSelected);
            this.Controls.Add(this.pnDetails);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.llManually);
            this.Controls.Add(this.llSelected);
            this.Controls.Add(this.lbIFentetorPanel);
            this.Controls.Add(this.lbIFentetor);
            this.Controls.Add(this.lbDetails);
            this.Controls.Add(this.pnButtons);
            this.Controls.Add(this.pnHeader);
            this.Controls.Add(this.lvDevList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fentetor Discovery Device";
            this.Shown += new System.EventHandler(this.MainWindow_Shown);
            this.pnHeader.ResumeLayout(false);
            this.pnHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).EndInit();
            this.pnButtons.ResumeLayout(false);
            this.pnButtons.PerformLayout();
            this.pnDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetorSelected)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIFentetorManually)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// List devices and detail records
        /// </summary>
        private System.Windows.Forms.ListView lvDevList;
        /// <summary>
        /// Contains the colum header for IP Address
        /// </summary>
        private System.Windows.Forms.ColumnHeader chIpAddress;
        /// <summary>
        /// Contains the colum header for MAC Address
        /// </summary>
        private System.Windows.Forms.ColumnHeader chMacAddress;
        /// <summary>
        /// Contains the colum header for name
        /// </summary>
        private System.Windows.Forms.ColumnHeader chName;
        /// <summary>
        /// Contains the colum header for device type
        /// </summary>
        private System.Windows.Forms.ColumnHeader chDevice;
        /// <summary>
        /// Contains the colum header for idigi id
        /// </summary>
        private System.Windows.Forms.ColumnHeader chDeviceId;
        /// <summary>
        /// Contains the title label
        /// </summary>
        private System.Windows.Forms.Label lbTitle;
        /// <summary>
        /// Contains the header panel
        /// </summary>
        private System.Windows.Forms.Panel pnHeader;
        /// <summary>
        /// Contains the buttons panel
        /// </summary>
        private System.Windows.Forms.Panel pnButtons;
        /// <summary>
        /// Contains the details label
        /// </summary>
        private System.Windows.Forms.Label lbDetails;
        /// <summary>
        /// Contains the iFentetor label
        /// </summary>
        private System.Windows.Forms.Label lbIFentetor;
        /// <summary>
        /// Contains the iFentetor panel
        /// </summary>
        private System.Windows.Forms.Label lbIFentetorPanel;
        /// <summary>
        /// Contains the select link label
        /// </summary>
        private System.Windows.Forms.LinkLabel llSelected;
        /// <summary>
        /// Contains the manually link label
        /// </summary>
        private System.Windows.Forms.LinkLabel llManually;
        /// <summary>
        /// Contains the close button
        /// </summary>
        private System.Windows.Forms.Button btClose;
        /// <summary>
        /// Contains the refresh buttons
        /// </summary>
        private System.Windows.Forms.Button btRefresh;
        /// <summary>
        /// Contains the the result of the search of in LAN
        /// </summary>
        private System.Windows.Forms.Label lbDevFound;
        /// <summary>
        /// Contains the panel of details
        /// </summary>
        private System.Windows.Forms.Panel pnDetails;
        /// <summary>
        /// Contains the device name 
        /// </summary>
        private System.Windows.Forms.Label lbDeviceName;
        /// <summary>
        /// Contains the restart button 
        /// </summary>
        private System.Windows.Forms.Button btRestart;
        /// <summary>
        /// Contains the register button 
        /// </summary>
        private System.Windows.Forms.Button btRegister;
        /// <summary>
        /// Contains the configure button 
        /// </summary>
        private System.Windows.Forms.Button btConfigure;
        /// <summary>
        /// Contains the picture box for header
        /// </summary>
        private System.Windows.Forms.PictureBox pbHeader;
        /// <summary>
        /// Contains the details about the device selected
        /// </summary>
        private System.Windows.Forms.Label lbDeviceInfo;
        /// <summary>
        /// Contains the iFentetor image for selected
        /// </summary>
        private System.Windows.Forms.PictureBox pbIFentetorSelected;
        /// <summary>
        /// Contains the iFentetor image for manually
        /// </summary>
        private System.Windows.Forms.PictureBox pbIFentetorManually;
        /// <summary>
        /// Contains the subtitle label
        /// </summary>
        private System.Windows.Forms.Label lbSubtitle;
        /// <summary>
        /// Contains the tooltips for buttons
        /// </summary>
        private System.Windows.Forms.ToolTip ttButtons;
    }
}
