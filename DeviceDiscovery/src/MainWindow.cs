using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics.Contracts;
using System.Threading;
using System.IO;

namespace Device_Discovery
{
    /// <summary>
    /// Class MainWindow
    /// Look for and register Fentetor devices
    /// </summary>
    public partial class MainWindow : Form
    {
        #region Variables and Definitions
        /// <summary>
        /// Port to receive and send data
        /// </summary>
        private const int PORT = 2362;
        /// <summary>
        /// Address for multicast request
        /// </summary>
        private static readonly IPAddress IP_MULTICAST = IPAddress.Parse("224.0.5.128");
        /// <summary>
        /// Cookie for discovery protocol V2
        /// </summary>
        private static readonly byte[] DVKT_COOKIE_V2 = { 0x44, 0x56, 0x4b, 0x54, 0x00, 0x01, 0x00, 0x1c, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x14, 0x02, 0x02, 0x00, 0x15, 0x10, 0xbf, 0x6d, 0xb4, 0x09, 0xc8, 0x3d, 0x44, 0xa3, 0xa3, 0x6d, 0x21, 0x79, 0x7d, 0x2f, 0x73, 0xf9 };
        /// <summary>
        /// Cookie for iFentetor discovery protocol
        /// </summary>
        private static readonly byte[] FENTETOR_COOKIE = { 0x44, 0x49, 0x47, 0x49, 0x00, 0x01, 0x00, 0x06, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        /// <summary>
        /// Cookie for discovery protocol V1
        /// </summary>
        private static readonly byte[] DVKT_COOKIE = { 0x44, 0x56, 0x4b, 0x54, 0x00, 0x01, 0x00, 0x06, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        /// <summary>
        /// Close wait window delegate
        /// </summary>
        private delegate void CloseWaitWindowCallback();
        /// <summary>
        /// ShowRegisterResult delegate
        /// </summary>
        private delegate void showRegisterResultCallback(string code);
        /// <summary>
        /// Contains the number of seconds to wait for open socket after devices reply
        /// </summary>
        private const int SEARCH_TIMEOUT = 5;
        #endregion

        #region Methods
        /// <summary>
        /// Class constructor. Initialize components.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();            

            // The password list starts with one default entry, which is offered to the Restart and
            // NetConfig dialogs.
            pass_list = new PasswordList();
            pass_list.Add("dbps");
        }

        /// <summary>
        /// Event manager for MainWindow form shown. 
        /// Create a thread for device discovering and show wait window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Shown(object sender, EventArgs e)
        {
            //Start discovering thread
            ThreadStart start = new ThreadStart(Discover);
            Thread t1 = new Thread(start);
            t1.Start();

            //Show waiting dialog until all devices responds
            wait_window = new WaitDialog("Looking for devices connected to the LAN.", "Searching for devices");
            // ShowDialog blocks until Discover or registerDevice calls CloseWaitWindow. The list
            // is therefore filled only after the search has finished.
            wait_window.ShowDialog();

            //Add all devices in a list
            ListViewItem lvItem;
            foreach (Device d in devices)
            {
                // The values are in the same order as the column headers: IP, MAC, name, device,
                // device id. The Device is kept in Tag so the handlers below can get it back from
                // the selected row.
                lvItem = new ListViewItem(new string[5]{d.getIpAddr().ToString(),
                                                        d.getMac(),
                                                        d.getName(),
                                                        d.getHwName(),
                                                        d.getEdpDevid()}, -1);
                lvItem.Tag = d;
                lvDevList.Items.Add(lvItem);
            }
            lbDevFound.Text = "Devices found: " + devices.Count;
        }

        /// <summary>
        /// Event manager for close button click. 
        /// Close the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// Look for devices connected in lan
        /// </summary>
        private void Discover()
        {
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            IPEndPoint remoteEP = new IPEndPoint(IP_MULTICAST, PORT);
            //For all interfaces
            Socket[] sockets = new Socket[ipHostInfo.AddressList.Length];
            //Create a new state object for each interface
            StateObject[] state = new StateObject[ipHostInfo.AddressList.Length];

            for (int i = 0; i < sockets.Length; i++)
            {
                sockets[i] = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReceiveTimeout applies only to synchronous Receive calls. It has no effect on
                // the BeginReceive loop used here.
                sockets[i].ReceiveTimeout = 1000;
                
                try
                {
                    // Binds to each local host address on the discovery port. Any address that
                    // fails, such as an IPv6 entry on this InterNetwork socket or a port already
                    // in use, throws and is skipped by the empty catch. Its socket is still closed
                    // after the wait.
                    sockets[i].Bind(new IPEndPoint(ipHostInfo.AddressList[i], PORT));
                    state[i] = new StateObject();
                    state[i].workSocket = sockets[i];

                    //Start an asynchronous response receiver
                    sockets[i].BeginReceive(state[i].buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state[i]);

                    //Send multicast requests
                    sockets[i].SendTo(DVKT_COOKIE_V2, remoteEP);
                    sockets[i].SendTo(FENTETOR_COOKIE, remoteEP);
                    sockets[i].SendTo(DVKT_COOKIE, remoteEP);
                }
                catch
                {
                }
            }

            // Replies are collected for SEARCH_TIMEOUT seconds (5 s). Closing the sockets then
            // makes each pending BeginReceive complete. EndReceive throws in ReceiveCallback,
            // where the exception is caught, so the receive loop of every socket ends here.
            Thread.Sleep(SEARCH_TIMEOUT * 1000);            
            foreach (Socket s in sockets)
            {
                s.Close();
            }

            // Closing the wait window releases ShowDialog on the UI thread. That thread only then
            // reads the devices list.
            CloseWaitWindow();
        }

        /// <summary>
        /// Close wait window from any thread
        /// </summary>
        private void CloseWaitWindow()
        {
            if (wait_window != null)
            {
                if (wait_window.InvokeRequired)
                {
                    // Re-enters this method on the UI thread through the form's Invoke. The call
                    // is synchronous, so the worker waits until the dialog is closed.
                    CloseWaitWindowCallback d = new CloseWaitWindowCallback(CloseWaitWindow);
                    this.Invoke(d);
                }
                else
                {
                    // The flag is set before Close so that the close request from code is accepted
                    // by the dialog.
                    wait_window.setCanClose(true);
                    wait_window.Close();
                }
            }
        }
        
        /// <summary>
        /// Receive devices multicast responses and add all device in a list
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;
                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // The Device is built from the shared buffer before the next BeginReceive
                    // reuses and overwrites that buffer. A zero-length datagram is not parsed.
                    Device device = new Device(state.buffer);
                    //If the device is already on the list then no add it
                    bool found = false;
                    // A reply counts as a duplicate when either its MAC or its device id matches a
                    // listed device. Several interfaces and several request formats can make one
                    // device answer more than once.
                    foreach (Device d in devices)
                    {
                        if (d.getMac().Equals(device.getMac()))
                            found = true;
                        if (d.getEdpDevid().Equals(device.getEdpDevid()))
                            found = true;
                    }
                    //Add device to list
                    if (!found)
                        devices.Add(device);
                }
                //Continue receiving responses
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
            }
            catch { }
        }

        /// <summary>
        /// Event manager for refresh button click. 
        /// Clear the list and look for devices connected in lan again.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRefresh_Click(object sender, EventArgs e)
        {
            //Clear lists
            devices.Clear();
            //Discover devices
            //Start discovering thread
            ThreadStart start = new ThreadStart(Discover);
            // The list is cleared before the search thread starts, so the new result never mixes
            // with the old one.
            Thread t1 = new Thread(start);
            t1.Start();

            //Show waiting dialog until all devices respond
            wait_window = new WaitDialog("Looking for devices connected to the LAN.", "Searching for devices");
            wait_window.ShowDialog();

            //Add all devices in a list
            lvDevList.Items.Clear();
            ListViewItem lvItem;
            foreach (Device d in devices)
            {
                lvItem = new ListViewItem(new string[5]{d.getIpAddr().ToString(),
                                                        d.getMac(),
                                                        d.getName(),
                                                        d.getHwName(),
                                                        d.getEdpDevid()}, -1);
                lvItem.Tag = d;
                lvDevList.Items.Add(lvItem);
            }

            // Any previous selection is gone after the refresh, so the details panel is reset.
            lbDeviceName.Text = "No device selected";
            lbDeviceInfo.Text = "";
            lbDevFound.Text = "Devices found: " + devices.Count;
        }

        /// <summary>
        /// Event manager for list click.
        /// Show selected device information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvDevList_Click(object sender, EventArgs e)
        {
            // Click is raised on an item, so one row is selected. MultiSelect is off, so index 0
            // is the only selection.
            ListViewItem lvItem = ((ListView)sender).SelectedItems[0];
            Device device = (Device)lvItem.Tag;
            lbDeviceName.Text = device.getHwName();
            lbDeviceInfo.Text = "Configured (" + device.getDhcp() + ")" +
                                "\nIP Address: " + device.getIpAddr() +
                                "\nSubnet Mask: " + device.getSubMask() +
                                "\nDefault Gateway: " + device.getGateway() +
                                "\nSerial ports: " + device.getPortCnt() +
                                "\nFirmware: " + device.getFepRev();
            ttButtons.SetToolTip(btRegister, "Register to iFentetor " + device.getIpAddr());
            ttButtons.SetToolTip(btConfigure, "Configure network settings " + device.getIpAddr());
            ttButtons.SetToolTip(btRestart, "Restart device " + device.getIpAddr());
        }

        /// <summary>
        /// Event manager for restart button click. 
        /// Open password list window to restart selected device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRestart_Click(object sender, EventArgs e)
        {
            if (lvDevList.SelectedItems.Count > 0)
            {
                //Get the device from list
                ListViewItem lvItem = lvDevList.SelectedItems[0];
                Device device = (Device)lvItem.Tag;

                //Restart dialog
                NetConfigRestart restart = new NetConfigRestart(device, pass_list);
                DialogResult r = restart.ShowDialog();

                if (r == DialogResult.OK)
                {
                    // The password list is taken back on OK and on Cancel, so passwords entered in
                    // the dialog stay available to later dialogs.
                    pass_list = restart.pass_list;
                    //Clear lists and look for devices connected in lan again
                    btRefresh_Click(sender, e);
                }
                else if (r == DialogResult.Cancel)
                {
                    pass_list = restart.pass_list;
                }
            }
            else
            {
                MessageBox.Show("There is no device selected", "No device selected",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Event manager for configure button click. 
        /// Open password list window to configure selected device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btConfigure_Click(object sender, EventArgs e)
        {
            if (lvDevList.SelectedItems.Count > 0)
            {
                //Get the device from list
                ListViewItem lvItem = lvDevList.SelectedItems[0];
                Device device = (Device)lvItem.Tag;

                //Network configuration dialog
                NetConfig netconfig = new NetConfig(device, pass_list);
                DialogResult r = netconfig.ShowDialog();

                if (r == DialogResult.OK)
                {
                    // The list is refreshed because the new network settings can change the
                    // address the device answers from.
                    pass_list = netconfig.pass_list;
                    //Clear lists and look for devices connected in lan again
                    btRefresh_Click(sender, e);
                }
                else if (r == DialogResult.Cancel)
                {
                    pass_list = netconfig.pass_list;
                }
            }
            else
            {
                MessageBox.Show("There is no device selected", "No device selected",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Event manager for register button click. 
        /// Registers a device in an iFentetor account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRegister_Click(object sender, EventArgs e)
        {            
            //If any device is selected
            if (lvDevList.SelectedItems.Count > 0)
            {
                //Get the device from list
                ListViewItem lvItem = lvDevList.SelectedItems[0];
                Device device = (Device)lvItem.Tag;

                string devId = Util.getIdFromMac(device.getMac());

                string userId = "", iFentetorPass = "", iFentetorServer = "";

                string path = RegistryHelper.getIdigiPath();

                // A missing file, a short line or bad Base64 throws. The exception is swallowed,
                // so the fields keep their empty values.
                try
                {
                    FileStream fsIFentetor = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    StreamReader srIFentetor = new StreamReader(fsIFentetor);
                    string cadena = "";
                    // The account file is read line by line. The first line is "IP=" or "Server="
                    // followed by the server. The second line has a 5-character prefix before the
                    // user. The third line has a 9-character prefix before a Base64 password. For
                    // example, "Server=host" gives "host" after Remove(0, 7).
                    if ((cadena = srIFentetor.ReadLine()) != null)
                    {
                        if (cadena.StartsWith("IP="))
                        {
                            iFentetorServer = cadena.Remove(0, 3);
                        }
                        else if (cadena.StartsWith("Server="))
                        {
                            iFentetorServer = cadena.Remove(0, 7);
                        }

                        string user = srIFentetor.ReadLine();
                        string pass = srIFentetor.ReadLine();

                        userId = user.Remove(0, 5);
                        iFentetorPass = Util.Base64_Decode(pass.Remove(0, 9));
                    }
                    srIFentetor.Close();
                    fsIFentetor.Close();
                }
                catch { }
                
                // If any one of server, user or password is empty, the account dialog is shown
                // before registering.
                if (iFentetorServer == null || userId == null || iFentetorPass == null ||
                    iFentetorServer.Length == 0 || userId.Length == 0 || iFentetorPass.Length == 0)
                {
                    //Show configuration dialog to get account and server values
                    AccountConfig accountConfig = new AccountConfig();
                    accountConfig.ShowDialog();
                }

                // The wait window is made before the thread starts, so the thread closes this one.
                wait_window = new WaitDialog("Registering device...", "Progress information");
                //Start registering thread
                ThreadStart start = new ThreadStart(() => registerDevice(device));
                Thread t1 = new Thread(start);
                t1.Start();

                //Show waiting dialog until register request is done
                wait_window.ShowDialog();
            }
            else
            {
                MessageBox.Show("There is no device selected", "No device selected",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Inform the operation result
        /// </summary>
        /// <param name="code"></param>
        private void showRegisterResult(string code)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                showRegisterResultCallback d = new showRegisterResultCallback(showRegisterResult);                
                this.Invoke(d, new object[] { code });
            }
            else
            {
                // Runs on the UI thread, either called directly or marshalled through Invoke.
                Util.webRegister(code);
            }
        }

        /// <summary>
        /// Registers a device in an iFentetor account (thread)
        /// </summary>
        /// <param name="d"></param>
        private void registerDevice(Device d)
        {
            // The register request runs on this worker thread, so the UI thread stays in the wait
            // dialog's ShowDialog until CloseWaitWindow is called.
            string code = Util.sendRegister(d);
            //Close wait window
            CloseWaitWindow();
            //Show server result structure
            showRegisterResult(code);
        }

        /// <summary>
        /// Event manager for list up-down key. 
        /// Show selected device information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvDevList_KeyUp(object sender, KeyEventArgs e)
        {
            // The Up and Down arrow keys move the selection without a click.
            if ((e.KeyValue == (int)Keys.Up || e.KeyValue == (int)Keys.Down) && ((ListView)sender).SelectedItems.Count > 0)
            {
                ListViewItem lvItem = ((ListView)sender).SelectedItems[0];
                Device device = (Device)lvItem.Tag;
                lbDeviceName.Text = device.getHwName();
                lbDeviceInfo.Text = "Configured (" + device.getDhcp() + ")" +
                                    "\nIP Address: " + device.getIpAddr() +
                                    "\nSubnet Mask: " + device.getSubMask() +
                                    "\nDefault Gateway: " + device.getGateway() +
                                    "\nSerial ports: " + device.getPortCnt() +
                                    "\nFirmware: " + device.getFepRev();
                ttButtons.SetToolTip(btRegister, "Register to iFentetor " + device.getIpAddr());
                ttButtons.SetToolTip(btConfigure, "Configure network settings " + device.getIpAddr());
                ttButtons.SetToolTip(btRestart, "Restart device " + device.getIpAddr());
            }
        }

        /// <summary>
        /// Event manager for register manually link label click. 
        /// Show the registration dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void llManually_Click(object sender, EventArgs e)
        {
            Register register = new Register();
            register.ShowDialog();
        }
        #endregion
    }
}
