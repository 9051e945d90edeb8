/*
 * Provides a dialog for managing named remote-target profiles (Telnet, FTP and hardware settings),
 * each saved as an XML file in a configuration folder found through the registry, with one profile
 * marked current through a registry value. The constructor resolves the folders, fills the
 * hardware combo boxes from resource lists, then lists the XML files, which selects one and loads
 * it. Edit handlers share one validator, check_errors, which sets the public error flag and the
 * status line, and they mark the confchanged dirty flag; switching profiles in the list asks to
 * save when that flag is set. save_config writes the XML, deletes the file under the old name
 * after a rename, rebuilds the list entry and lets search_default re-mark the current profile by
 * comparing list items with the registry value. List item text doubles as the file name, with
 * default_string appended only to the current profile.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EnvDTE;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.IO;

using System.Xml;
using System.Threading;

namespace Target_Admin
{
    public partial class TADialog : System.Windows.Forms.Form
    {
        #region Controls Definition
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl TABTA;
        private System.Windows.Forms.TabPage TABGeneral;
        private System.Windows.Forms.Button BClose;
        private System.Windows.Forms.Button BApply;
        private System.Windows.Forms.Button BNew;
        private System.Windows.Forms.Button BDelete;
        private System.Windows.Forms.TextBox TBName;
        private System.Windows.Forms.Label LName;
        private System.Windows.Forms.GroupBox GBAuthentification;
        private System.Windows.Forms.GroupBox GBConnection;
        /// <summary>
        /// MaxLength 15 set below fits the longest dotted IPv4 text, such as 255.255.255.255.
        /// </summary>
        private System.Windows.Forms.TextBox TBIP;
        private System.Windows.Forms.TextBox TBHost;
        private System.Windows.Forms.NumericUpDown NTimeout;
        private System.Windows.Forms.TextBox TBTelnetPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// RBHost, RBIP and TBHost are created hidden, so host-name mode is only reached when a
        /// loaded file selects it; RBIP's checked state still drives the IP checks in check_errors.
        /// </summary>
        private System.Windows.Forms.RadioButton RBHost;
        private System.Windows.Forms.RadioButton RBIP;
        private System.Windows.Forms.CheckBox CBLogin;
        private System.Windows.Forms.TextBox TBLogin;
        private System.Windows.Forms.TextBox TBPass;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TabPage TABTransfer;
        private System.Windows.Forms.GroupBox GBFTP;
        private System.Windows.Forms.TabPage TABHard;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown NFTPTimeout;
        private System.Windows.Forms.TextBox TBFTPPort;
        private System.Windows.Forms.GroupBox GBFTPAuthentification;
        private System.Windows.Forms.CheckBox CBFPLogin;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox TBFTPPass;
        private System.Windows.Forms.TextBox TBFTPLogin;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.GroupBox GBBase;
        private System.Windows.Forms.GroupBox GBModule;
        private System.Windows.Forms.GroupBox GBProcessor;
        private System.Windows.Forms.TextBox TBBasedesc;
        private System.Windows.Forms.ComboBox CBBBase;
        private System.Windows.Forms.TextBox TBModuledesc;
        private System.Windows.Forms.ComboBox CBBModule;
        private System.Windows.Forms.TextBox TBProcessordesc;
        private System.Windows.Forms.ComboBox CBBProcessor;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button BDefault;
        /// <summary>
        /// Each item is a profile file name without .xml, plus default_string on the current
        /// profile; indselect, currentind, oldind and save_config's given_ind are indexes into this
        /// list.
        /// </summary>
        private System.Windows.Forms.ListBox LBConfigs;
        private System.Windows.Forms.PictureBox PBError;
        /// <summary>
        /// Status line written by check_errors; its text is also reused as the message body when a
        /// save or set-current is refused.
        /// </summary>
        private System.Windows.Forms.Label TBErrors;
        private System.Windows.Forms.ImageList ILIcons;
        private System.Windows.Forms.GroupBox GBOS;
        private System.Windows.Forms.RadioButton RBLinux;
        private System.Windows.Forms.RadioButton RBWin;
        private System.Windows.Forms.TextBox TBFTPIP;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox GBTransfer;
        private System.Windows.Forms.Button BBrowseUpload;
        private System.Windows.Forms.TextBox TBDownload;
        private System.Windows.Forms.TextBox TBUpload;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button BBrowseDownload;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;
        private System.Windows.Forms.Label label9;

        #endregion

        //Our public variables
        public bool error;
        
        #region Our private variables
        /// <summary>
        /// Path of the user's Personal (Documents) folder, computed once when the class is first
        /// used.
        /// </summary>
        private static String mydoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Next number tried for a "New Configuration N" name; it only grows during the dialog's
        /// life.
        /// </summary>
        private int newconf_ind = 1;
        /// <summary>
        /// Index of the entry the fields currently belong to. SelectedIndexChanged compares it with
        /// the new index to tell a real switch from a nested reselection, and -1 forces the next
        /// selection to load.
        /// </summary>
        private int indselect = -1;
        /// <summary>
        /// oldind and currentind record the previous and latest list indexes on clicks, new entries
        /// and deletions.
        /// </summary>
        private int oldind = -1;
        private int currentind = -1;
        /// <summary>
        /// Dirty flag: set by edit handlers, cleared by refreshsettings, initializedefault and a
        /// completed save; while it is set, leaving the entry prompts to save.
        /// </summary>
        private bool confchanged = false;
        /// <summary>
        /// True only while the selection handler moves back to the entry being left after Cancel,
        /// so the reload is skipped and the unsaved edits stay in the fields.
        /// </summary>
        private bool changecancel = false;
        /// <summary>
        /// True only during a confirmed deletion, so the selection moves made there reload entries
        /// without the unsaved-changes prompt.
        /// </summary>
        private bool remove_connection = false;
        /// <summary>
        /// Parallel resource arrays: position i in the name, description and file arrays of one
        /// kind describes the same item and matches position i in its combo. listresources replaces
        /// these initial arrays with what XmlLib.listitems returns.
        /// </summary>
        private string[] processor_names = new string[100];
        private string[] processor_descs = new string[100];
        private string[] module_names = new string[100];
        private string[] module_descs = new string[100];
        private string[] base_names = new string[100];
        private string[] base_descs = new string[100];
        private string[] CPU_Files = new string[100];
        private string[] Module_Files = new string[100];
        private string[] Board_Files = new string[100];
        /// <summary>
        /// Static, so all instances share them; each constructor recomputes them through
        /// get_configs_path.
        /// </summary>
        private static string confdir,devicesdir;
        /// <summary>
        /// Marker appended to the list text of the current profile. It is not part of any file
        /// name, so a file lookup must strip it with cleardefstring first.
        /// </summary>
        private static string default_string = "     - Current -";
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds only the designer components created with it, such as the icon
            // image list; the base call disposes the form and its child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TADialog));
            this.TABTA = new System.Windows.Forms.TabControl();
            this.TABGeneral = new System.Windows.Forms.TabPage();
            this.GBOS = new System.Windows.Forms.GroupBox();
            this.RBLinux = new System.Windows.Forms.RadioButton();
            this.RBWin = new System.Windows.Forms.RadioButton();
            this.GBAuthentification = new System.Windows.Forms.GroupBox();
            this.TBLogin = new System.Windows.Forms.TextBox();
            this.TBPass = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.CBLogin = new System.Windows.Forms.CheckBox();
            this.GBConnection = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.TBIP = new System.Windows.Forms.TextBox();
            this.TBHost = new System.Windows.Forms.TextBox();
            this.NTimeout = new System.Windows.Forms.NumericUpDown();
            this.TBTelnetPort = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.RBHost = new System.Windows.Forms.RadioButton();
            this.RBIP = new System.Windows.Forms.RadioButton();
            this.TABTransfer = new System.Windows.Forms.TabPage();
            this.GBFTP = new System.Windows.Forms.GroupBox();
            this.GBTransfer = new System.Windows.Forms.GroupBox();
            this.BBrowseDownload = new System.Windows.Forms.Button();
            this.BBrowseUpload = new System.Windows.Forms.Button();
            this.TBDownload = new System.Windows.Forms.TextBox();
            this.TBUpload = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.TBFTPIP = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.NFTPTimeout = new System.Windows.Forms.NumericUpDown();
            this.CBFPLogin = new System.Windows.Forms.CheckBox();
            this.TBFTPPort = new System.Windows.Forms.TextBox();
            this.GBFTPAuthentification = new System.Windows.Forms.GroupBox();
            this.TBFTPPass = new System.Windows.Forms.TextBox();
            this.TBFTPLogin = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.TABHard = new System.Windows.Forms.TabPage();
            this.GBBase = new System.Windows.Forms.GroupBox();
            this.TBBasedesc = new System.Windows.Forms.TextBox();
            this.CBBBase = new System.Windows.Forms.ComboBox();
            this.GBModule = new System.Windows.Forms.GroupBox();
            this.TBModuledesc = new System.Windows.Forms.TextBox();
            this.CBBModule = new System.Windows.Forms.ComboBox();
            this.GBProcessor = new System.Windows.Forms.GroupBox();
            this.TBProcessordesc = new System.Windows.Forms.TextBox();
            this.CBBProcessor = new System.Windows.Forms.ComboBox();
            this.ILIcons = new System.Windows.Forms.ImageList(this.components);
            this.BClose = new System.Windows.Forms.Button();
            this.BApply = new System.Windows.Forms.Button();
            this.BNew = new System.Windows.Forms.Button();
            this.BDelete = new System.Windows.Forms.Button();
            this.TBName = new System.Windows.Forms.TextBox();
            this.LName = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.BDefault = new System.Windows.Forms.Button();
            this.LBConfigs = new System.Windows.Forms.ListBox();
            this.PBError = new System.Windows.Forms.PictureBox();
            this.TBErrors = new System.Windows.Forms.Label();
            this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
            this.TABTA.SuspendLayout();
            this.TABGeneral.SuspendLayout();
            this.GBOS.SuspendLayout();
            this.GBAuthentification.SuspendLayout();
            this.GBConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NTimeout)).BeginInit();
            this.TABTransfer.SuspendLayout();
            this.GBFTP.SuspendLayout();
            this.GBTransfer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NFTPTimeout)).BeginInit();
            this.GBFTPAuthentification.SuspendLayout();
            this.TABHard.SuspendLayout();
            this.GBBase.SuspendLayout();
            this.GBModule.SuspendLayout();
            this.GBProcessor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PBError)).BeginInit();
            this.SuspendLayout();
            // 
            // TABTA
            // 
            this.TABTA.Controls.Add(this.TABGeneral);
            this.TABTA.Controls.Add(this.TABTransfer);
            this.TABTA.Controls.Add(this.TABHard);
            this.TABTA.ImageList = this.ILIcons;
            this.TABTA.Location = new System.Drawing.Point(170, 70);
            this.TABTA.Name = "TABTA";
            this.TABTA.SelectedIndex = 0;
            this.TABTA.Size = new System.Drawing.Size(327, 344);
            this.TABTA.TabIndex = 0;
            // 
            // TABGeneral
            // 
            this.TABGeneral.Controls.Add(this.GBOS);
            this.TABGeneral.Controls.Add(this.GBAuthentification);
            this.TABGeneral.Controls.Add(this.GBConnection);
            this.TABGeneral.ImageIndex = 0;
            this.TABGeneral.Location = new System.Drawing.Point(4, 23);
            this.TABGeneral.Name = "TABGeneral";
            this.TABGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.TABGeneral.Size = new System.Drawing.Size(319, 317);
            this.TABGeneral.TabIndex = 0;
            this.TABGeneral.Text = "General";
            this.TABGeneral.UseVisualStyleBackColor = true;
            // 
            // GBOS
            // 
            this.GBOS.Controls.Add(this.RBLinux);
            this.GBOS.Controls.Add(this.RBWin);
            this.GBOS.Location = new System.Drawing.Point(6, 221);
            this.GBOS.Name = "GBOS";
            this.GBOS.Size = new System.Drawing.Size(307, 90);
            this.GBOS.TabIndex = 2;
            this.GBOS.TabStop = false;
            this.GBOS.Text = "Target's Operating System";
            // 
            // RBLinux
            // 
            this.RBLinux.AutoSize = true;
            this.RBLinux.Location = new System.Drawing.Point(9, 54);
            this.RBLinux.Name = "RBLinux";
            this.RBLinux.Size = new System.Drawing.Size(104, 17);
            this.RBLinux.TabIndex = 1;
            this.RBLinux.TabStop = true;
            this.RBLinux.Text = "Embedded Linux";
            this.RBLinux.UseVisualStyleBackColor = true;
            // 
            // RBWin
            // 
            this.RBWin.AutoSize = true;
            this.RBWin.Location = new System.Drawing.Point(9, 29);
            this.RBWin.Name = "RBWin";
            this.RBWin.Size = new System.Drawing.Size(86, 17);
            this.RBWin.TabIndex = 0;
            this.RBWin.TabStop = true;
            this.RBWin.Text = "Windows CE";
            this.RBWin.UseVisualStyleBackColor = true;
            // 
            // GBAuthentification
            // 
            this.GBAuthentification.Controls.Add(this.TBLogin);
            this.GBAuthentification.Controls.Add(this.TBPass);
            this.GBAuthentification.Controls.Add(this.label5);
            this.GBAuthentification.Controls.Add(this.label4);
            this.GBAuthentification.Controls.Add(this.CBLogin);
            this.GBAuthentification.Location = new System.Drawing.Point(6, 113);
            this.GBAuthentification.Name = "GBAuthentification";
            this.GBAuthentification.Size = new System.Drawing.Size(307, 101);
            this.GBAuthentification.TabIndex = 1;
            this.GBAuthentification.TabStop = false;
            this.GBAuthentification.Text = "Authentication";
            // 
            // TBLogin
            // 
            this.TBLogin.Enabled = false;
            this.TBLogin.Location = new System.Drawing.Point(69, 49);
            this.TBLogin.Name = "TBLogin";
            this.TBLogin.Size = new System.Drawing.Size(232, 20);
            this.TBLogin.TabIndex = 3;
            this.TBLogin.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // TBPass
            // 
            this.TBPass.Enabled = false;
            this.TBPass.Location = new System.Drawing.Point(69, 72);
            this.TBPass.Name = "TBPass";
            this.TBPass.PasswordChar = '*';
            this.TBPass.Size = new System.Drawing.Size(232, 20);
            this.TBPass.TabIndex = 3;
            this.TBPass.UseSystemPasswordChar = true;
            this.TBPass.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 75);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Password:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(36, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Login:";
            // 
            // CBLogin
            // 
            this.CBLogin.AutoSize = true;
            this.CBLogin.Location = new System.Drawing.Point(9, 20);
            this.CBLogin.Name = "CBLogin";
            this.CBLogin.Size = new System.Drawing.Size(148, 17);
            this.CBLogin.TabIndex = 0;
            this.CBLogin.Text = "Requires Login/Password";
            this.CBLogin.UseVisualStyleBackColor = true;
            this.CBLogin.CheckedChanged += new System.EventHandler(this.CBLogin_CheckedChanged);
            // 
            // GBConnection
            // 
            this.GBConnection.Controls.Add(this.label9);
            this.GBConnection.Controls.Add(this.TBIP);
            this.GBConnection.Controls.Add(this.TBHost);
            this.GBConnection.Controls.Add(this.NTimeout);
            this.GBConnection.Controls.Add(this.TBTelnetPort);
            this.GBConnection.Controls.Add(this.label3);
            this.GBConnection.Controls.Add(this.label2);
            this.GBConnection.Controls.Add(this.label1);
            this.GBConnection.Controls.Add(this.RBHost);
            this.GBConnection.Controls.Add(this.RBIP);
            this.GBConnection.Location = new System.Drawing.Point(6, 6);
            this.GBConnection.Name = "GBConnection";
            this.GBConnection.Size = new System.Drawing.Size(307, 100);
            this.GBConnection.TabIndex = 0;
            this.GBConnection.TabStop = false;
            this.GBConnection.Text = "Connection";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 23);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(61, 13);
            this.label9.TabIndex = 6;
            this.label9.Text = "IP Address:";
            // 
            // TBIP
            // 
            this.TBIP.Location = new System.Drawing.Point(74, 20);
            this.TBIP.MaxLength = 15;
            this.TBIP.Name = "TBIP";
            this.TBIP.Size = new System.Drawing.Size(227, 20);
            this.TBIP.TabIndex = 5;
            this.TBIP.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            this.TBIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBIP_KeyDown);
            // 
            // TBHost
            // 
            this.TBHost.Location = new System.Drawing.Point(265, 51);
            this.TBHost.Name = "TBHost";
            this.TBHost.Size = new System.Drawing.Size(35, 20);
            this.TBHost.TabIndex = 5;
            this.TBHost.Visible = false;
            this.TBHost.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // NTimeout
            // 
            this.NTimeout.Location = new System.Drawing.Point(74, 72);
            this.NTimeout.Name = "NTimeout";
            this.NTimeout.Size = new System.Drawing.Size(65, 20);
            this.NTimeout.TabIndex = 4;
            this.NTimeout.ValueChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // TBTelnetPort
            // 
            this.TBTelnetPort.Location = new System.Drawing.Point(74, 46);
            this.TBTelnetPort.MaxLength = 6;
            this.TBTelnetPort.Name = "TBTelnetPort";
            this.TBTelnetPort.Size = new System.Drawing.Size(65, 20);
            this.TBTelnetPort.TabIndex = 3;
            this.TBTelnetPort.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            this.TBTelnetPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBTelnetPort_KeyDown);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(145, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "seconds";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Timeout:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Telnet Port:";
            // 
            // RBHost
            // 
            this.RBHost.AutoSize = true;
            this.RBHost.Location = new System.Drawing.Point(198, 52);
            this.RBHost.Name = "RBHost";
            this.RBHost.Size = new System.Drawing.Size(81, 17);
            this.RBHost.TabIndex = 1;
            this.RBHost.TabStop = true;
            this.RBHost.Text = "Host Name:";
            this.RBHost.UseVisualStyleBackColor = true;
            this.RBHost.Visible = false;
            this.RBHost.CheckedChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // RBIP
            // 
            this.RBIP.AutoSize = true;
            this.RBIP.Location = new System.Drawing.Point(198, 75);
            this.RBIP.Name = "RBIP";
            this.RBIP.Size = new System.Drawing.Size(79, 17);
            this.RBIP.TabIndex = 0;
            this.RBIP.TabStop = true;
            this.RBIP.Text = "IP Address:";
            this.RBIP.UseVisualStyleBackColor = true;
            this.RBIP.Visible = false;
            this.RBIP.CheckedChanged += new System.EventHandler(this.RBIP_CheckedChanged);
            // 
            // TABTransfer
            // 
            this.TABTransfer.Controls.Add(this.GBFTP);
            this.TABTransfer.ImageIndex = 1;
            this.TABTransfer.Location = new System.Drawing.Point(4, 23);
            this.TABTransfer.Name = "TABTransfer";
            this.TABTransfer.Padding = new System.Windows.Forms.Padding(3);
            this.TABTransfer.Size = new System.Drawing.Size(319, 317);
            this.TABTransfer.TabIndex = 1;
            this.TABTransfer.Text = "File Transfer";
            this.TABTransfer.UseVisualStyleBackColor = true;
            // 
            // GBFTP
            // 
            this.GBFTP.Controls.Add(this.GBTransfer);
            this.GBFTP.Controls.Add(this.TBFTPIP);
            this.GBFTP.Controls.Add(this.label6);
            this.GBFTP.Controls.Add(this.label12);
            this.GBFTP.Controls.Add(this.NFTPTimeout);
            this.GBFTP.Controls.Add(this.CBFPLogin);
            this.GBFTP.Controls.Add(this.TBFTPPort);
            this.GBFTP.Controls.Add(this.GBFTPAuthentification);
            this.GBFTP.Controls.Add(this.label11);
            this.GBFTP.Controls.Add(this.label10);
            this.GBFTP.Location = new System.Drawing.Point(6, 6);
            this.GBFTP.Name = "GBFTP";
            this.GBFTP.Size = new System.Drawing.Size(307, 305);
            this.GBFTP.TabIndex = 2;
            this.GBFTP.TabStop = false;
            this.GBFTP.Text = "FTP";
            // 
            // GBTransfer
            // 
            this.GBTransfer.Controls.Add(this.BBrowseDownload);
            this.GBTransfer.Controls.Add(this.BBrowseUpload);
            this.GBTransfer.Controls.Add(this.TBDownload);
            this.GBTransfer.Controls.Add(this.TBUpload);
            this.GBTransfer.Controls.Add(this.label8);
            this.GBTransfer.Controls.Add(this.label7);
            this.GBTransfer.Location = new System.Drawing.Point(6, 183);
            this.GBTransfer.Name = "GBTransfer";
            this.GBTransfer.Size = new System.Drawing.Size(294, 116);
            this.GBTransfer.TabIndex = 7;
            this.GBTransfer.TabStop = false;
            this.GBTransfer.Text = "Transfer Folders";
            // 
            // BBrowseDownload
            // 
            this.BBrowseDownload.Location = new System.Drawing.Point(230, 83);
            this.BBrowseDownload.Name = "BBrowseDownload";
            this.BBrowseDownload.Size = new System.Drawing.Size(58, 23);
            this.BBrowseDownload.TabIndex = 6;
            this.BBrowseDownload.Text = "Browse";
            this.BBrowseDownload.UseVisualStyleBackColor = true;
            this.BBrowseDownload.Click += new System.EventHandler(this.BBrowseDownload_Click);
            // 
            // BBrowseUpload
            // 
            this.BBrowseUpload.Location = new System.Drawing.Point(230, 35);
            this.BBrowseUpload.Name = "BBrowseUpload";
            this.BBrowseUpload.Size = new System.Drawing.Size(58, 23);
            this.BBrowseUpload.TabIndex = 4;
            this.BBrowseUpload.Text = "Browse";
            this.BBrowseUpload.UseVisualStyleBackColor = true;
            this.BBrowseUpload.Click += new System.EventHandler(this.BBrowseUpload_Click);
            // 
            // TBDownload
            // 
            this.TBDownload.Location = new System.Drawing.Point(13, 85);
            this.TBDownload.Name = "TBDownload";
            this.TBDownload.Size = new System.Drawing.Size(211, 20);
            this.TBDownload.TabIndex = 3;
            this.TBDownload.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // TBUpload
            // 
            this.TBUpload.Location = new System.Drawing.Point(13, 37);
            this.TBUpload.Name = "TBUpload";
            this.TBUpload.Size = new System.Drawing.Size(211, 20);
            this.TBUpload.TabIndex = 2;
            this.TBUpload.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 68);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(127, 13);
            this.label8.TabIndex = 1;
            this.label8.Text = "Default Download Folder:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 20);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(113, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Default Upload Folder:";
            // 
            // TBFTPIP
            // 
            this.TBFTPIP.Location = new System.Drawing.Point(51, 20);
            this.TBFTPIP.MaxLength = 15;
            this.TBFTPIP.Name = "TBFTPIP";
            this.TBFTPIP.Size = new System.Drawing.Size(196, 20);
            this.TBFTPIP.TabIndex = 6;
            this.TBFTPIP.TextChanged += new System.EventHandler(this.TBFTPIP_TextChanged);
            this.TBFTPIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBIP_KeyDown);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(13, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "IP:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(253, 50);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(47, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "seconds";
            // 
            // NFTPTimeout
            // 
            this.NFTPTimeout.Location = new System.Drawing.Point(200, 48);
            this.NFTPTimeout.Name = "NFTPTimeout";
            this.NFTPTimeout.Size = new System.Drawing.Size(47, 20);
            this.NFTPTimeout.TabIndex = 3;
            this.NFTPTimeout.ValueChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // CBFPLogin
            // 
            this.CBFPLogin.AutoSize = true;
            this.CBFPLogin.Location = new System.Drawing.Point(16, 73);
            this.CBFPLogin.Name = "CBFPLogin";
            this.CBFPLogin.Size = new System.Drawing.Size(148, 17);
            this.CBFPLogin.TabIndex = 0;
            this.CBFPLogin.Text = "Requires Login/Password";
            this.CBFPLogin.UseVisualStyleBackColor = true;
            this.CBFPLogin.CheckedChanged += new System.EventHandler(this.CBFPLogin_CheckedChanged);
            // 
            // TBFTPPort
            // 
            this.TBFTPPort.Location = new System.Drawing.Point(51, 47);
            this.TBFTPPort.MaxLength = 6;
            this.TBFTPPort.Name = "TBFTPPort";
            this.TBFTPPort.Size = new System.Drawing.Size(56, 20);
            this.TBFTPPort.TabIndex = 2;
            this.TBFTPPort.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            this.TBFTPPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TBTelnetPort_KeyDown);
            // 
            // GBFTPAuthentification
            // 
            this.GBFTPAuthentification.Controls.Add(this.TBFTPPass);
            this.GBFTPAuthentification.Controls.Add(this.TBFTPLogin);
            this.GBFTPAuthentification.Controls.Add(this.label14);
            this.GBFTPAuthentification.Controls.Add(this.label13);
            this.GBFTPAuthentification.Location = new System.Drawing.Point(6, 96);
            this.GBFTPAuthentification.Name = "GBFTPAuthentification";
            this.GBFTPAuthentification.Size = new System.Drawing.Size(294, 81);
            this.GBFTPAuthentification.TabIndex = 1;
            this.GBFTPAuthentification.TabStop = false;
            this.GBFTPAuthentification.Text = "Authentication";
            // 
            // TBFTPPass
            // 
            this.TBFTPPass.Enabled = false;
            this.TBFTPPass.Location = new System.Drawing.Point(78, 50);
            this.TBFTPPass.Name = "TBFTPPass";
            this.TBFTPPass.PasswordChar = '*';
            this.TBFTPPass.Size = new System.Drawing.Size(177, 20);
            this.TBFTPPass.TabIndex = 4;
            this.TBFTPPass.UseSystemPasswordChar = true;
            this.TBFTPPass.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // TBFTPLogin
            // 
            this.TBFTPLogin.Enabled = false;
            this.TBFTPLogin.Location = new System.Drawing.Point(78, 24);
            this.TBFTPLogin.Name = "TBFTPLogin";
            this.TBFTPLogin.Size = new System.Drawing.Size(177, 20);
            this.TBFTPLogin.TabIndex = 3;
            this.TBFTPLogin.TextChanged += new System.EventHandler(this.TBIP_TextChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(7, 53);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(56, 13);
            this.label14.TabIndex = 2;
            this.label14.Text = "Password:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(7, 27);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(36, 13);
            this.label13.TabIndex = 1;
            this.label13.Text = "Login:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(145, 50);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(48, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "Timeout:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(13, 50);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(29, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Port:";
            // 
            // TABHard
            // 
            this.TABHard.Controls.Add(this.GBBase);
            this.TABHard.Controls.Add(this.GBModule);
            this.TABHard.Controls.Add(this.GBProcessor);
            this.TABHard.ImageIndex = 2;
            this.TABHard.Location = new System.Drawing.Point(4, 23);
            this.TABHard.Name = "TABHard";
            this.TABHard.Padding = new System.Windows.Forms.Padding(3);
            this.TABHard.Size = new System.Drawing.Size(319, 317);
            this.TABHard.TabIndex = 2;
            this.TABHard.Text = "Hardware";
            this.TABHard.UseVisualStyleBackColor = true;
            // 
            // GBBase
            // 
            this.GBBase.Controls.Add(this.TBBasedesc);
            this.GBBase.Controls.Add(this.CBBBase);
            this.GBBase.Location = new System.Drawing.Point(6, 215);
            this.GBBase.Name = "GBBase";
            this.GBBase.Size = new System.Drawing.Size(307, 97);
            this.GBBase.TabIndex = 2;
            this.GBBase.TabStop = false;
            this.GBBase.Text = "Base Board";
            // 
            // TBBasedesc
            // 
            this.TBBasedesc.BackColor = System.Drawing.Color.White;
            this.TBBasedesc.Location = new System.Drawing.Point(6, 46);
            this.TBBasedesc.Multiline = true;
            this.TBBasedesc.Name = "TBBasedesc";
            this.TBBasedesc.ReadOnly = true;
            this.TBBasedesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TBBasedesc.Size = new System.Drawing.Size(295, 44);
            this.TBBasedesc.TabIndex = 1;
            // 
            // CBBBase
            // 
            this.CBBBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CBBBase.FormattingEnabled = true;
            this.CBBBase.Location = new System.Drawing.Point(6, 19);
            this.CBBBase.Name = "CBBBase";
            this.CBBBase.Size = new System.Drawing.Size(295, 21);
            this.CBBBase.TabIndex = 0;
            this.CBBBase.SelectedIndexChanged += new System.EventHandler(this.CBBBase_SelectedIndexChanged);
            // 
            // GBModule
            // 
            this.GBModule.Controls.Add(this.TBModuledesc);
            this.GBModule.Controls.Add(this.CBBModule);
            this.GBModule.Location = new System.Drawing.Point(6, 108);
            this.GBModule.Name = "GBModule";
            this.GBModule.Size = new System.Drawing.Size(307, 101);
            this.GBModule.TabIndex = 1;
            this.GBModule.TabStop = false;
            this.GBModule.Text = "Module";
            // 
            // TBModuledesc
            // 
            this.TBModuledesc.BackColor = System.Drawing.Color.White;
            this.TBModuledesc.Location = new System.Drawing.Point(6, 46);
            this.TBModuledesc.Multiline = true;
            this.TBModuledesc.Name = "TBModuledesc";
            this.TBModuledesc.ReadOnly = true;
            this.TBModuledesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TBModuledesc.Size = new System.Drawing.Size(295, 49);
            this.TBModuledesc.TabIndex = 1;
            // 
            // CBBModule
            // 
            this.CBBModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CBBModule.FormattingEnabled = true;
            this.CBBModule.Location = new System.Drawing.Point(6, 19);
            this.CBBModule.Name = "CBBModule";
            this.CBBModule.Size = new System.Drawing.Size(295, 21);
            this.CBBModule.TabIndex = 0;
            this.CBBModule.SelectedIndexChanged += new System.EventHandler(this.CBBModule_SelectedIndexChanged);
            // 
            // GBProcessor
            // 
            this.GBProcessor.Controls.Add(this.TBProcessordesc);
            this.GBProcessor.Controls.Add(this.CBBProcessor);
            this.GBProcessor.Location = new System.Drawing.Point(6, 6);
            this.GBProcessor.Name = "GBProcessor";
            this.GBProcessor.Size = new System.Drawing.Size(307, 96);
            this.GBProcessor.TabIndex = 0;
            this.GBProcessor.TabStop = false;
            this.GBProcessor.Text = "Processor";
            // 
            // TBProcessordesc
            // 
            this.TBProcessordesc.BackColor = System.Drawing.Color.White;
            this.TBProcessordesc.Location = new System.Drawing.Point(6, 46);
            this.TBProcessordesc.Multiline = true;
            this.TBProcessordesc.Name = "TBProcessordesc";
            this.TBProcessordesc.ReadOnly = true;
            this.TBProcessordesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TBProcessordesc.Size = new System.Drawing.Size(295, 44);
            this.TBProcessordesc.TabIndex = 1;
            // 
            // CBBProcessor
            // 
            this.CBBProcessor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CBBProcessor.FormattingEnabled = true;
            this.CBBProcessor.Location = new System.Drawing.Point(6, 19);
            this.CBBProcessor.Name = "CBBProcessor";
            this.CBBProcessor.Size = new System.Drawing.Size(295, 21);
            this.CBBProcessor.TabIndex = 0;
            this.CBBProcessor.SelectedIndexChanged += new System.EventHandler(this.CBBProcessor_SelectedIndexChanged);
            // 
            // ILIcons
            // 
            this.ILIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ILIcons.ImageStream")));
            this.ILIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ILIcons.Images.SetKeyName(0, "page_edit.png");
            this.ILIcons.Images.SetKeyName(1, "table_refresh.png");
            this.ILIcons.Images.SetKeyName(2, "computer.png");
            // 
            // BClose
            // 
            this.BClose.Location = new System.Drawing.Point(419, 420);
            this.BClose.Name = "BClose";
            this.BClose.Size = new System.Drawing.Size(75, 23);
            this.BClose.TabIndex = 1;
            this.BClose.Text = "Close";
            this.BClose.UseVisualStyleBackColor = true;
            this.BClose.Click += new System.EventHandler(this.BClose_Click);
            // 
            // BApply
            // 
            this.BApply.Location = new System.Drawing.Point(335, 420);
            this.BApply.Name = "BApply";
            this.BApply.Size = new System.Drawing.Size(75, 23);
            this.BApply.TabIndex = 3;
            this.BApply.Text = "Save";
            this.BApply.UseVisualStyleBackColor = true;
            this.BApply.Click += new System.EventHandler(this.BApply_Click);
            // 
            // BNew
            // 
            this.BNew.Location = new System.Drawing.Point(8, 391);
            this.BNew.Name = "BNew";
            this.BNew.Size = new System.Drawing.Size(72, 23);
            this.BNew.TabIndex = 5;
            this.BNew.Text = "New";
            this.BNew.UseVisualStyleBackColor = true;
            this.BNew.Click += new System.EventHandler(this.BNew_Click);
            // 
            // BDelete
            // 
            this.BDelete.Location = new System.Drawing.Point(89, 391);
            this.BDelete.Name = "BDelete";
            this.BDelete.Size = new System.Drawing.Size(72, 23);
            this.BDelete.TabIndex = 6;
            this.BDelete.Text = "Delete";
            this.BDelete.UseVisualStyleBackColor = true;
            this.BDelete.Click += new System.EventHandler(this.BDelete_Click);
            // 
            // TBName
            // 
            this.TBName.Location = new System.Drawing.Point(213, 39);
            this.TBName.Name = "TBName";
            this.TBName.Size = new System.Drawing.Size(281, 20);
            this.TBName.TabIndex = 7;
            this.TBName.TextChanged += new System.EventHandler(this.TBName_TextChanged);
            // 
            // LName
            // 
            this.LName.AutoSize = true;
            this.LName.Location = new System.Drawing.Point(167, 42);
            this.LName.Name = "LName";
            this.LName.Size = new System.Drawing.Size(35, 13);
            this.LName.TabIndex = 8;
            this.LName.Text = "Name";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(5, 39);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(117, 13);
            this.label15.TabIndex = 9;
            this.label15.Text = "Remote Configurations:";
            // 
            // BDefault
            // 
            this.BDefault.Location = new System.Drawing.Point(8, 420);
            this.BDefault.Name = "BDefault";
            this.BDefault.Size = new System.Drawing.Size(153, 23);
            this.BDefault.TabIndex = 11;
            this.BDefault.Text = "Set configuration as current";
            this.BDefault.UseVisualStyleBackColor = true;
            this.BDefault.Click += new System.EventHandler(this.BDefault_Click);
            // 
            // LBConfigs
            // 
            this.LBConfigs.FormattingEnabled = true;
            this.LBConfigs.HorizontalScrollbar = true;
            this.LBConfigs.Location = new System.Drawing.Point(8, 56);
            this.LBConfigs.Name = "LBConfigs";
            this.LBConfigs.Size = new System.Drawing.Size(153, 329);
            this.LBConfigs.TabIndex = 12;
            this.LBConfigs.MouseClick += new System.Windows.Forms.MouseEventHandler(this.LBConfigs_MouseClick);
            this.LBConfigs.SelectedIndexChanged += new System.EventHandler(this.LBConfigs_SelectedIndexChanged);
            // 
            // PBError
            // 
            this.PBError.Location = new System.Drawing.Point(8, 7);
            this.PBError.Name = "PBError";
            this.PBError.Size = new System.Drawing.Size(20, 20);
            this.PBError.TabIndex = 13;
            this.PBError.TabStop = false;
            // 
            // TBErrors
            // 
            this.TBErrors.BackColor = System.Drawing.Color.White;
            this.TBErrors.Location = new System.Drawing.Point(34, 7);
            this.TBErrors.Margin = new System.Windows.Forms.Padding(0);
            this.TBErrors.Name = "TBErrors";
            this.TBErrors.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.TBErrors.Size = new System.Drawing.Size(460, 20);
            this.TBErrors.TabIndex = 14;
            this.TBErrors.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TADialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(506, 455);
            this.Controls.Add(this.TBErrors);
            this.Controls.Add(this.PBError);
            this.Controls.Add(this.LBConfigs);
            this.Controls.Add(this.BDefault);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.LName);
            this.Controls.Add(this.TBName);
            this.Controls.Add(this.BDelete);
            this.Controls.Add(this.BNew);
            this.Controls.Add(this.BApply);
            this.Controls.Add(this.BClose);
            this.Controls.Add(this.TABTA);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "TADialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Target Administrator";
            this.TABTA.ResumeLayout(false);
            this.TABGeneral.ResumeLayout(false);
            this.GBOS.ResumeLayout(false);
            this.GBOS.PerformLayout();
            this.GBAuthentification.ResumeLayout(false);
            this.GBAuthentification.PerformLayout();
            this.GBConnection.ResumeLayout(false);
            this.GBConnection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NTimeout)).EndInit();
            this.TABTransfer.ResumeLayout(false);
            this.GBFTP.ResumeLayout(false);
            this.GBFTP.PerformLayout();
            this.GBTransfer.ResumeLayout(false);
            this.GBTransfer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NFTPTimeout)).EndInit();
            this.GBFTPAuthentification.ResumeLayout(false);
            this.GBFTPAuthentification.PerformLayout();
            this.TABHard.ResumeLayout(false);
            this.GBBase.ResumeLayout(false);
            this.GBBase.PerformLayout();
            this.GBModule.ResumeLayout(false);
            this.GBModule.PerformLayout();
            this.GBProcessor.ResumeLayout(false);
            this.GBProcessor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PBError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
        #region Form Functions
        /// <summary>
        /// TADialog Initialization
        /// </summary>
        public TADialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Paths must be known before the resource lists load from devicesdir and before
            // listconfigs touches the disk.
            get_configs_path();

            // A load failure is reported and the dialog still opens; the combos then stay empty or
            // partly filled, and initializedefault selects nothing in an empty combo.
            try
            {
                listresources();
            }
            catch
            {
                MessageBox.Show("Couldn't load the resources file.", "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The resource lists must already be loaded so that initializedefault can select
            // combo items.
            listconfigs();
            // Seeds the click tracker with the entry listconfigs selected, so the first mouse
            // click compares against it.
            this.currentind = this.LBConfigs.SelectedIndex;
           
        }

        /// <summary>
        /// Get Configs and Bin paths to save and retrieve configurations
        /// </summary>
        private void get_configs_path()
        {
            // Picks one of two product layouts from whether the first registry key exists, then
            // takes the base folder from that product's install value when its key exists, or else
            // from the Program Files folder matching the OS bitness; both paths derive from that
            // one base.
            Microsoft.Win32.RegistryKey regKey;

            // Check if it is installed from Platform Builder
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Platform Builder\7.00") != null)
            {
                //it's from Platform Builder
                //Check from CE7 SDK
                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7") != null)
                {
                    // Open the key and return the desired value if it exists
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                    // A missing value yields an empty string, which the fallback below
                    // replaces.
                    confdir = regKey.GetValue("JSKDir", "").ToString();
                    regKey.Close();
                }
                else {
                    //is valid to check from other registry
                    if (IntPtr.Size==8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    { //machine is full 64
                        // IntPtr.Size 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set
                        // only for a 32-bit process on 64-bit Windows. Either way the OS is
                        // 64-bit, so the 32-bit Program Files folder from ProgramFiles(x86) is
                        // used.
                        confdir = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\" + @"Fentetor\Windows Embedded Compact 7";
                    }
                    else { //machine is full 32, or 32bit on 64bit OS
                        // Here the OS is 32-bit, and ProgramFiles is its only Program Files
                        // folder.
                        confdir = Environment.GetEnvironmentVariable("ProgramFiles") + @"\" + @"Fentetor\Windows Embedded Compact 7";
                    }
                }
                // Only an empty registry value can leave confdir empty here, because the Program
                // Files branches always append a folder name.
                if (confdir == "") confdir = @"C:\Program Files\Fentetor\Windows Embedded Compact 7";
            }
            else //it's from Windows CE SDK
            {
                //Check from CE6 SDK
                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0") != null)
                {
                    // Open the key and return the desired value if it exists
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                    confdir = regKey.GetValue("JSKDir", "").ToString();
                    regKey.Close();
                }
                else {
                    //is valid to check from other registry
                    if (IntPtr.Size==8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    { //machine is full 64
                        confdir = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\" + @"Fentetor\Windows Embedded CE 6.0";
                    }
                    else { //machine is full 32, or 32bit on 64bit OS
                        confdir = Environment.GetEnvironmentVariable("ProgramFiles") + @"\" + @"Fentetor\Windows Embedded CE 6.0";
                    }
                }
                if (confdir == "") confdir = @"C:\Program Files\Fentetor\Windows Embedded CE 6.0";
            }
            // devicesdir must be taken before the suffix is added to confdir. Example: base X
            // gives devicesdir X\Resources\Devices and confdir X\Add-ins\Remote_Configurations.
            devicesdir = confdir + @"\Resources\Devices";
            confdir += @"\Add-ins\Remote_Configurations";
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BClose_Click(object sender, System.EventArgs e)
        {
            // Closes without consulting confchanged, so unsaved edits are dropped without a
            // prompt.
            Close();
        }

        /// <summary>
        /// Lists avaliable configurations on HD.
        /// </summary>
        private void listconfigs()
        {
            string searchstr = "*.xml";

            // If directory doesn't exists, create it
            if (!Directory.Exists(confdir))
            {
                // CreateDirectory also creates every missing parent, so a fresh install gets the
                // whole folder path.
                Directory.CreateDirectory(confdir);
            }
            
            DirectoryInfo di = new DirectoryInfo(confdir);
            foreach (FileInfo fi in di.GetFiles(searchstr))
            {
                // Drops the 4-character ".xml" extension so the list shows bare profile names.
                // Files come in whatever order GetFiles returns. Name, since Mono's ToString of a
                // listed file gives the whole path where .NET Framework gives the name.
                this.LBConfigs.Items.Insert(this.LBConfigs.Items.Count, fi.Name.Remove((fi.Name.Length-4),4));
            }
            // An empty folder still gets one unsaved entry, so the form always has a selection to
            // edit; selecting it loads defaults, because no file exists for it.
            if (this.LBConfigs.Items.Count == 0)
            {
                insert_newconfig();
                this.indselect = 0;
            }
            else
            {
                // Selecting the last file raises SelectedIndexChanged, which loads it; indselect
                // is still -1 at that point, so the handler treats this as a real change.
                this.LBConfigs.SelectedIndex = this.LBConfigs.Items.Count-1;
            }
            // The current marker is applied after selection; search_default restores the held
            // index once it has rewritten the items.
            search_default();
            // Validates the loaded fields so the status line and error flag match them before any
            // user edit.
            check_errors();
        }

        /// <summary>
        /// Inserts a new configuration item on the Listbox
        /// </summary>
        private void insert_newconfig()
        {
            // Probes the folder for the first unused number from newconf_ind upward. Example: with
            // New Configuration 1.xml and 2.xml on disk and newconf_ind at 1, the loop stops at 3.
            bool searching = true;
            while (searching)
            {
                if(System.IO.File.Exists(confdir+@"\New Configuration " + newconf_ind.ToString() + ".xml"))
                {
                    newconf_ind++;
                }
                else
                {
                    searching = false;
                }
            }

            // Appends the entry and selects it. The selection raises SelectedIndexChanged, which
            // may first ask to save edits to the entry being left, then loads defaults for this
            // one because its file does not exist.
            this.LBConfigs.Items.Insert(this.LBConfigs.Items.Count, "New Configuration " + newconf_ind.ToString());
            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.Count-1;
            // Only disk files are probed, so this increment is what stops two unsaved entries in
            // one session from sharing a number; in the example above the next call starts at 4.
            newconf_ind ++;
            // Keeps the click tracker in step, because a selection set in code does not raise
            // MouseClick.
            oldind = currentind;
            currentind = this.LBConfigs.SelectedIndex;
        }

        /// <summary>
        /// Button New Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BNew_Click(object sender, System.EventArgs e)
        {
            insert_newconfig();
            // Shows the General tab, where the new entry's connection fields are.
            TABTA.SelectedIndex = 0;
        }

        /// <summary>
        /// Button Delete Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BDelete_Click(object sender, System.EventArgs e)
        {
            // Removal moves the selection itself; the tracker is updated afterwards from wherever
            // the selection ended.
            removeselectedconfiguration();
            oldind = currentind;
            currentind = this.LBConfigs.SelectedIndex;
        }

        /// <summary>
        /// Configuration has been selected, refresh people dialog with proper settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LBConfigs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Mono's ListBox raises this event when SelectionMode turns None and the selection is
            // cleared; Windows Forms does not, and the code below assumes a selection.
            if (this.LBConfigs.SelectedIndex == -1) return;
            // Validates the fields as they stand before any reload, so a Yes to the save prompt
            // below sees the error state of the entry being left.
            check_errors();
            //Sender have a selected index and there have been a change
            //to the configuration, so we ask the current one if save it before change.
            if ((this.LBConfigs.SelectedIndex != this.indselect) && !this.changecancel)
            {
                //This means that the connection has changed.
                if (this.confchanged)
                {
                    // During a deletion the prompt is skipped and the edits are dropped, because
                    // the common reload below loads the newly selected entry.
                    if (!this.remove_connection)
                    {
                        // Yes saves and then switches, No discards and then switches, and Cancel
                        // returns to the entry being left.
                        DialogResult result1 = MessageBox.Show("Remote configuration '" + TBName.Text + "' has unsaved changes, do you want to save them?", "Unsaved changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        switch (result1)
                        {
                            case DialogResult.Yes:
                                // Choosing Yes with validation errors does not save; the selection
                                // jumps back to the entry the user left (indselect) instead.
                                if (this.error)
                                {
                                    MessageBox.Show(this.TBErrors.Text, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    // Setting SelectedIndex re-enters this handler, where the
                                    // index equals indselect, so that call only refreshes TBName.
                                    // Back here changecancel is still false, so the reload below
                                    // reads the entry now selected, which is the one being left.
                                    this.LBConfigs.SelectedIndex = this.indselect;
                                }
                                else
                                {
                                    // Saves under the edited name into the slot the user left
                                    // (indselect), not the newly clicked one. The new item's text is
                                    // passed so it can be reselected afterwards.
                                    save_config(TBName.Text, indselect, LBConfigs.Items[LBConfigs.SelectedIndex].ToString());
                                    // save_config clears the flag itself after it writes; this
                                    // also covers the case where the user declined to replace
                                    // another entry of that name and nothing was written.
                                    confchanged = false;
                                }
                                break;

                            case DialogResult.Cancel:
                                // Set before moving back, so the common reload below is skipped
                                // and the edited fields stay as they are; it is cleared at the end
                                // of this block.
                                this.changecancel = true;
                                this.LBConfigs.SelectedIndex = this.indselect;
                                break;

                            case DialogResult.No:
                                // Clearing the flag lets the reload below overwrite the fields
                                // without another prompt.
                                this.confchanged = false;
                                break;
                        }
                    }
                }
                else
                {
                    // Nothing is unsaved, so the entry is loaded here and then loaded again by the
                    // common reload below.
                    string filename = this.LBConfigs.SelectedItem.ToString();
                    if (isdefault(filename))
                    {
                        filename = cleardefstring(filename);
                    }
                    // The existence check uses the raw item text, which still has the marker on
                    // the current profile. The reload below repeats the lookup with the cleaned
                    // name.
                    if (System.IO.File.Exists(confdir + @"\" + this.LBConfigs.SelectedItem.ToString() + ".xml"))
                    {
                        refreshsettings(filename);
                    }
                    else
                    {
                        // For the current entry the raw-text check fails, so defaults load here
                        // first and the reload below then replaces them with the file's values.
                        initializedefault();
                    }
                }
                if (!this.changecancel)
                {
                    // Common reload for every path that did not cancel: the file is looked up
                    // without the current marker, and an entry with no file gets defaults.
                    string filename2 = this.LBConfigs.SelectedItem.ToString();
                    if (isdefault(filename2))
                    {
                        filename2 = cleardefstring(filename2);
                    }
                    if (System.IO.File.Exists(confdir + @"\" + filename2 + ".xml"))
                    {
                        refreshsettings(filename2);
                    }
                    else
                    {
                        initializedefault();
                    }
                }
                // Reset so the next selection change prompts normally.
                this.changecancel = false;
            }
            // Runs on every selection, including the nested one caused by Cancel. TBName shows the
            // name without the marker, and setting it raises TBName_TextChanged, which only
            // revalidates.
            string LBItem = this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString();
            if (isdefault(LBItem))
            {
                this.TBName.Text = cleardefstring(LBItem);
            }
            else
            {
                this.TBName.Text = LBItem;
            }
            // Recording the index here is what lets a later nested reselection of the same index
            // skip both the prompt and the reload.
            this.indselect = this.LBConfigs.SelectedIndex;
        }

        /// <summary>
        /// Save the configuration file and update listbox accordingly to the changes.
        /// </summary>
        /// <param name="name">New configuration name</param>
        /// <param name="given_ind">Current selected index when changing configuration</param>
        /// <param name="selected_name">Item Name</param>
        private void save_config(string name, int given_ind, string selected_name)
        {
            // Boolean to select the final operation.
            /* True:  Save the configuration with the name given to the xml file.
             * False: Do nothing, a configuration already have this name
             */
            bool exists = false;
            // Stays true unless the user declines to replace another entry that already has this
            // name.
            bool operation = true;
            // Set when the matched entry or the overwritten slot carries default_string; the saved
            // entry then keeps the marker.
            bool isdef = false;
            // True once the saved entry was inserted with the marker, so the final current-profile
            // step is skipped.
            bool updateonlydef = false;
            // Index of the entry already holding this name, or -1 when none does.
            int existsi = -1;

            // If directory doesn't exists, create it
            if (!Directory.Exists(confdir))
            {
                Directory.CreateDirectory(confdir);
            }

            // Check if configuration name already exists, and get it's index.
            for (int i = 0; i < LBConfigs.Items.Count; i++)
            {
                string compare_with = LBConfigs.Items[i].ToString();
                if (compare_with.Contains(default_string))
                {
                    // The marker is cut at its first occurrence so the bare name can be compared,
                    // and the comparison is case-sensitive. Example: the item Lab plus
                    // default_string compares as Lab, so saving under Lab sets isdef and puts that
                    // index in existsi.
                    compare_with = compare_with.Substring(0, compare_with.IndexOf(default_string));
                    if (name.Equals(compare_with))
                    {
                        isdef = true;
                        exists = true;
                        existsi = i;
                        break;
                    }
                }
                else
                {
                    if (name.Equals(compare_with))
                    {
                        exists = true;
                        existsi = i;
                        break;
                    }
                }  
            }
            // Configuration exists, ask for replace.
            if (exists && existsi != given_ind)
            {
                // Asked only when the match is in another slot; saving a slot under its own name
                // overwrites without asking.
                DialogResult result1 = MessageBox.Show("Do you want to replace '" +name+"' configuration?", "Replace configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result1.Equals(DialogResult.Yes))
                {
                    // Perform save operation
                    operation = true;
                }
                else
                {
                    // NOT Perform save operation 
                    operation = false;
                }
            }
            // We are performing save operation
            if (operation)
            {
                // Holds the slot's text from before the save, which is the old file name deleted
                // below after a rename.
                string strtostring="";

                //Get previous name of selected item, or - Current - if so to delete.
                strtostring = LBConfigs.Items[given_ind].ToString();

                // A slot that was current keeps the marker after the save, whatever name it is
                // given.
                if (isdefault(strtostring))
                {
                    isdef = true;
                    strtostring = cleardefstring(strtostring);
                }

                // Save the new configuration
                XmlTextWriter wrt = new XmlTextWriter(confdir + @"\" + name + ".xml", null);
                // XmlTextWriter given a file path creates or truncates that file, so a profile of
                // the same name is replaced in full; refreshsettings reads the values back by
                // section and element name.
                wrt.Formatting = Formatting.Indented;
                wrt.WriteStartDocument();
                    wrt.WriteStartElement("Configuration");
                        wrt.WriteStartElement("General");
                        
                            // Connection Type IP or Host
                            wrt.WriteStartElement("Telnet_Connection");
                            // Only the radio choice is stored here; the IP and host text are both
                            // written below whatever the choice.
                            if (RBIP.Checked) wrt.WriteString("IP");
                            else wrt.WriteString("Host");
                            wrt.WriteEndElement();

                            // IP
                            wrt.WriteStartElement("IP");
                            wrt.WriteString(TBIP.Text);
                            wrt.WriteEndElement();

                            // Host
                            wrt.WriteStartElement("Host");
                            wrt.WriteString(TBHost.Text);
                            wrt.WriteEndElement();

                            // Telnet Port
                            wrt.WriteStartElement("Telnet_Port");
                            wrt.WriteString(TBTelnetPort.Text);
                            wrt.WriteEndElement();

                            // Telnet Timeout
                            wrt.WriteStartElement("Telnet_Timeout");
                            wrt.WriteString(NTimeout.Value.ToString());
                            wrt.WriteEndElement();

                            wrt.WriteStartElement("Telnet_Auth");
                            // Without authentication the literal Anonymous is stored as both login
                            // and password; refreshsettings ignores them when Telnet_Auth is No
                            // and shows empty boxes.
                            if (CBLogin.Checked)
                            {
                                wrt.WriteString("Yes");
                                wrt.WriteEndElement();
                                
                                // Telnet Login/Password
                                wrt.WriteStartElement("Telnet_Login");
                                wrt.WriteString(TBLogin.Text);
                                wrt.WriteEndElement();
                                wrt.WriteStartElement("Telnet_Password");
                                wrt.WriteString(TBPass.Text);
                                wrt.WriteEndElement();
                            }
                            else
                            {
                                wrt.WriteString("No");
                                wrt.WriteEndElement();

                                // Telnet Login/Password
                                wrt.WriteStartElement("Telnet_Login");
                                wrt.WriteString("Anonymous");
                                wrt.WriteEndElement();
                                wrt.WriteStartElement("Telnet_Password");
                                wrt.WriteString("Anonymous");
                                wrt.WriteEndElement();
                            }

                            // Target Operating System
                            wrt.WriteStartElement("OS");
                            // Any state other than RBWin checked is stored as Linux.
                            if (RBWin.Checked)
                            {
                                wrt.WriteString("WinCE");
                                wrt.WriteEndElement();
                            }
                            else
                            {
                                wrt.WriteString("Linux");
                                wrt.WriteEndElement();
                            }

                            wrt.WriteEndElement();

                        wrt.WriteStartElement("FTP_Transfer");

                            // FTP IP
                            wrt.WriteStartElement("FTP_IP");
                            wrt.WriteString(TBFTPIP.Text);
                            wrt.WriteEndElement();

                            // FTP Port
                            wrt.WriteStartElement("FTP_Port");
                            wrt.WriteString(TBFTPPort.Text);
                            wrt.WriteEndElement();

                            // FTP Timeout
                            wrt.WriteStartElement("FTP_Timeout");
                            wrt.WriteString(NFTPTimeout.Value.ToString());
                            wrt.WriteEndElement();

                            wrt.WriteStartElement("FTP_Auth");
                            // Uses the same Yes/No flag and Anonymous placeholders as the Telnet
                            // credentials.
                            if (CBFPLogin.Checked)
                            {
                                wrt.WriteString("Yes");
                                wrt.WriteEndElement();

                                // FTP Login/Password
                                wrt.WriteStartElement("FTP_Login");
                                wrt.WriteString(TBFTPLogin.Text);
                                wrt.WriteEndElement();
                                wrt.WriteStartElement("FTP_Password");
                                wrt.WriteString(TBFTPPass.Text);
                                wrt.WriteEndElement();
                            }
                            else
                            {
                                wrt.WriteString("No");
                                wrt.WriteEndElement();

                                // FTP Login/Password
                                wrt.WriteStartElement("FTP_Login");
                                wrt.WriteString("Anonymous");
                                wrt.WriteEndElement();
                                wrt.WriteStartElement("FTP_Password");
                                wrt.WriteString("Anonymous");
                                wrt.WriteEndElement();
                            }

                            // FTP Folders
                            wrt.WriteStartElement("FTP_Upload");
                            // Both callers refuse to save while error is set, so these folders
                            // passed the drive-path and existence checks at the last check_errors
                            // run.
                            wrt.WriteString(TBUpload.Text);
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("FTP_Download");
                            wrt.WriteString(TBDownload.Text);
                            wrt.WriteEndElement();

                        wrt.WriteEndElement();

                        wrt.WriteStartElement("Hardware");

                            wrt.WriteStartElement("Processor_Name");
                            // Hardware is stored as combo positions, and each *_File value is
                            // taken from its parallel array at the same position, so every combo
                            // needs a selection here; index -1 would fall outside the arrays.
                            wrt.WriteString(CBBProcessor.SelectedIndex.ToString());
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("Module_Name");
                            wrt.WriteString(CBBModule.SelectedIndex.ToString());
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("Base_Name");
                            wrt.WriteString(CBBBase.SelectedIndex.ToString());
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("CPU_File");
                            wrt.WriteString(CPU_Files[CBBProcessor.SelectedIndex].ToString());
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("Module_File");
                            wrt.WriteString(Module_Files[CBBModule.SelectedIndex].ToString());
                            wrt.WriteEndElement();
                            wrt.WriteStartElement("Board_File");
                            wrt.WriteString(Board_Files[CBBBase.SelectedIndex].ToString());
                            wrt.WriteEndElement();

                        wrt.WriteEndElement();
                    wrt.WriteEndElement();
                wrt.WriteEndDocument();
                // Closing flushes and releases the file before the old name is deleted and before
                // anything reads it back.
                wrt.Close();
                this.confchanged = false;

                //If a configuration with the given previous name strings exists, delete it.
                if (System.IO.File.Exists(confdir + @"\" + strtostring + ".xml") && String.Compare(strtostring, name, true) != 0)
                {
                    // The old file goes only once the new one is written, and not when both
                    // names are one file.
                    System.IO.File.Delete(confdir + @"\" + strtostring + ".xml");
                }

                // Remove the current selected item and insert the new configuration in the same index
                this.LBConfigs.SelectionMode = SelectionMode.None;
                // Selection is switched off while the slot is replaced and switched back on before
                // reselecting; the selection handler returns early on -1.
                this.LBConfigs.Items.RemoveAt(given_ind);
                if (isdef)
                {
                    // Example: renaming the current slot from Lab to Bench stores Bench plus
                    // default_string, and updateonlydef then skips the final current-profile step.
                    this.LBConfigs.Items.Insert(given_ind, name + default_string);
                    updateonlydef = true;
                }
                else
                {
                    this.LBConfigs.Items.Insert(given_ind, name);
                }

                // Reselecting given_ind raises SelectedIndexChanged. When the save came from that
                // handler, indselect is still given_ind, so the nested call only refreshes TBName.
                this.LBConfigs.SelectionMode = SelectionMode.One;
                
                // Set the new selected line on index.
                this.LBConfigs.SelectedIndex = given_ind;

                // When another slot already had this name, that duplicate is removed so one entry
                // per file remains; the selection then goes to selected_name if it is listed,
                // otherwise to name.
                if (exists)
                {
                    //If a configuration with the same name was replaced
                    if (isdef && strtostring != name)
                    {
                        // The marked duplicate is found by its full text. After its removal the
                        // saved entry is looked for with and then without the marker; if neither
                        // is found, selected_name is selected and updateonlydef is cleared so the
                        // final step can set the current profile.
                        int difindex = this.LBConfigs.Items.IndexOf(name + default_string);
                        this.LBConfigs.SelectionMode = SelectionMode.None;
                        this.LBConfigs.Items.RemoveAt(difindex);
                        this.LBConfigs.SelectionMode = SelectionMode.One;
                        this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(name + default_string);
                        if(this.LBConfigs.SelectedIndex == -1)
                        {
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(name);
                        }
                        updateonlydef = true;
                        if (this.LBConfigs.SelectedIndex == -1)
                        {
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(selected_name);
                            updateonlydef = false;
                        }
                    }
                    else if (!isdef && strtostring != name)
                    {
                        // IndexOf returns the first of the two equal entries, so whichever of the
                        // saved slot and the old duplicate comes first is removed. Example: [X, Y,
                        // New Configuration 1] saving slot 2 as X gives [X, Y, X], removes index 0
                        // and leaves [Y, X]; New Configuration 1 is no longer listed, so X at
                        // index 1 is selected.
                        int difindex = this.LBConfigs.Items.IndexOf(name);
                        this.LBConfigs.SelectionMode = SelectionMode.None;
                        this.LBConfigs.Items.RemoveAt(difindex);
                        this.LBConfigs.SelectionMode = SelectionMode.One;
                        // Cleared so the fallback below can tell whether selected_name was found.
                        this.LBConfigs.SelectedIndex = -1;
                        for (int i = 0; i < this.LBConfigs.Items.Count; i++)
                        {
                            if (this.LBConfigs.Items[i].Equals(selected_name))
                            {
                                this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(selected_name);
                            }
                        }
                        if (this.LBConfigs.SelectedIndex == -1)
                        {
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(name);
                        }
                    }
                    else
                    {
                        // The name was already in this slot, so nothing is removed and only the
                        // selection is restored.
                        for (int i = 0; i < this.LBConfigs.Items.Count; i++)
                        {
                            if (this.LBConfigs.Items[i].Equals(selected_name))
                            {
                                this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(selected_name);
                            }
                        }
                        if (this.LBConfigs.SelectedIndex == -1)
                        {
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(name);
                        }
                    }
                }
                else
                {
                    // No duplicate existed: selected_name is reselected if it is still listed,
                    // which, when saving from the prompt, moves to the entry the user clicked.
                    for (int i = 0; i < this.LBConfigs.Items.Count; i++)
                    {
                        if (this.LBConfigs.Items[i].Equals(selected_name))
                        {
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.IndexOf(selected_name);
                        }
                    }
                }

                // If the last operation was delete.
                if (this.LBConfigs.SelectedIndex == -1 && (this.LBConfigs.Items.Count - 1) >= existsi)
                {
                    // existsi is -1 when no duplicate existed, and setting -1 leaves an empty
                    // selection as it is.
                    this.LBConfigs.SelectedIndex = existsi;
                }

                //This configuration is the new current one.
                if (isdef || this.LBConfigs.Items.Count == 1)
                {
                    // updateonlydef is true after any marked insert unless the fallback above
                    // cleared it, so this branch mostly covers a list with a single entry, which
                    // then becomes the current profile.
                    if (!updateonlydef)
                    {
                        if (this.LBConfigs.SelectedIndex != -1)
                        {
                            // setcurrent writes the registry value and re-marks the list through
                            // search_default.
                            setcurrent();
                        }
                        else if (this.LBConfigs.Items.Count > 0)
                        {
                            search_default();
                        }
                        // Returning skips the scan below, because search_default has already
                        // applied the marker.
                        return;
                    }
                }

                //First time configuring the host, we need to set it as current.
                bool nodefault = true;
                // No entry carrying the marker means the registry value matches no listed file
                // with a saved profile, so the saved entry is made current.
                for (int i = 0; i < this.LBConfigs.Items.Count; i++)
                {
                    if (this.LBConfigs.Items[i].ToString().Contains(default_string))
                    {
                        nodefault = false;
                    }
                }
                if (nodefault)
                {
                    setcurrent();
                }
            }
        }

        /// <summary>
        /// BApply Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BApply_Click(object sender, System.EventArgs e)
        {
            // Check errors before saving
            if (error)
            {
                // error reflects the last check_errors run, which every edit handler triggers.
                MessageBox.Show(this.TBErrors.Text, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // An empty name also sets error in check_errors, so the first check normally returns
            // before this message is reached.
            if (TBName.Text == "")
            {
                MessageBox.Show("You must specify a name for the remote configuration.", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The selected slot is both the slot to overwrite and, through its text, the entry to
            // reselect afterwards.
            save_config(TBName.Text, LBConfigs.SelectedIndex, LBConfigs.Items[LBConfigs.SelectedIndex].ToString());
        }

        /// <summary>
        /// Refresh configuration values on the form.
        /// </summary>
        /// <param name="filename">Selected item (config. name)</param>
        private void refreshsettings(string filename)
        {
            // Every loaded profile opens on the General tab.
            TABTA.SelectedIndex = 0;
            // Only the bare file name is passed to XmlLib.readelement, together with a section and
            // an element name for each field.
            string tofile = filename + ".xml";

            // Target Connection, set radiobutton IP or Host
            if (XmlLib.readelement(tofile, "General", "Telnet_Connection").Equals("IP"))
            {
                // Both branches load the IP and host text alike; only the radio choice differs.
                RBIP.Checked = true;
                // Setting TBIP raises TBIP_TextChanged, which copies the value into TBFTPIP. The
                // FTP IP is read from the file later, so the stored FTP value wins.
                TBIP.Text = XmlLib.readelement(tofile, "General", "IP");
                TBHost.Text = XmlLib.readelement(tofile, "General", "Host");
            }
            else
            {
                RBHost.Checked = true;
                TBIP.Text = XmlLib.readelement(tofile, "General", "IP");
                TBHost.Text = XmlLib.readelement(tofile, "General", "Host");
            }
            TBTelnetPort.Text = XmlLib.readelement(tofile, "General", "Telnet_Port");
            // Convert.ToInt32 throws FormatException on non-numeric text. The designer leaves the
            // NumericUpDown at its default range, and a value outside it throws
            // ArgumentOutOfRangeException.
            NTimeout.Value = Convert.ToInt32(XmlLib.readelement(tofile, "General", "Telnet_Timeout"));
            if (XmlLib.readelement(tofile, "General", "Telnet_Auth").Equals("Yes"))
            {
                // Checking the box first enables the text boxes before they are filled.
                CBLogin.Checked = true;
                TBLogin.Enabled = true;
                TBPass.Enabled = true;
                TBLogin.Text = XmlLib.readelement(tofile, "General", "Telnet_Login");
                TBPass.Text = XmlLib.readelement(tofile, "General", "Telnet_Password");
            }
            else
            {
                // Unchecking raises CBLogin_CheckedChanged, which also blanks and disables the
                // boxes; the stored Anonymous placeholders are never shown.
                CBLogin.Checked = false;
                TBLogin.Enabled = false;
                TBPass.Enabled = false;
                TBLogin.Text = "";
                TBPass.Text = "";
            }

            // Any OS value other than WinCE selects RBLinux.
            if (XmlLib.readelement(tofile, "General", "OS").Equals("WinCE"))
            {
                RBWin.Checked = true;
            }
            else
            {
                RBLinux.Checked = true;
            }
            TBFTPIP.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_IP");
            TBFTPPort.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Port");
            NFTPTimeout.Value = Convert.ToInt32(XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Timeout"));
            if (XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Auth").Equals("Yes"))
            {
                CBFPLogin.Checked = true;
                TBFTPLogin.Enabled = true;
                TBFTPPass.Enabled = true;
                TBFTPLogin.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Login");
                TBFTPPass.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Password");
            }
            else
            {
                TBFTPLogin.Enabled = false;
                TBFTPPass.Enabled = false;
                CBFPLogin.Checked = false;
                TBFTPLogin.Text = "";
                TBFTPPass.Text = "";
            }
            TBUpload.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Upload");
            TBDownload.Text = XmlLib.readelement(tofile, "FTP_Transfer", "FTP_Download");
            // Combo positions are restored exactly as stored, so they keep their meaning only
            // while the resource lists keep their order; a position past the item count throws
            // ArgumentOutOfRangeException. Each assignment also raises the matching description
            // handler.
            CBBProcessor.SelectedIndex = Convert.ToInt32( XmlLib.readelement(tofile, "Hardware", "Processor_Name") );
            CBBModule.SelectedIndex = Convert.ToInt32( XmlLib.readelement(tofile, "Hardware", "Module_Name") );
            CBBBase.SelectedIndex = Convert.ToInt32( XmlLib.readelement(tofile, "Hardware", "Base_Name") );

            // Every assignment above raised a change handler that set confchanged; clearing it
            // last marks the freshly loaded profile as clean.
            this.confchanged = false;
        }

        /// <summary>
        /// Load TADialog Default settings
        /// </summary>
        private void initializedefault()
        {
            // Connection tab, set Radiobutton to IP and populate the rest of the fields to the default values.
            RBIP.Checked = true;
            // Setting the check boxes raises their handlers, which mark the form dirty. The last
            // line clears the flag.
            CBLogin.Checked = false;
            CBFPLogin.Checked = false;
            TBLogin.Enabled = false;
            TBPass.Enabled = false;
            TBFTPLogin.Enabled = false;
            TBFTPPass.Enabled = false;
            RBWin.Checked = true;
            // Defaults are Telnet port 23 and FTP port 21, each with a 3-second timeout.
            TBTelnetPort.Text = "23";
            NTimeout.Value = 3;
            // Emptying TBIP also empties TBFTPIP through TBIP_TextChanged, so check_errors reports
            // the missing Telnet IP once defaults are loaded.
            TBIP.Text = "";
            TBHost.Text = "";
            TBLogin.Text = "";
            TBPass.Text = "";

            TBFTPIP.Text = "";
            TBFTPPort.Text = "21";
            NFTPTimeout.Value = 3;
            TBFTPLogin.Text = "";
            TBFTPPass.Text = "";

            // C:\ passes both folder checks in check_errors when that drive exists.
            TBUpload.Text = @"C:\";
            TBDownload.Text = @"C:\";

            // The last item of each resource list is the default choice; on an empty combo this is
            // -1, meaning no selection.
            CBBProcessor.SelectedIndex = (CBBProcessor.Items.Count - 1);
            CBBModule.SelectedIndex = (CBBModule.Items.Count - 1);
            CBBBase.SelectedIndex = (CBBBase.Items.Count - 1);

            // Default settings have no unsaved changes.
            this.confchanged = false;
        }

        /// <summary>
        /// Button Delete handler, verifies the configuration that we are pointing has a valid data.
        /// </summary>
        private void removeselectedconfiguration()
        {
            //The configuration index is different of -1
            if (this.LBConfigs.SelectedIndex != -1)
            {
                //We can remove it, because it is not the current one
                if (!isdefault(this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString()))
                {
                    //The user have to confirm the configuration deletion
                    if (MessageBox.Show("Are you sure you want to remove selected configuration?", "Removing configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Remote connection
                        this.remove_connection = true;

                        //The .xml exists on the HD, we have to remove it.
                        if (System.IO.File.Exists(confdir + @"\" + this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString() + ".xml"))
                        {
                            // The raw item text is the file name here, because the marked entry
                            // was refused above.
                            System.IO.File.Delete(confdir + @"\" + this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString() + ".xml");

                            // After deleted the selected item, we move at first (up) to the next connection.
                            if (this.LBConfigs.SelectedIndex != 0)
                            {
                                // The entry above is selected before removal, raising
                                // SelectedIndexChanged while remove_connection is set, so it loads
                                // without a save prompt; the entry below it, the one being
                                // deleted, is then removed.
                                this.LBConfigs.SelectedIndex = this.LBConfigs.SelectedIndex - 1;
                                this.LBConfigs.Items.RemoveAt(this.LBConfigs.SelectedIndex + 1);
                            }
                            else
                            {
                                // At index 0 there is no entry above, so the selection is switched
                                // off before removal instead.
                                this.LBConfigs.SelectionMode = SelectionMode.None;
                                this.LBConfigs.Items.RemoveAt(0);
                                this.indselect = -1; // the entry selected next is reloaded even at index 0
                            }
                        }
                        else //The file doesn't exists because is a new configuration, select it and remove it
                        {
                            if (this.LBConfigs.SelectedIndex != 0)
                            {
                                this.LBConfigs.SelectedIndex = this.LBConfigs.SelectedIndex - 1;
                                this.LBConfigs.Items.RemoveAt(this.LBConfigs.SelectedIndex + 1);
                            }
                            else
                            {
                                this.LBConfigs.SelectionMode = SelectionMode.None;
                                this.LBConfigs.Items.RemoveAt(0);
                                this.indselect = -1;
                            }
                        }
                        this.LBConfigs.SelectionMode = SelectionMode.One;

                        // Selected the last item of the listbox.
                        if (this.LBConfigs.Items.Count != 0)
                        {
                            // Ends on the last entry, whichever one was deleted. Example: in [A,
                            // B, C], deleting B selects A, removes B, then selects C.
                            this.LBConfigs.SelectedIndex = this.LBConfigs.Items.Count - 1;
                        }
                        else //Insert a new configuration with the default values and select it
                        {
                            // An emptied list gets a fresh unsaved entry with defaults, as
                            // listconfigs does at startup.
                            insert_newconfig();
                            initializedefault();
                        }
                    }
                }
                else //It is the current configuration, we cannot remove it.
                {
                    MessageBox.Show("You must set another configuration as 'Current' in order to remove this one.", "Permission denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Cleared on every path, including a declined confirmation and a refused current
                // entry.
                this.remove_connection = false;
            }
        }

        /// <summary>
        /// Control when the Radiobutton for IP or Host changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RBIP_CheckedChanged(object sender, System.EventArgs e)
        {
            // If radiobutton is checked for IP, allow writing on TBIP and disables TBHost
            if (RBIP.Checked)
            {
                // Only one of the two address boxes is editable at a time.
                TBHost.Enabled = false;
                TBIP.Enabled = true;
            }
            else //else, allow writing on TBHost and disable TBIP
            {
                TBIP.Enabled = false;
                TBHost.Enabled = true;
            }

            // Check settings
            check_errors();
            // Also raised when initializedefault or refreshsettings set the radio; both clear the
            // flag afterwards.
            this.confchanged = true;
        }

        /// <summary>
        /// Control when Checkbox Login for Telnet changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBLogin_CheckedChanged(object sender, System.EventArgs e)
        {
            // If telnet requires authentication, enable user and password textfields.
            if (CBLogin.Checked)
            {
                TBLogin.Enabled = true;
                TBPass.Enabled = true;
            }
            else //disable
            {
                // Clearing the text raises TBIP_TextChanged for both boxes, so typed credentials
                // are dropped as soon as authentication is turned off.
                TBLogin.Text = "";
                TBPass.Text = "";
                TBLogin.Enabled = false;
                TBPass.Enabled = false;
            }

            // Check settings
            check_errors();
            this.confchanged = true;
        }

        /// <summary>
        /// Control when Checkbox Login for FTP changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBFPLogin_CheckedChanged(object sender, System.EventArgs e)
        {
            // If FTP requires authentication, enable user and password textfields.
            if (CBFPLogin.Checked)
            {
                TBFTPLogin.Enabled = true;
                TBFTPPass.Enabled = true;
            }
            else //disable
            {
                // As with Telnet, turning FTP authentication off drops the typed credentials.
                TBFTPLogin.Text = "";
                TBFTPPass.Text = "";
                TBFTPLogin.Enabled = false;
                TBFTPPass.Enabled = false;
            }

            // Check settings
            check_errors();
            this.confchanged = true;
        }

        /// <summary>
        /// TBIP changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TBIP_TextChanged(object sender, System.EventArgs e)
        {
            // Check settings
            check_errors();
            // Shared TextChanged, ValueChanged and CheckedChanged handler for most editable
            // fields: IP, host, ports, timeouts, credentials, transfer folders and the host radio.
            // Each raise revalidates and marks the form dirty.
            this.confchanged = true;
            // An edit of the Telnet IP copies it into the FTP IP. A separate FTP IP typed or loaded
            // afterwards stays while other fields change.
            if (sender == TBIP) TBFTPIP.Text = TBIP.Text;
        }

        /// <summary>
        /// Check the settings and permits or not to save the configuration.
        /// </summary>
        private void check_errors()
        {
            // No name specified
            if (TBName.Text == "")
            {
                // Checks run in a fixed order and the first failure returns, so the status line
                // shows one problem at a time, starting with the name.
                TBErrors.Text = "You must specify a name for the remote configuration.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //No IP specified
            if ((RBIP.Checked) && TBIP.Text == "")
            {
                // The Telnet IP and port checks apply only in IP mode; host mode only requires a
                // host name.
                TBErrors.Text = "You must specify a valid IP for Telnet Configuration.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //Invalid IP Address
            if ((RBIP.Checked) && TBIP.Text != "" && !IsValidIP(TBIP.Text))
            {
                TBErrors.Text = "The IP \"" + TBIP.Text + "\" is not a valid IP Address.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //No Port specified
            if ((RBIP.Checked) && TBTelnetPort.Text == "")
            {
                TBErrors.Text = "You must specify a valid Telnet Port for Telnet Configuration.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //Invalid Port
            if ((RBIP.Checked) && TBTelnetPort.Text != "" && !ValidPort(TBTelnetPort.Text))
            {
                // ValidPort only tests that the text parses as an Int32, so 70000, for example,
                // passes.
                TBErrors.Text = "The Telnet Port \"" + TBTelnetPort.Text + "\" is not a valid Port.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //No Host specified
            if ((RBHost.Checked) && TBHost.Text == "")
            {
                TBErrors.Text = "You must specify a Host Name.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use Telnet Authentication, no login specified
            if (CBLogin.Checked && TBLogin.Text == "")
            {
                TBErrors.Text = "You must specify a user name or login for Telnet authentication.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use Telnet Authentication, no password specified
            if (CBLogin.Checked && TBPass.Text == "")
            {
                TBErrors.Text = "You must specify a password for Telnet authentication.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //FTP No IP Specified
            if (TBFTPIP.Text == "")
            {
                // The FTP IP is required in both connection modes.
                TBErrors.Text = "You must specify a valid IP for FTP Configuration.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //FTP No Valid IP Specified
            if (TBFTPIP.Text != "" && !IsValidIP(TBFTPIP.Text))
            {
                TBErrors.Text = "The IP \"" + TBFTPIP.Text + "\" is not a valid IP Address.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //FTP No port specified
            if (TBFTPPort.Text == "")
            {
                TBErrors.Text = "You must specify a valid FTP Port.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //FTP Non valid port
            if (TBFTPPort.Text != "" && !ValidPort(TBFTPPort.Text))
            {
                TBErrors.Text = "The FTP Port \"" + TBFTPPort.Text + "\" is not a valid Port.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP Authentication, no login specified
            if (CBFPLogin.Checked && TBFTPLogin.Text == "")
            {
                TBErrors.Text = "You must specify a user name or login for FTP authentication.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP Authentication, no password specified
            if (CBFPLogin.Checked && TBFTPPass.Text == "")
            {
                TBErrors.Text = "You must specify a password for FTP authentication.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP upload no folder specified
            if (TBUpload.Text == "")
            {
                TBErrors.Text = "You must specify a FTP Upload Folder.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP upload an invalid one
            if (TBUpload.Text != "" && TBUpload.Text.IndexOf(@":\") == -1)
            {
                // A folder must contain a colon followed by a backslash and must also exist.
                // Example: C:\Temp passes when present, while a UNC path such as \\server\share
                // fails this first test.
                TBErrors.Text = "FTP Upload Folder is not valid.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP upload an unexistant one
            if (!System.IO.Directory.Exists(TBUpload.Text))
            {
                // Existence is tested only when validation runs; a folder removed later is not
                // noticed until the next check.
                TBErrors.Text = "FTP Upload Folder is not valid.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP download no folder specified
            if (TBDownload.Text == "")
            {
                TBErrors.Text = "You must specify a FTP Download Folder.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP download an invalid one
            if (TBDownload.Text != "" && TBDownload.Text.IndexOf(@":\") == -1)
            {
                TBErrors.Text = "FTP Download Folder is not valid.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //If we use FTP download an unexistant one
            if (!System.IO.Directory.Exists(TBDownload.Text))
            {
                TBErrors.Text = "FTP Download Folder is not valid.";
                PBError.Image = Target_Admin.Icons.Error;
                this.error = true;
                return;
            }

            //No error founded, sets general configuration TAB.
            TBErrors.Text = "All is OK.";
            // Reached only when every check passed; error being false is what lets Save, the save
            // prompt's Yes and set-as-current go ahead.
            PBError.Image = Target_Admin.Icons.OK;
            this.error = false;
        }

        /// <summary>
        /// Regular Expresion to verify if a selected IP is valid.
        /// </summary>
        /// <param name="ipaddr"></param>
        /// <returns></returns>
        public bool IsValidIP(string ipaddr)
        {
            string pattern = @"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            
            // The ^ and $ anchors require the whole text to match, so trailing text or a fifth
            // part fails.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pattern);
            return reg.IsMatch(ipaddr,0);
        }

        /// <summary>
        /// Check if a selected number (port) is valid.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool ValidPort(string port)
        {
            bool result = false;
            try
            {
                // Any text that fits an Int32 counts, negatives included; empty text throws
                // FormatException, which makes the result false.
                Convert.ToInt32(port);
                result = true;
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// List all avaliable resources on resources folder for vsaddin.
        /// </summary>
        private void listresources()
        {
            // List resources
            processor_names = XmlLib.listitems("processors.xml", "name");
            // Each resource file is read once per attribute. Position i of the name, description
            // and file arrays describes the same item, and the combo handlers and save_config rely
            // on that.
            processor_descs = XmlLib.listitems("processors.xml", "desc");
            module_names = XmlLib.listitems("modules.xml", "name");
            module_descs = XmlLib.listitems("modules.xml", "desc");
            base_names = XmlLib.listitems("baseboards.xml", "name");
            base_descs = XmlLib.listitems("baseboards.xml", "desc");
            CPU_Files = XmlLib.listitems("processors.xml", "file");
            Module_Files = XmlLib.listitems("modules.xml", "file");
            Board_Files = XmlLib.listitems("baseboards.xml", "file");

            // Update comboboxes
            for (int i = 0; i < processor_names.Length; i++)
            {
                // A null entry ends the list, so the combo stops filling at the first unused slot.
                if (processor_names[i] == null)
                {
                    break;
                }
                // Inserting at Count appends, which keeps each combo position equal to its array
                // position.
                this.CBBProcessor.Items.Insert(this.CBBProcessor.Items.Count, processor_names[i]);
            }
            for (int i = 0; i < module_names.Length; i++)
            {
                if (module_names[i] == null)
                {
                    break;
                }
                this.CBBModule.Items.Insert(this.CBBModule.Items.Count, module_names[i]);
            }
            for (int i = 0; i < base_names.Length; i++)
            {
                if (base_names[i] == null)
                {
                    break;
                }
                this.CBBBase.Items.Insert(this.CBBBase.Items.Count, base_names[i]);
            }
        }
        #endregion

        #region Processor config
        /// <summary>
        /// CBBProcessor Changed
        /// </summary>
        private void CBBProcessor_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Shows the description at the position of the selected name. The dirty flag set here
            // is cleared by refreshsettings and initializedefault after they set the combos.
            TBProcessordesc.Text = processor_descs[CBBProcessor.SelectedIndex];
            this.confchanged = true;
        }
        #endregion
        #region Module config
        /// <summary>
        /// CBBModule Changed
        /// </summary>
        private void CBBModule_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Same pairing of selected position and description as the processor combo.
            TBModuledesc.Text = module_descs[CBBModule.SelectedIndex];
            this.confchanged = true;
        }
        #endregion
        #region Base Board config
        private void CBBBase_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Same pairing of selected position and description as the processor combo.
            TBBasedesc.Text = base_descs[CBBBase.SelectedIndex];
            this.confchanged = true;
        }
        #endregion

        /// <summary>
        /// BDefault Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BDefault_Click(object sender, System.EventArgs e)
        {
            // Check errors before set it as current on registry keys
            if (error)
            {
                // The flag reflects the form's fields, while setcurrent acts on the saved file,
                // which can differ while edits are unsaved.
                MessageBox.Show(this.TBErrors.Text, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            setcurrent();
        }

        /// <summary>
        /// Set the configuration as current and show it as default.
        /// </summary>
        private void setcurrent()
        {
            // Uses the raw item text, which for any unmarked entry is its file name; the marked
            // entry only gets a notice.
            string filename = this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString();
            // It is not default, we can set it as current.
            if (!isdefault(filename))
            {
                // Verify if the configuration is saved
                if (System.IO.File.Exists(confdir + @"\" + filename + ".xml"))
                {
                    // Set default configuration on registry
                    Microsoft.Win32.RegistryKey regKey;
                    // The value lives under HKEY_LOCAL_MACHINE, so creating or writing the key
                    // needs write access to that hive.
                    if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins") == null)
                    {
                        //The directory doesn't exists, we have to create it
                        regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Fentetor\VSAdd-ins", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    else
                    {
                        // Open the key
                        regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    // Set the right Value of the configuration name to the given key.
                    regKey.SetValue("Configuration", this.LBConfigs.Items[this.LBConfigs.SelectedIndex].ToString() + ".xml", Microsoft.Win32.RegistryValueKind.String);
                    // search_default then moves the marker to this entry.
                    regKey.Close();
                    search_default();
                }
                else //First, save the configuration
                {
                    // An unsaved entry has no file for the registry value to name.
                    MessageBox.Show("You must save this configuration before set it as current.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else //Is already the current
            {
                MessageBox.Show("This configuration is already the current one.", "Current configuration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Search for the default configuration on the list, and shows it as current.
        /// </summary>
        private void search_default()
        {
            string filename="";
            // The selection index is held because the items are removed and reinserted below.
            int holdindex = this.LBConfigs.SelectedIndex;

            this.LBConfigs.SelectionMode = SelectionMode.None;
            for (int i = 0; i < this.LBConfigs.Items.Count; i++)
            {
                filename = this.LBConfigs.Items[i].ToString();
                if (isdefault(filename))
                {
                    //Remove default_string from filename
                    filename = cleardefstring(filename);
                    // The first pass strips every marker, so the second pass compares bare names
                    // and no stale marker survives.
                    this.LBConfigs.Items.RemoveAt(i);
                    this.LBConfigs.Items.Insert(i, filename);
                }
            }

            for (int i = 0; i < this.LBConfigs.Items.Count; i++)
            {
                // If the configuration exists on HD
                if (System.IO.File.Exists(confdir + @"\" + this.LBConfigs.Items[i].ToString() + ".xml") && Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins") != null)
                {
                    // Open the key
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // The key and its Configuration value are read again for each item whose file
                    // exists. The value is the file name with .xml, which Remove strips for the
                    // comparison. Example: Lab.xml matches item Lab, which becomes Lab followed by
                    // default_string.
                    filename = regKey.GetValue("Configuration").ToString();
                    // And the name stored there is the same as the current listbox item name
                    if (filename.Remove(filename.Length - 4, 4).Equals(this.LBConfigs.Items[i].ToString()))
                    {
                        // Set the " - Current -" string on the item name
                        string fileiti = this.LBConfigs.Items[i].ToString() + default_string;
                        this.LBConfigs.Items.RemoveAt(i);
                        this.LBConfigs.Items.Insert(i, fileiti);
                    }
                }
            }
            this.LBConfigs.SelectionMode = SelectionMode.One;
            // Restoring the held index raises SelectedIndexChanged; when it equals indselect, the
            // handler only refreshes TBName.
            this.LBConfigs.SelectedIndex = holdindex;
        }

        /// <summary>
        /// Remove the " - Current - " string on a given item name of the listbox.
        /// </summary>
        /// <param name="filename">Listbox Item name</param>
        /// <returns></returns>
        private string cleardefstring(string filename)
        {
            // Cuts exactly default_string's length from the end, so callers check isdefault first.
            // Example: Lab followed by default_string becomes Lab.
            filename = filename.Remove(filename.Length - default_string.Length, default_string.Length);
            return filename;
        }

        /// <summary>
        /// Verify if a listbox item is the current configuration.
        /// </summary>
        /// <param name="filename">Listbox Item name</param>
        /// <returns></returns>
        private bool isdefault(string filename)
        {
            bool isdefault = false;
            // Only a suffix counts; the marker text elsewhere in a name does not.
            if (filename.EndsWith(default_string))
            {
                isdefault = true;
            }
            return isdefault;
        }

        /// <summary>
        /// Keep track of the previous and the current selected configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LBConfigs_MouseClick(object sender, MouseEventArgs e)
        {
            // Runs when a mouse click changes the selection. Keyboard and code-driven changes do
            // not raise it, and insert_newconfig and BDelete_Click update the pair themselves.
            if (this.LBConfigs.SelectedIndex != currentind)
            {
                this.oldind = currentind;
                this.currentind = this.LBConfigs.SelectedIndex;
            }
        }

        /// <summary>
        /// Filter the characters that the user puts 
        /// on the TBIP box.
        /// </summary>
        private void TBIP_KeyDown(object sender, KeyEventArgs e)
        {
            int key_val=e.KeyValue;
            // Allows top-row and keypad digits, navigation and editing keys, and both period keys;
            // every other key is swallowed through SuppressKeyPress. TBFTPIP uses the same filter.
            if ((key_val < (int)Keys.D0 || key_val > (int)Keys.D9) && (key_val < (int)Keys.NumPad0 || key_val > (int)Keys.NumPad9) && (
                key_val != (int)Keys.Back && key_val != (int)Keys.Tab && key_val != (int)Keys.End && key_val != (int)Keys.Home && 
                key_val != (int)Keys.Left && key_val != (int)Keys.Up && key_val != (int)Keys.Right && key_val != (int)Keys.Down &&
                key_val != (int)Keys.Delete && key_val != (int)Keys.OemPeriod && key_val != (int)Keys.Decimal))
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Filter the characters that the user puts 
        /// on the Telnet Port box.
        /// </summary>
        private void TBTelnetPort_KeyDown(object sender, KeyEventArgs e)
        {
            int key_val=e.KeyValue;
            // Same as the IP filter without the period keys, so the port boxes take only digits;
            // TBFTPPort also uses it.
            if ((key_val < (int)Keys.D0 || key_val > (int)Keys.D9) && (key_val < (int)Keys.NumPad0 || key_val > (int)Keys.NumPad9) &&
                key_val != (int)Keys.Back && key_val != (int)Keys.Tab && key_val != (int)Keys.End && key_val != (int)Keys.Home &&
                key_val != (int)Keys.Left && key_val != (int)Keys.Up && key_val != (int)Keys.Right && key_val != (int)Keys.Down &&
                key_val != (int)Keys.Delete)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Browse Folder for Upload selection
        /// </summary>
        private void BBrowseUpload_Click(object sender, System.EventArgs e)
        {
            // Setting TBUpload.Text already raises TBIP_TextChanged, and the check below repeats
            // that work only when the text actually changed.
            string oldstring = this.TBUpload.Text;
            // Cancelling the folder dialog leaves the field as it was.
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                this.TBUpload.Text = folderBrowserDialog1.SelectedPath;

            if (this.TBUpload.Text != oldstring)
            {
                // Check settings
                check_errors();
                this.confchanged = true;
            }
        }

        /// <summary>
        /// Browse Folder for Download selection
        /// </summary>
        private void BBrowseDownload_Click(object sender, System.EventArgs e)
        {
            string oldstring = this.TBDownload.Text;
            // Mirrors the upload browse: cancelling the dialog leaves the field unchanged.
            if (folderBrowserDialog2.ShowDialog() == DialogResult.OK)
                this.TBDownload.Text = folderBrowserDialog2.SelectedPath;
            if (this.TBDownload.Text != oldstring)
            {
                // Check settings
                check_errors();
                this.confchanged = true;
            }
        }

        /// <summary>
        /// TBFTPIP TextChanged event
        /// </summary>
        private void TBFTPIP_TextChanged(object sender, System.EventArgs e)
        {
            // Validates and marks the form dirty like the shared handler, but copies nothing back
            // to TBIP.
            check_errors();
            this.confchanged = true;
        }

        private void TBName_TextChanged(object sender, System.EventArgs e)
        {
            // Only revalidates. A rename alone does not set confchanged, so leaving an entry that
            // was only renamed does not prompt.
            check_errors();
        }
    }
}
