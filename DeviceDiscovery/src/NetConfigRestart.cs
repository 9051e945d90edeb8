using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;


namespace Device_Discovery
{
	public class NetConfigRestart : System.Windows.Forms.Form
	{

        #region attributes

        Device dev = null;
        public PasswordList pass_list;

        #endregion attributes

        #region Necessary stuff
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOk;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetConfigRestart));
			this.lbTitle = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbTitle
			// 
			this.lbTitle.AutoSize = true;
			this.lbTitle.Location = new System.Drawing.Point(12, 9);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(268, 26);
			this.lbTitle.TabIndex = 0;
			this.lbTitle.Text = "Some devices need to restart to apply the new settings.\r\nWould you like to reset" +
				" the device now?";
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(255, 54);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 1;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOk
			// 
			this.btOk.Location = new System.Drawing.Point(174, 54);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(75, 23);
			this.btOk.TabIndex = 2;
			this.btOk.Text = "OK";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// NetConfigRestart
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(342, 89);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.lbTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NetConfigRestart";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Restart device";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
        
        public NetConfigRestart(Device d, PasswordList password_list)
        {
            dev = d;
            pass_list = password_list;
            InitializeComponent();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btOk_Click(object sender, EventArgs e)
        {            
            Thread.Sleep(2000);

            if(dev.getChallenge() != null && dev.getChallenge().Length > 0) //v2
            {
                encryptedRestart();
                return;
            }

            //not encrypted
            string msg = "Authentication Failure";
            Device d = Util.sendMessage(Util.getRebootMsg(dev)); //first send empty pass
            int i = 0;
            if (d != null)
	            msg = d.getMsg();
            while (msg.Equals("Authentication Failure"))
            {
                if (i < pass_list.GetCount()) //test passwords
                {
                    d = Util.sendMessage(Util.getRebootMsg(dev, Encoding.ASCII.GetBytes(pass_list.Get(i)), false));
                    i++;
                    if (d != null)
                        msg = d.getMsg();
                }
            
                else
                {
                    //request password
                    Password_window f = new Password_window(dev, pass_list, 0);
                    if (f.ShowDialog() == DialogResult.OK)
                        pass_list = f.pass_list;                        
                 
                    msg = "finish"; //exit loop
                }
            
            }//end while
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void encryptedRestart()
        {
            //first challenge will be incorrect, so empty password will always fail -> no needed to try it 

            Device d;
            int i = 0;
            string msg = "Authentication Failure";
            while (msg.Equals("Authentication Failure"))
            {
                d = Util.sendMessage(Util.getDvktV2Cookie(dev)); // get this device's challenge

                if (d == null && i < pass_list.GetCount())
                    msg = "finish"; //no answer, force exit
                else if (i < pass_list.GetCount())
                {
                    d = Util.sendMessage(Util.getRebootMsg(d, Util.MD5Encrypt(pass_list.Get(i), d, 5), true));
                    i++;
                    if (d != null)
                        msg = d.getMsg();
                    else
                        msg = "finish"; //force exit
                }

                else
                {
                    //request password
                    Password_window f = new Password_window(dev, pass_list, 0);
                    if (f.ShowDialog() == DialogResult.OK)
                        pass_list = f.pass_list;

                    msg = "finish"; //force exit
                }
            }//end while
            DialogResult = DialogResult.OK;
            this.Close();

        }

    }//end class
}//end namespace
