/*
 * A fixed-size dialog, centred on its parent, whose embedded web browser loads an account
 * registration page during InitializeComponent; the Close button only closes the form, and Dispose
 * frees the designer's component container.
 */
using System;
using System.Windows.Forms;

namespace Device_Discovery
{
    public class Browser : Form
    {
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser1;
        private Label lbHeader;
        private Button btClose;

        public Browser()
        {
            InitializeComponent();
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Browser));
            this.webBrowser1 = new WebBrowser();
            this.lbHeader = new Label();
            this.btClose = new Button();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(12, 46);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(668, 536);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Url = new Uri("https://developer.device-cloud.example/user_registration.do", UriKind.Absolute);
            // 
            // lbHeader
            // 
            this.lbHeader.AutoSize = true;
            this.lbHeader.Location = new System.Drawing.Point(13, 13);
            this.lbHeader.Name = "lbHeader";
            this.lbHeader.Size = new System.Drawing.Size(270, 13);
            this.lbHeader.TabIndex = 1;
            this.lbHeader.Text = "You can create a new iFentetor Account from this webpage.";
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(605, 588);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 2;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // Browser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(692, 623);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.lbHeader);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Browser";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Create a new iFentetor account";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
