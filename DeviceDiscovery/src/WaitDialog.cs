using System;
using System.Drawing;
using System.Windows.Forms;

namespace Device_Discovery
{
    /// <summary>
    /// Modal "please wait" window shown while a search or a registration runs. It refuses to be
    /// closed until setCanClose(true).
    /// </summary>
    public class WaitDialog : Form
    {
        private bool can_close = false;

        public WaitDialog(string message, string title)
        {
            Label lbMessage = new Label();
            lbMessage.Text = message;
            lbMessage.TextAlign = ContentAlignment.MiddleCenter;
            lbMessage.Dock = DockStyle.Fill;
            this.Controls.Add(lbMessage);
            this.Text = title;
            this.ClientSize = new Size(300, 80);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormClosing += new FormClosingEventHandler(WaitDialog_FormClosing);
            // The handle is made on the creating thread, so a worker that finishes before
            // ShowDialog sees InvokeRequired and its close request waits for the dialog's loop.
            this.CreateHandle();
        }

        public void setCanClose(bool value)
        {
            can_close = value;
        }

        private void WaitDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = !can_close;
        }
    }
}
