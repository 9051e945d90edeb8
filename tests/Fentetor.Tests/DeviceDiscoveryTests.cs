/*
 * Runs the Device Discovery add-in's windows and its protocol rules against local Python scripts.
 * Each DeviceDiscoveryTests test gets a fresh Lan, which starts the devices script and the cloud
 * script on ports of its own, and a fresh install with no account file. Tests reach the forms
 * through their field names and raised events, and let a Modals handler act on each dialog the
 * add-in opens. They then check labels, dialog messages and the lines the scripts print.
 * DeviceProtocolTests calls Device and the internal Util class directly, building discovery
 * answers byte by byte and comparing requests and MD5 digests against ones built here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Device_Discovery;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using VisualStudio;
using Xunit;

// The LAN of one test: stubs/AddpDevice playing the devices of its devices.txt (lab-board, plain,
// password dbps; field-unit, challenge, password secret42) and stubs/DeviceCloud on http and https
// with the account dev / devpass. Multicast must stay on this machine: tests/run runs the tests in
// a network namespace of their own, and the LAN refuses to start anywhere else.
sealed class Lan : IDisposable
{
    /// <summary>
    /// Five folders up from the test binaries, where Start looks for the scripts under stubs.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
    /// <summary>
    /// Written once by the static constructor, then handed to the cloud script for its https port.
    /// </summary>
    static readonly string Cert = Path.Combine(Machine.Root, "cert.pem"), Key = Path.Combine(Machine.Root, "key.pem");
    /// <summary>
    /// Each Lan, and so each test, picks its own ports, so the server names the tests type change
    /// from test to test.
    /// </summary>
    public readonly int Http = FreePort(), Https = FreePort();
    readonly List<Process> stubs = new List<Process>();
    public readonly List<string> Log = new List<string>();

    /// <summary>
    /// Runs once, before the first Lan is made; an exception here fails every test that creates a
    /// Lan.
    /// </summary>
    static Lan()
    {
        // Only loopback may be up; any other live interface stops the type from initializing.
        if (NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.OperationalStatus == OperationalStatus.Up))
            throw new InvalidOperationException("The LAN tests run only in the network namespace of tests/run");
        // A subject of its own, so that no certificate trusted by an earlier run stands for its issuer.
        Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost/O=" + Path.GetFileName(Machine.Root) + " -addext subjectAltName=DNS:localhost -keyout " + Key + " -out " + Cert);
        // Adds the new certificate to the current user's trusted store, so https requests to the
        // cloud script can validate.
        Run("cert-sync", "--user " + Cert);
    }

    static void Run(string file, string args)
    {
        using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
        {
            // Output is drained before waiting so the tool cannot block on a full pipe; the exit
            // code is not read.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port, which is read back and released at once.
        // RegisteringTheSelectedDeviceAsksForAnAccountFirst uses such a released port as a server
        // where nothing listens.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Lan()
    {
        // Started first, so it is stubs[0], the process Unplug kills.
        Start("stubs/AddpDevice/addp_device.py");
        Start("stubs/DeviceCloud/device_cloud.py --user dev:devpass --http " + Http + " --https " + Https
            + " --cert " + Cert + " --key " + Key);
    }

    void Start(string script)
    {
        // python3 -u turns off output buffering, so each line reaches Log as soon as the script
        // prints it.
        Process stub = Process.Start(new ProcessStartInfo("python3", "-u " + Path.Combine(Repo, script))
            { UseShellExecute = false, RedirectStandardOutput = true });
        stubs.Add(stub);
        // The line count before this script starts; the wait below ends at the first new line,
        // which is taken as the script's sign that it is ready.
        int lines = Log.Count;
        // The handler runs on a worker thread, hence the lock; null Data marks the end of the
        // stream.
        stub.OutputDataReceived += (s, e) => { lock (Log) if (e.Data != null) Log.Add(e.Data); };
        stub.BeginOutputReadLine();
        // Polls every 20 ms for up to 10 seconds; a script that prints nothing just lets the test
        // go on.
        for (DateTime end = DateTime.Now.AddSeconds(10); Log.Count == lines && DateTime.Now < end; )
            System.Threading.Thread.Sleep(20);
    }

    // The devices stop answering.
    public void Unplug()
    {
        if (!stubs[0].HasExited)
            stubs[0].Kill();
        stubs[0].WaitForExit();
    }

    public void Dispose()
    {
        foreach (Process stub in stubs)
        {
            if (!stub.HasExited)
                stub.Kill();
            stub.WaitForExit();
        }
    }
}

// The Device Discovery add-in (DD-1 to DD-8): Connect as examples/AddInHost loads it, MainWindow and
// the dialogs it opens, on the stand-in devices and web service.
public class DeviceDiscoveryTests : IDisposable
{
    /// <summary>
    /// The add-in's ProgID and its command name joined by a dot, as CommandList.AddNamedCommand
    /// builds it.
    /// </summary>
    const string Command = "Device_Discovery.Connect.Device_Discovery";
    /// <summary>
    /// LabBoard is the plain device; FieldUnit is the one that sends a challenge.
    /// </summary>
    const string LabBoard = "00:40:9D:31:2A:10", FieldUnit = "00:40:9D:52:7C:04";
    readonly string account;
    readonly Lan lan = new Lan();

    // No saved account, in the account file the add-in reads.
    public DeviceDiscoveryTests()
    {
        Machine.NewInstall();
        // RegistryHelper.getIdigiPath gives the account file's path and is reached by reflection
        // through the add-in's assembly.
        account = (string)typeof(Device).Assembly.GetType("Device_Discovery.RegistryHelper").GetMethod("getIdigiPath").Invoke(null, null);
        // Lan is created by a field initializer, so both scripts are already running when the
        // install is reset here.
        File.Delete(account);
    }

    public void Dispose()
    {
        lan.Dispose();
    }

    /// <summary>
    /// Fetches a form's control through Ui.Field by its field name, so every name used below is the
    /// add-in's own field name.
    /// </summary>
    static T C<T>(object form, string name)
    {
        return Ui.Field<T>(form, name);
    }

    // Shows the window and waits for its first search to end.
    static MainWindow Open()
    {
        MainWindow window = new MainWindow();
        window.Show();
        Ui.Pump();
        return window;
    }

    static string[][] Rows(MainWindow window)
    {
        // One string array per row, in column order: IP address, MAC, name, model and device id.
        return C<ListView>(window, "lvDevList").Items.Cast<ListViewItem>()
            .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
    }

    static void Select(MainWindow window, string mac)
    {
        ListView list = C<ListView>(window, "lvDevList");
        // Clearing first leaves this device as the only selection; First throws when no row has
        // this MAC in its second column.
        list.SelectedItems.Clear();
        list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == mac).Selected = true;
        // Setting Selected raises no Click, so OnClick is raised by hand to run the list's click
        // handling.
        Ui.Raise(list, "OnClick", EventArgs.Empty);
    }

    static string Details(MainWindow window, string mac)
    {
        Select(window, mac);
        return C<Label>(window, "lbDeviceInfo").Text;
    }

    // Acts on each dialog by its type name, noting the names in opened.
    static Func<Form, bool> Dialogs(Dictionary<string, Func<Form, bool>> acts, List<string> opened = null)
    {
        return form =>
        {
            if (opened != null)
                opened.Add(form.GetType().Name);
            // A form with no entry answers true only if it is a WaitDialog, the same answer the
            // first test gives forms it leaves alone.
            return acts.ContainsKey(form.GetType().Name) ? acts[form.GetType().Name](form) : form is WaitDialog;
        };
    }

    static bool Password(Form window, string password)
    {
        C<TextBox>(window, "tbPassword").Text = password;
        C<Button>(window, "btOk").PerformClick();
        // Returns true when OK closed or hid the window; a rejected password leaves the window
        // open, and false is returned.
        return window.IsDisposed || !window.Visible;
    }

    static bool Ok(Form dialog)
    {
        // Raising OnClick runs the handler directly, whereas PerformClick does nothing for a
        // button that cannot be selected.
        Ui.Raise(C<Button>(dialog, "btOk"), "OnClick", EventArgs.Empty);
        return true;
    }

    [Fact]
    public void LoadPutsTheCommandOnTheToolbarAndTheMenuAndExecOpensTheDeviceList()
    {
        Ide ide = new Ide();
        // The model IDE starts with only its menu bar, so every other bar checked below was
        // created by the add-in.
        IDTExtensibility2 addIn = AddInHost.Load(ide, "Device_Discovery");
        DTE dte = (DTE)ide.Proxy;
        CommandBars bars = (CommandBars)dte.CommandBars;
        Assert.Equal(Command, dte.Commands.Item(Command, -1).Name);
        Assert.Equal("Device Discovery", bars["Fentetor Add-ins"].Controls[1].Caption);
        CommandBarControls menu = bars["MenuBar"].Controls;
        // Index is the 1-based position, so this puts the add-in's menu directly after Tools.
        Assert.Equal(menu["Tools"].Index + 1, menu["Fentetor Add-ins"].Index);
        Assert.Equal("Device Discovery", bars["Fentetor_Addins_Popup"].Controls[1].Caption);

        IDTCommandTarget target = (IDTCommandTarget)addIn;
        vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
        object text = null, varIn = null, varOut = null;
        target.QueryStatus(Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);
        bool handled = false;
        string found = null;
        using (Modals modals = new Modals())
        {
            modals.Act = form =>
            {
                Label label = form is MainWindow ? C<Label>(form, "lbDevFound") : null;
                // Forms other than MainWindow stay open, and so does the window while its label
                // still reads "Devices found:"; only a finished search is recorded and closed.
                if (label == null || label.Text == "Devices found:")
                    return form is WaitDialog;
                found = label.Text;
                form.Close();
                return true;
            };
            // The handler closes the window once the search ends, which lets Exec return.
            target.Exec(Command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }
        Assert.True(handled);
        Assert.Equal("Devices found: 2", found);

        Array custom = new object[0];
        // Passes an empty custom array; the add-in must take its button off its bar and leave the
        // Tools menu in place.
        addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
        Assert.Equal(0, bars["Fentetor Add-ins"].Controls.Count);
        Assert.Equal("Tools", menu["Tools"].Caption);
    }

    [Fact]
    public void TheSearchListsEachDeviceOnceAndShowsTheOneSelected()
    {
        using (MainWindow window = Open())
        {
            string[][] rows = Rows(window);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "192.168.1.21", LabBoard, "lab-board", "ConnectCore_9C", "00000000-00000000-00409DFF-FF312A10" },
                rows.Single(r => r[1] == LabBoard));
            Assert.Equal("Devices found: 2", C<Label>(window, "lbDevFound").Text);
            // The details follow the selection: for FieldUnit they show its DHCP state, addresses,
            // serial port count and firmware.
            Assert.Equal("Configured (DHCP)\nIP Address: 192.168.1.22\nSubnet Mask: 255.255.255.0\nDefault Gateway: 192.168.1.1"
                + "\nSerial ports: 2\nFirmware: 82000970_G", Details(window, FieldUnit));
            Assert.Equal("ConnectCore_Wi-9C", C<Label>(window, "lbDeviceName").Text);

            // Refresh searches again, still lists one row per device and drops the selection, so
            // the name label returns to its empty text.
            Ui.Click(window, "btRefresh");
            Assert.Equal(2, Rows(window).Length);
            Assert.Equal("No device selected", C<Label>(window, "lbDeviceName").Text);
        }
    }

    [Fact]
    public void ConfiguringAPlainDeviceTriesTheListThenOffersARestart()
    {
        using (MainWindow window = Open())
        using (Modals modals = new Modals())
        {
            List<string> opened = new List<string>();
            // NetConfig chooses automatic (DHCP) setup and the restart offer is accepted; every
            // dialog's type name goes into opened.
            modals.Act = Dialogs(new Dictionary<string, Func<Form, bool>>
            {
                { "NetConfig", f => { C<RadioButton>(f, "rbAutomatically").Checked = true; return Ok(f); } },
                { "NetConfigRestart", Ok },
            }, opened);
            Select(window, LabBoard);
            Ui.Click(window, "btConfigure");
            // No password window opens: the plain device accepted a password already in the
            // add-in's list.
            Assert.DoesNotContain("Password_window", opened);
            // The devices script logs each change it applied, so these lines prove that both
            // requests reached it.
            Assert.Contains("lab-board: DHCP done", lan.Log);
            Assert.Contains("lab-board: reboot done", lan.Log);
            Assert.StartsWith("Configured (DHCP)", Details(window, LabBoard));
        }
    }

    [Fact]
    public void ConfiguringAChallengeDeviceAsksForAPasswordNotInTheList()
    {
        using (MainWindow window = Open())
        using (Modals modals = new Modals())
        {
            // A variable, because the NetConfig handler reads it each time; the second round below
            // sets it to a new address.
            string ip = "192.168.1.40";
            List<string> opened = new List<string>();
            // The first password window gets a wrong password, which leaves one message behind, so
            // the next window gets the right one.
            modals.Act = Dialogs(new Dictionary<string, Func<Form, bool>>
            {
                { "NetConfig", f =>
                    {
                        C<RadioButton>(f, "rbManually").Checked = true;
                        C<TextBox>(f, "tbIpAddress").Text = ip;
                        return Ok(f);
                    } },
                { "Password_window", f => Password(f, modals.Messages.Count == 0 ? "wrong" : "secret42") },
                { "NetConfigRestart", Ok },
            }, opened);
            Select(window, FieldUnit);
            Ui.Click(window, "btConfigure");
            Assert.Equal(new[] { "Wrong password" }, modals.Messages);
            Assert.Contains("field-unit: static IP done", lan.Log);
            Assert.Contains("field-unit: reboot done", lan.Log);
            // After the restart, the details show the new static address.
            Assert.StartsWith("Configured (Static)\nIP Address: 192.168.1.40", Details(window, FieldUnit));

            // The listed password signs the challenge the device has just given.
            opened.Clear();
            ip = "192.168.1.41";
            Ui.Click(window, "btConfigure");
            Assert.DoesNotContain("Password_window", opened);
            Assert.StartsWith("Configured (Static)\nIP Address: 192.168.1.41", Details(window, FieldUnit));
        }
    }

    [Fact]
    public void AChallengeDeviceThatStopsAnsweringTakesNoPassword()
    {
        using (MainWindow configuring = Open())
        using (MainWindow restarting = Open())
        using (Modals modals = new Modals())
        {
            // The device stops answering while the password window is open.
            modals.Act = Dialogs(new Dictionary<string, Func<Form, bool>>
            {
                { "NetConfig", f => { C<RadioButton>(f, "rbAutomatically").Checked = true; return Ok(f); } },
                { "Password_window", f =>
                    {
                        // Killing the devices script before OK leaves the password check
                        // unanswered; btClose then dismisses the window.
                        lan.Unplug();
                        Password(f, "secret42");
                        C<Button>(f, "btClose").PerformClick();
                        return true;
                    } },
                { "NetConfigRestart", Ok },
            });
            // The restart in one window opens the first password window and the configuration in
            // the other opens the second; each ends in "Wrong password".
            Select(restarting, FieldUnit);
            Ui.Click(restarting, "btRestart");
            Select(configuring, FieldUnit);
            Ui.Click(configuring, "btConfigure");
            Assert.Equal(new[] { "Wrong password", "Wrong password" }, modals.Messages);
            Ui.Click(configuring, "btRestart");
            // With the devices gone, the list ends empty.
            Assert.Equal("Devices found: 0", C<Label>(configuring, "lbDevFound").Text);
            // No field-unit line at all: neither the restart nor the configuration reached the
            // device.
            Assert.DoesNotContain(lan.Log, line => line.StartsWith("field-unit:"));
        }
    }

    [Fact]
    public void RestartTriesTheListAndAsksForAnyOtherPassword()
    {
        using (MainWindow window = Open())
        using (Modals modals = new Modals())
        {
            List<string> opened = new List<string>();
            modals.Act = Dialogs(new Dictionary<string, Func<Form, bool>>
            {
                { "NetConfigRestart", Ok },
                { "Password_window", f => Password(f, "secret42") },
            }, opened);
            Ui.Click(window, "btRestart");
            Assert.Equal(new[] { "There is no device selected" }, modals.Messages);
            Select(window, LabBoard);
            Ui.Click(window, "btRestart");
            Assert.Contains("lab-board: reboot done", lan.Log);
            // The lab board takes a listed password, so no window opens; the field unit's password
            // is not yet listed, so its restart below opens one.
            Assert.DoesNotContain("Password_window", opened);
            Select(window, FieldUnit);
            Ui.Click(window, "btRestart");
            Assert.Contains("field-unit: reboot done", lan.Log);
            Assert.Contains("Password_window", opened);
        }
    }

    [Fact]
    public void RegisteringTheSelectedDeviceAsksForAnAccountFirst()
    {
        using (MainWindow window = Open())
        using (Modals modals = new Modals())
        {
            // With the account file deleted, Register opens AccountConfig first, and the handler
            // points it at the cloud script's https port.
            modals.Act = Dialogs(new Dictionary<string, Func<Form, bool>>
            {
                { "AccountConfig", f =>
                    {
                        C<ComboBox>(f, "cbHostName").Text = "localhost:" + lan.Https;
                        C<TextBox>(f, "tbUserName").Text = "dev";
                        C<TextBox>(f, "tbPassword").Text = "devpass";
                        return Ok(f);
                    } },
            });
            Select(window, LabBoard);
            Ui.Click(window, "btRegister");
            // Registration finishes after the click returns, so the test pumps until its message
            // arrives.
            Ui.PumpUntil(() => modals.Messages.Count == 1);
            // Registering the same device again makes the cloud script answer 400, which the
            // add-in reports as already registered.
            Ui.Click(window, "btRegister");
            Ui.PumpUntil(() => modals.Messages.Count == 2);
            Assert.Equal(new[] { "Device was successfully registered to iFentetor.",
                "Couldn't complete the operation.\nError 400: Specified device is already registered." }, modals.Messages);
            // The id sent is the one getIdFromMac builds from the lab board's MAC.
            Assert.Contains("registered 00000000-00000000-00409DFF-FF312A10 to dev", lan.Log);

            // Nothing listens on a port FreePort has released, so the request fails and gets the
            // generic error, like the "Connection refused" case in
            // EachRegistrationResultHasItsMessage.
            File.WriteAllLines(account, new[] { "Server=localhost:" + Lan.FreePort(), "User=dev", "Password=ZGV2cGFzcw==" });
            Ui.Click(window, "btRegister");
            Ui.PumpUntil(() => modals.Messages.Count == 3);
            Assert.Equal("There was an error trying to register the selected device. Check your settings and try again.", modals.Messages.Last());
        }
    }

    [Fact]
    public void TheAccountDialogChecksItsFieldsAndKeepsTheAccount()
    {
        using (AccountConfig config = new AccountConfig())
        {
            config.Show();
            Action<string> expect = error =>
            {
                Assert.Equal(error, C<Label>(config, "lbError").Text);
                Assert.Equal(error == "", C<Button>(config, "btOk").Enabled);
            };
            // Both fields start empty and the password error shows, so the password is checked
            // before the login.
            expect("iFentetor Account password must be specified.");
            C<TextBox>(config, "tbPassword").Text = "devpass";
            expect("iFentetor Account login must be specified.");
            C<TextBox>(config, "tbUserName").Text = "dev";
            expect("");
            // The host box starts filled, so its error appears only once it is cleared.
            C<ComboBox>(config, "cbHostName").Text = "";
            expect("iFentetor Server Host Name must be specified.");
            // In IP-address mode the IP box is checked instead of the host name.
            C<RadioButton>(config, "rbIpAddress").Checked = true;
            expect("iFentetor Server IP Address must be specified.");
            C<TextBox>(config, "tbIpAddress").Text = "127.0.0.256";
            expect("The IP 127.0.0.256 is not a correct IP.");
            C<TextBox>(config, "tbIpAddress").Text = "127.0.0.1";
            expect("");
            Ok(config);
        }
        // OK writes the file as IP, User and Password lines, with no Server line in IP mode; the
        // password is saved in the form a new dialog reads back as devpass.
        Assert.Equal(new[] { "IP=127.0.0.1", "User=dev", "Password=ZGV2cGFzcw==" }, File.ReadAllLines(account));
        using (AccountConfig config = new AccountConfig())
        {
            Assert.True(C<RadioButton>(config, "rbIpAddress").Checked);
            Assert.Equal("127.0.0.1", C<TextBox>(config, "tbIpAddress").Text);
            Assert.Equal("devpass", C<TextBox>(config, "tbPassword").Text);
        }
    }

    /// <summary>
    /// Each call has a Modals of its own, so Single checks that this one attempt produced exactly
    /// one message.
    /// </summary>
    static string RegisterManually(Register register, string choice, string box, string value)
    {
        using (Modals modals = new Modals())
        {
            C<RadioButton>(register, choice).Checked = true;
            C<TextBox>(register, box).Text = value;
            Ui.Click(register, "btRegister");
            Ui.PumpUntil(() => modals.Messages.Count > 0);
            return modals.Messages.Single();
        }
    }

    [Fact]
    public void RegisteringManuallyTakesAMacAnImeiOrAnIdOverHttps()
    {
        using (Register register = new Register())
        {
            register.Show();
            // No account file exists yet, and the attempt fails with the generic error.
            Assert.Equal("There was an error trying to register the selected device. Check your settings and try again.",
                RegisterManually(register, "rbMac", "tbMac", "00:40:9d:00:00:01"));
        }
        // An account on the https port, in the file's Server, User, Password form.
        File.WriteAllLines(account, new[] { "Server=localhost:" + lan.Https, "User=dev", "Password=ZGV2cGFzcw==" });
        const string Registered = "Device was successfully registered to iFentetor.";
        using (Register register = new Register())
        {
            register.Show();
            C<RadioButton>(register, "rbCurrentAccount").Checked = true;
            Assert.Equal(Registered, RegisterManually(register, "rbMac", "tbMac", "00:40:9d:00:00:01"));
            Assert.Equal(Registered, RegisterManually(register, "rbImei", "tbImei", "490154203237518"));
            // getIdFromImei makes this same id from the IMEI registered just before, so the cloud
            // script reports it as already registered.
            Assert.Equal("Couldn't complete the operation.\nError 400: Specified device is already registered.",
                RegisterManually(register, "rbId", "tbId", "00000000-00000000-04901542-03237518"));
            Assert.Contains("registered 00000000-00000000-00409DFF-FF000001 to dev", lan.Log);

            C<RadioButton>(register, "rbCustomAccount").Checked = true;
            C<TextBox>(register, "tbServer").Text = "localhost:" + lan.Https;
            C<TextBox>(register, "tbUser").Text = "dev";
            C<TextBox>(register, "tbPassword").Text = "other";
            // A wrong password on a custom account gets 401 from the cloud script.
            Assert.Equal("There was an error trying to register the selected device:\nError 401 - Unauthorized",
                RegisterManually(register, "rbId", "tbId", "00000000-00000000-00000000-00000002"));
        }
    }

    [Fact]
    public void TheRegisterDialogChecksItsInput()
    {
        File.WriteAllLines(account, new[] { "Server=localhost", "User=dev", "Password=ZGV2cGFzcw==" });
        using (Register register = new Register())
        {
            register.Show();
            Action<string, string, string, string> expect = (choice, box, value, error) =>
            {
                C<RadioButton>(register, choice).Checked = true;
                C<TextBox>(register, box).Text = value;
                Assert.Equal(error, C<Label>(register, "lbError").Text);
                // btRegister is enabled exactly when the label shows the dialog's introduction
                // rather than an error.
                Assert.Equal(error.StartsWith("This dialog"), C<Button>(register, "btRegister").Enabled);
            };
            // Five groups are refused, as is a non-hex digit in the next check; six hex pairs
            // pass.
            expect("rbMac", "tbMac", "00:40:9D:00:00", "Invalid MAC format. MAC Format:\nXX:XX:XX:XX:XX:XX");
            expect("rbMac", "tbMac", "00:40:9D:00:00:0G", "Invalid MAC format. MAC Format:\nXX:XX:XX:XX:XX:XX");
            expect("rbMac", "tbMac", "00:40:9D:00:00:01", "This dialog allows the devices registration to iFentetor");
            // Fourteen digits, one short of an IMEI.
            expect("rbImei", "tbImei", "49015420323751", "Invalid IMEI format. IMEI Format:\nNNNNNNNNNNNNNNN (15 digits)");
            expect("rbId", "tbId", "00000000-00000000-0000000", "Invalid ID format. ID Format:\nXXXXXXXX-XXXXXXXX-XXXXXXXX-XXXXXXXX");
            C<RadioButton>(register, "rbCustomAccount").Checked = true;
            C<TextBox>(register, "tbServer").Text = "";
            // A custom account adds checks for server, login and password, each shown when its
            // field is emptied in turn.
            expect("rbMac", "tbMac", "00:40:9D:00:00:01", "iFentetor server must be specified");
            C<TextBox>(register, "tbServer").Text = "localhost";
            C<TextBox>(register, "tbUser").Text = "";
            Assert.Equal("iFentetor login must be specified", C<Label>(register, "lbError").Text);
            C<TextBox>(register, "tbUser").Text = "dev";
            C<TextBox>(register, "tbPassword").Text = "";
            Assert.Equal("iFentetor password must be specified", C<Label>(register, "lbError").Text);
        }
    }

    [Fact]
    public void CreatingAnAccountOpensTheBrowserOnTheAccountPage()
    {
        using (Register register = new Register())
        using (Modals modals = new Modals())
        {
            register.Show();
            string opened = null;
            modals.Act = form =>
            {
                opened = form.GetType().Name + ": " + C<Label>(form, "lbHeader").Text;
                form.Close();
                return true;
            };
            Ui.Raise(C<LinkLabel>(register, "llCreateAccount"), "OnClick", EventArgs.Empty);
            Assert.Equal("Browser: You can create a new iFentetor Account from this webpage.", opened);
        }
    }
}

// The rules under the jobs: Device's options, the request messages and digests, the device ids
// and the registration results.
public class DeviceProtocolTests
{
    static readonly Type Util = typeof(Device).Assembly.GetType("Device_Discovery.Util");

    static T Call<T>(string name, params object[] args)
    {
        // Picks the method by name and argument count; Single throws if two overloads share a
        // count, and an exception inside the call arrives wrapped in TargetInvocationException.
        MethodInfo method = Util.GetMethods().Single(m => m.Name == name && m.GetParameters().Length == args.Length);
        return (T)method.Invoke(null, args);
    }

    static readonly byte[] Mac = { 0x00, 0x40, 0x9D, 0x31, 0x2A, 0x10 };
    static readonly byte[] Challenge = { 1, 2, 3, 4, 5, 6, 7, 8 };

    // A discovery answer: header, then options of a code, a length and the value.
    static Device Answer(params byte[][] options)
    {
        byte[] body = options.SelectMany(o => o).ToArray();
        // Builds an 8-byte header: the cookie, a type of 2, then the body length in the low byte
        // only, so a body must stay under 256 bytes.
        return new Device(Encoding.ASCII.GetBytes("DVKT").Concat(new byte[] { 0, 2, 0, (byte)body.Length }).Concat(body).ToArray());
    }

    static byte[] Option(byte code, params byte[] value)
    {
        // Code, one length byte, then the value; a value over 255 bytes would have its length
        // truncated.
        return new[] { code, (byte)value.Length }.Concat(value).ToArray();
    }

    static Device ChallengeDevice()
    {
        // MAC, option 20 with two bytes, option 21 with 16 zero bytes and option 23 carrying the
        // challenge; the signed request below echoes 20 and 21.
        return Answer(Option(1, Mac), Option(20, 2, 0), Option(21, new byte[16]), Option(23, Challenge));
    }

    [Fact]
    public void ADeviceReadsItsOptionsAndLeavesMissingOnesEmpty()
    {
        // Option 16 gives the DHCP text, 18 the port count and 26 the 16-byte id, printed as four
        // upper-case hex groups; options 9 and 23 are absent, so their getters read empty.
        Device device = Answer(Option(1, Mac), Option(2, 192, 168, 1, 21), Option(4, Encoding.ASCII.GetBytes("lab")),
            Option(16, 1), Option(18, 4), Option(26, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray()));
        Assert.Equal("00:40:9D:31:2A:10", device.getMac());
        Assert.Equal("192.168.1.21", device.getIpAddr().ToString());
        Assert.Equal("lab", device.getName());
        Assert.Equal("DHCP", device.getDhcp());
        Assert.Equal(4, device.getPortCnt());
        Assert.Equal("01020304-05060708-090A0B0C-0D0E0F10", device.getEdpDevid());
        Assert.Equal("", device.getFepRev());
        Assert.Equal("", device.getMsg());
        Assert.Empty(device.getChallenge());

        // Option 16 set to 0 reads Static, and an answer with no option 16 at all reads as empty.
        Device bare = Answer(Option(16, 0));
        Assert.Equal("Static", bare.getDhcp());
        Assert.Equal(0, bare.getPortCnt());
        Assert.Equal("", bare.getEdpDevid());
        Assert.Equal("", Answer().getDhcp());
    }

    [Fact]
    public void ADeviceReadsNoFurtherThanItsLengthByte()
    {
        // The length byte says 8, so the body ends after the name option's two header bytes and
        // six of its ten letters. The name is cut to "field-", and option 9, past the end, is
        // never read.
        byte[] data = Encoding.ASCII.GetBytes("DVKT").Concat(new byte[] { 0, 2, 0, 8 })
            .Concat(Option(4, Encoding.ASCII.GetBytes("field-unit"))).Concat(Option(9, 1, 2)).ToArray();
        Device device = new Device(data);
        Assert.Equal("field-", device.getName());
        Assert.Equal("", device.getMsg());
    }

    [Fact]
    public void RequestsCarryTheCookieTheMacAndTheirLength()
    {
        Device plain = Answer(Option(1, Mac));
        byte[] header = Encoding.ASCII.GetBytes("DVKT");
        // Type 5 with length 7 holds six MAC bytes and a zero password-length byte; with dbps the
        // length is 6 + 1 + 4 = 11.
        Assert.Equal(header.Concat(new byte[] { 0, 5, 0, 7 }).Concat(Mac).Concat(new byte[] { 0 }),
            Call<byte[]>("getRebootMsg", plain));
        Assert.Equal(header.Concat(new byte[] { 0, 5, 0, 11 }).Concat(Mac).Concat(new byte[] { 4 }).Concat(Encoding.ASCII.GetBytes("dbps")),
            Call<byte[]>("getRebootMsg", plain, Encoding.ASCII.GetBytes("dbps"), false));
        // Type 7 puts the flag passed in before the MAC, so the length is 1 + 6 + 1 = 8.
        Assert.Equal(header.Concat(new byte[] { 0, 7, 0, 8, 1 }).Concat(Mac).Concat(new byte[] { 0 }),
            Call<byte[]>("getDhcpMsg", plain, 1));
        // Type 3 puts the three 4-byte addresses before the MAC, so the length is 12 + 6 + 1 + 4 =
        // 23.
        Assert.Equal(header.Concat(new byte[] { 0, 3, 0, 23, 10, 0, 0, 9, 255, 255, 255, 0, 10, 0, 0, 1 }).Concat(Mac)
                .Concat(new byte[] { 4 }).Concat(Encoding.ASCII.GetBytes("dbps")),
            Call<byte[]>("getStaticMsg", plain, "10.0.0.9", "255.255.255.0", "10.0.0.1", Encoding.ASCII.GetBytes("dbps"), false));

        // Signed with a 16-byte digest, byte 7 still counts everything after the header. After the
        // flag, MAC, length byte and digest come option 20 with its value and then option 21's
        // header.
        byte[] signed = Call<byte[]>("getDhcpMsg", ChallengeDevice(), 1, new byte[16], true);
        Assert.Equal(signed.Length - 8, signed[7]);
        Assert.Equal(new byte[] { 0x14, 2, 2, 0, 0x15, 16 }, signed.Skip(8 + 1 + 6 + 1 + 16).Take(6));
        Assert.Equal(Mac, Call<byte[]>("getDvktV2Cookie", plain).Skip(8).Take(6));
    }

    static byte[] Md5(params byte[][] parts)
    {
        using (MD5 md5 = MD5.Create())
            return md5.ComputeHash(parts.SelectMany(p => p).ToArray());
    }

    [Fact]
    public void DigestsSignTheChallengeThePasswordTheOperationAndTheMac()
    {
        Device device = ChallengeDevice();
        byte[] password = Encoding.ASCII.GetBytes("secret42");
        // The digest covers the challenge, the password, 0 and the type, the request's own bytes,
        // the MAC and a final 0x10. For DHCP the extra byte is the flag 1; for static it is the 12
        // address bytes.
        Assert.Equal(Md5(Challenge, password, new byte[] { 0, 5 }, Mac, new byte[] { 0x10 }),
            Call<byte[]>("MD5Encrypt", "secret42", device, 5));
        Assert.Equal(Md5(Challenge, password, new byte[] { 0, 7, 1 }, Mac, new byte[] { 0x10 }),
            Call<byte[]>("MD5Encrypt", "secret42", device, 7));
        Assert.Equal(Md5(Challenge, password, new byte[] { 0, 3, 10, 0, 0, 9, 255, 255, 255, 0, 10, 0, 0, 1 }, Mac, new byte[] { 0x10 }),
            Call<byte[]>("MD5Encrypt", "secret42", device, 3, "10.0.0.9", "255.255.255.0", "10.0.0.1"));
    }

    [Fact]
    public void DeviceIdsComeFromTheMacOrTheImei()
    {
        // The last two groups hold 00 40 9D, then FF FF, then 31 2A 10, in upper case; the first
        // two groups are zero.
        Assert.Equal("00000000-00000000-00409DFF-FF312A10", Call<string>("getIdFromMac", "00:40:9d:31:2a:10"));
        string id = Call<string>("getIdFromImei", "490154203237518");
        // The 15 digits get a leading 0 and are split 8 and 8, giving 04901542-03237518.
        Assert.Equal("00000000-00000000-04901542-03237518", id);
        Assert.True(Call<bool>("isID", id));
    }

    [Fact]
    public void EachRegistrationResultHasItsMessage()
    {
        // A body with a location counts as success; other texts are matched by their 400, 401 or
        // 404, and anything else gets the generic message that Modals collects.
        string[] results = { "<result><location>DeviceCore/1</location></result>", "The remote server returned an error: (400) Bad Request.",
            "(401) Unauthorized", "(404) Not Found", "Connection refused" };
        using (Modals modals = new Modals())
        {
            foreach (string result in results)
                Call<object>("webRegister", result);
            Assert.Equal(new[] {
                "Device was successfully registered to iFentetor.",
                "Couldn't complete the operation.\nError 400: Specified device is already registered.",
                "There was an error trying to register the selected device:\nError 401 - Unauthorized",
                "There was an error trying to register the selected device:\nError 404 - Not Found",
                "There was an error trying to register the selected device. Check your settings and try again." }, modals.Messages);
        }
    }
}
