/*
 * Drives the Target Administrator add-in in two ways. It is loaded through AddInHost into a test
 * IDE to check its command, toolbar and menu entries. It is also opened as a TADialog to check how
 * remote configurations are validated, saved, renamed, deleted and made current. The constructor
 * gives each test a fresh install with no saved configuration and no current one in the registry.
 * Helpers reach the dialog's controls by name through Ui, type text, raise clicks, and read the
 * saved XML files and the registry back. A Modals block replies to the prompts and forms raised
 * inside it, and its Messages lists what was asked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using Target_Admin;
using VisualStudio;
using Xunit;

// The Target Administrator add-in (TA-1 to TA-9): Connect as examples/AddInHost loads it into the
// Visual Studio stand-in, and TADialog as Exec opens it.
public class TargetAdminTests
{
    /// <summary>
    /// The add-in's full command name, used both to look the command up in the IDE and in
    /// QueryStatus and Exec.
    /// </summary>
    const string Command = "Target_Admin.Connect.Target_Admin";
    /// <summary>
    /// Suffix added to the list entry of the current configuration.
    /// </summary>
    const string Current = "     - Current -";
    /// <summary>
    /// Folder where each configuration is saved as its name plus .xml.
    /// </summary>
    string configs;

    // A fresh install folder (JSKDir) holding the hardware lists, and no current configuration.
    public TargetAdminTests()
    {
        Machine.Init();
        string jsk = Machine.NewInstall();
        // xUnit builds a new instance for each test, so this runs before every test. Deleting the
        // key means no configuration is current, which is why the first save in a test becomes
        // current.
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Fentetor\VSAdd-ins", false);
        configs = Path.Combine(jsk, "Add-ins", "Remote_Configurations");
    }

    static TADialog Open()
    {
        TADialog dialog = new TADialog();
        // The dialog is shown and Ui.Pump is given 50 before returning, so its start-up work has
        // filled the list and fields before a test reads them.
        dialog.Show();
        Ui.Pump(50);
        return dialog;
    }

    static T C<T>(TADialog dialog, string name)
    {
        // Looks up a field of the dialog by name through Ui.Field, so tests can use controls by
        // the names the dialog gives them.
        return Ui.Field<T>(dialog, name);
    }

    static void Type(TADialog dialog, string box, string text)
    {
        C<TextBox>(dialog, box).Text = text;
    }

    static string[] Items(TADialog dialog)
    {
        // List entries as text, including the current marker where one is present.
        return C<ListBox>(dialog, "LBConfigs").Items.Cast<object>().Select(i => i.ToString()).ToArray();
    }

    // Selects a configuration as a click on the list does.
    static void Select(TADialog dialog, int index)
    {
        ListBox list = C<ListBox>(dialog, "LBConfigs");
        // The index is set before the click is raised so the click handler sees the new selection.
        list.SelectedIndex = index;
        Ui.Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
    }

    static void Save(TADialog dialog, string name, string ip)
    {
        // Fills the four fields a fresh configuration fails on and then applies. The FTP IP is not
        // typed; the saved files show it taking the Telnet IP.
        Type(dialog, "TBName", name);
        Type(dialog, "TBIP", ip);
        Type(dialog, "TBUpload", @"C:\Upload");
        Type(dialog, "TBDownload", @"C:\Download");
        Ui.Click(dialog, "BApply");
    }

    string Element(string name, string path)
    {
        XmlDocument doc = new XmlDocument();
        // Loads the file saved for a configuration and returns one element, such as General/IP,
        // under the Configuration root.
        doc.Load(Path.Combine(configs, name + ".xml"));
        return doc.SelectSingleNode("/Configuration/" + path).InnerText;
    }

    static string CurrentInRegistry()
    {
        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins");
        // Null when the key is absent, as it is right after the constructor.
        return key == null ? null : (string)key.GetValue("Configuration");
    }

    [Fact]
    public void LoadPutsTheCommandOnTheToolbarAndTheMenuAndUnloadRemovesTheButton()
    {
        Ide ide = new Ide();
        IDTExtensibility2 addIn = AddInHost.Load(ide, "Target_Admin");
        DTE dte = (DTE)ide.Proxy;
        CommandBars bars = (CommandBars)dte.CommandBars;

        // Loading registers the command, adds a visible toolbar with one button, and places a menu
        // popup right after Tools.
        Assert.Equal(Command, dte.Commands.Item(Command, -1).Name);
        CommandBar toolbar = bars["Fentetor Add-ins"];
        Assert.True(toolbar.Visible);
        Assert.Equal("Open Target Administrator", toolbar.Controls[1].Caption);
        CommandBarControls menu = bars["MenuBar"].Controls;
        Assert.Equal(menu["Tools"].Index + 1, menu["Fentetor Add-ins"].Index);
        Assert.Equal("Target Administrator", ((CommandBarPopup)menu["Fentetor Add-ins"]).CommandBar.Controls[1].Caption);

        Array custom = new object[0];
        // Disconnecting as the user removes the toolbar button but leaves the command registered.
        addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
        Assert.Equal(0, toolbar.Controls.Count);
        Assert.Equal(Command, dte.Commands.Item(Command, -1).Name);
    }

    [Fact]
    public void ASecondLoadReplacesTheCommandAndReusesTheMenuPopup()
    {
        Ide ide = new Ide();
        AddInHost.Load(ide, "Target_Admin");
        AddInHost.Load(ide, "Target_Admin");
        DTE dte = (DTE)ide.Proxy;
        CommandBars bars = (CommandBars)dte.CommandBars;

        // After a second load into the same IDE there is still one command and one popup on the
        // menu bar, and the popup's bar holds two controls.
        Assert.Equal(1, dte.Commands.Count);
        CommandBarControls menu = bars["MenuBar"].Controls;
        Assert.Single(Enumerable.Range(1, menu.Count), i => menu[i].Caption == "Fentetor Add-ins");
        Assert.Equal(2, bars["Fentetor_Addins_Popup"].Controls.Count);
    }

    [Fact]
    public void QueryStatusAnswersForItsCommandAndExecOpensTheDialog()
    {
        IDTCommandTarget target = (IDTCommandTarget)AddInHost.Load(new Ide(), "Target_Admin");
        vsCommandStatus status = vsCommandStatus.vsCommandStatusInvisible;
        object text = null;
        // Status is passed by ref and each call overwrites it. Only the add-in's own command with
        // no text wanted is Supported and Enabled. Asking for its name text, or asking about any
        // other command, gives Unsupported.
        target.QueryStatus(Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);
        target.QueryStatus("Other.Connect.Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, status);
        target.QueryStatus(Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedName, ref status, ref text);
        Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, status);

        object varIn = null, varOut = null;
        bool handled = false;
        string opened = null;
        using (Modals modals = new Modals())
        {
            // Act receives the form Exec opens, records its title and list entries, and closes it
            // so that Exec can return.
            modals.Act = form => { opened = form.Text + ": " + string.Join(", ", Items((TADialog)form)); form.Close(); return true; };
            target.Exec(Command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }
        Assert.True(handled);
        Assert.Equal("Target Administrator: New Configuration 1", opened);
        // Exec leaves handled false for a command that is not the add-in's.
        target.Exec("Other.Connect.Other", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        Assert.False(handled);
    }

    [Fact]
    public void TheDialogOffersANewConfigurationAndNewAddsAnother()
    {
        using (TADialog dialog = Open())
        {
            // With nothing saved, the dialog offers one unsaved entry; New adds the next number
            // and selects it.
            Assert.Equal(new[] { "New Configuration 1" }, Items(dialog));
            Assert.Equal("New Configuration 1", C<TextBox>(dialog, "TBName").Text);
            Ui.Click(dialog, "BNew");
            Assert.Equal(new[] { "New Configuration 1", "New Configuration 2" }, Items(dialog));
            Assert.Equal(1, C<ListBox>(dialog, "LBConfigs").SelectedIndex);
        }
    }

    [Fact]
    public void EveryFieldIsCheckedInTurn()
    {
        using (TADialog dialog = Open())
        {
            Action<string> expect = message =>
            {
                Assert.Equal(message, C<Label>(dialog, "TBErrors").Text);
                // The error flag must be set exactly when the label shows anything other than All
                // is OK.
                Assert.Equal(message != "All is OK.", dialog.error);
            };
            // Validation runs as fields change and reports only the first failing check, so each
            // step fixes one field and expects the next message. The order is: name, IP, Telnet
            // port, host when RBHost is checked, and Telnet login and password when CBLogin is
            // checked. After those come FTP port, FTP login and password, upload folder, download
            // folder, and the FTP IP last.
            expect("You must specify a valid IP for Telnet Configuration.");
            Type(dialog, "TBName", "");
            expect("You must specify a name for the remote configuration.");
            Type(dialog, "TBName", "Board");
            Type(dialog, "TBIP", "10.0.0.300");
            expect("The IP \"10.0.0.300\" is not a valid IP Address.");
            Type(dialog, "TBIP", "10.0.0.3");
            Type(dialog, "TBTelnetPort", "");
            expect("You must specify a valid Telnet Port for Telnet Configuration.");
            Type(dialog, "TBTelnetPort", "2x");
            expect("The Telnet Port \"2x\" is not a valid Port.");
            Type(dialog, "TBTelnetPort", "23");
            C<RadioButton>(dialog, "RBHost").Checked = true;
            expect("You must specify a Host Name.");
            Type(dialog, "TBHost", "board");
            C<RadioButton>(dialog, "RBIP").Checked = true;
            C<CheckBox>(dialog, "CBLogin").Checked = true;
            expect("You must specify a user name or login for Telnet authentication.");
            Type(dialog, "TBLogin", "root");
            expect("You must specify a password for Telnet authentication.");
            Type(dialog, "TBPass", "secret");
            Type(dialog, "TBFTPPort", "");
            expect("You must specify a valid FTP Port.");
            Type(dialog, "TBFTPPort", "p");
            expect("The FTP Port \"p\" is not a valid Port.");
            Type(dialog, "TBFTPPort", "21");
            C<CheckBox>(dialog, "CBFPLogin").Checked = true;
            expect("You must specify a user name or login for FTP authentication.");
            Type(dialog, "TBFTPLogin", "ftp");
            expect("You must specify a password for FTP authentication.");
            Type(dialog, "TBFTPPass", "secret");
            Type(dialog, "TBUpload", "");
            expect("You must specify a FTP Upload Folder.");
            // A relative path is refused, and so is an absolute folder that does not exist.
            Type(dialog, "TBUpload", "Upload");
            expect("FTP Upload Folder is not valid.");
            Type(dialog, "TBUpload", @"C:\Missing");
            expect("FTP Upload Folder is not valid.");
            Type(dialog, "TBUpload", @"C:\Upload");
            Type(dialog, "TBDownload", "");
            expect("You must specify a FTP Download Folder.");
            Type(dialog, "TBDownload", @"C:\Missing");
            expect("FTP Download Folder is not valid.");
            Type(dialog, "TBDownload", @"C:\Download");
            expect("All is OK.");
            // The FTP IP had taken the Telnet IP and is checked last. Clearing it fails, and so
            // does an address with only three parts.
            Type(dialog, "TBFTPIP", "");
            expect("You must specify a valid IP for FTP Configuration.");
            Type(dialog, "TBFTPIP", "1.2.3");
            expect("The IP \"1.2.3\" is not a valid IP Address.");
            Type(dialog, "TBFTPIP", "10.0.0.4");
            expect("All is OK.");
        }
    }

    [Fact]
    public void AddressesAndPortsFollowTheirRules()
    {
        using (TADialog dialog = Open())
        {
            // An IP needs exactly four numeric parts, each from 0 to 255. A port needs digits
            // only: 70000 passes, while a letter or empty text fails.
            Assert.True(dialog.IsValidIP("255.255.255.255"));
            Assert.True(dialog.IsValidIP("0.0.0.0"));
            Assert.False(dialog.IsValidIP("256.1.1.1"));
            Assert.False(dialog.IsValidIP("1.2.3.4.5"));
            Assert.False(dialog.IsValidIP("a.b.c.d"));
            Assert.True(dialog.ValidPort("70000"));
            Assert.False(dialog.ValidPort("21a"));
            Assert.False(dialog.ValidPort(""));
        }
    }

    [Fact]
    public void ApplySavesTheConfigurationAndSelectingItLoadsItBack()
    {
        using (TADialog dialog = Open())
        {
            // The saved file stores the module index as text along with the file names of the
            // chosen entries. For indexes 1, 3 and 2 those are imx51.xml, ccxmx51.xml and
            // ccxmx51_js.xml.
            C<ComboBox>(dialog, "CBBProcessor").SelectedIndex = 1;
            C<ComboBox>(dialog, "CBBModule").SelectedIndex = 3;
            C<ComboBox>(dialog, "CBBBase").SelectedIndex = 2;
            Save(dialog, "Board A", "10.0.0.5");
            // The first save becomes current because none was set, and its FTP IP equals the
            // Telnet IP without being typed.
            Assert.Equal(new[] { "Board A" + Current }, Items(dialog));
            Assert.Equal("10.0.0.5", Element("Board A", "General/IP"));
            Assert.Equal("10.0.0.5", Element("Board A", "FTP_Transfer/FTP_IP"));
            Assert.Equal(@"C:\Upload", Element("Board A", "FTP_Transfer/FTP_Upload"));
            Assert.Equal("3", Element("Board A", "Hardware/Module_Name"));
            Assert.Equal("imx51.xml", Element("Board A", "Hardware/CPU_File"));
            Assert.Equal("ccxmx51.xml", Element("Board A", "Hardware/Module_File"));
            Assert.Equal("ccxmx51_js.xml", Element("Board A", "Hardware/Board_File"));
            // A second Apply under the same name updates the same file.
            Type(dialog, "TBFTPIP", "10.0.0.6");
            Type(dialog, "TBFTPPort", "2121");
            Ui.Click(dialog, "BApply");
            Assert.Equal("10.0.0.6", Element("Board A", "FTP_Transfer/FTP_IP"));

            // New clears the fields, and selecting the saved entry brings its values back.
            Ui.Click(dialog, "BNew");
            Assert.Equal("", C<TextBox>(dialog, "TBIP").Text);
            Select(dialog, 0);
            Assert.Equal("10.0.0.5", C<TextBox>(dialog, "TBIP").Text);
            Assert.Equal("Board A", C<TextBox>(dialog, "TBName").Text);
        }
        // A new dialog lists what was saved and opens on the current configuration, showing its
        // settings.
        using (TADialog dialog = Open())
        {
            Assert.Equal(new[] { "Board A" + Current }, Items(dialog));
            Assert.Equal("10.0.0.5", C<TextBox>(dialog, "TBIP").Text);
            Assert.Equal(3, C<ComboBox>(dialog, "CBBModule").SelectedIndex);
            Assert.Equal("10.0.0.6", C<TextBox>(dialog, "TBFTPIP").Text);
            Assert.Equal(@"C:\Download", C<TextBox>(dialog, "TBDownload").Text);
        }
    }

    [Fact]
    public void RenamingKeepsTheCurrentMarkerAndReplacingAsksFirst()
    {
        using (TADialog dialog = Open())
        {
            Save(dialog, "A", "10.0.0.1");
            Ui.Click(dialog, "BNew");
            Save(dialog, "B", "10.0.0.2");
            Assert.Equal(new[] { "A" + Current, "B" }, Items(dialog));

            // Applying a new name to an existing entry renames it, A.xml is gone, and the current
            // marker moves with the entry.
            Select(dialog, 0);
            Type(dialog, "TBName", "A2");
            Ui.Click(dialog, "BApply");
            Assert.Equal(new[] { "A2" + Current, "B" }, Items(dialog));
            Assert.False(File.Exists(Path.Combine(configs, "A.xml")));

            // Giving B the name A2 asks before replacing. With No both entries stay; with Yes, B's
            // entry and file go and its settings are saved under A2, which stays current.
            Select(dialog, 1);
            Type(dialog, "TBName", "A2");
            using (Modals modals = new Modals("No"))
            {
                Ui.Click(dialog, "BApply");
                Assert.Equal(new[] { "Do you want to replace 'A2' configuration?" }, modals.Messages);
            }
            Assert.Equal(new[] { "A2" + Current, "B" }, Items(dialog));
            using (new Modals("Yes"))
                Ui.Click(dialog, "BApply");
            Assert.Equal(new[] { "A2" + Current }, Items(dialog));
            Assert.Equal("10.0.0.2", Element("A2", "General/IP"));
            Assert.False(File.Exists(Path.Combine(configs, "B.xml")));

            // A name no file can take leaves the saved one in place.
            Type(dialog, "TBName", "A2/B");
            // Apply throws for a name that cannot be a file name, and A2.xml still holds its last
            // saved IP.
            Assert.ThrowsAny<Exception>(() => Ui.Click(dialog, "BApply"));
            Assert.Equal("10.0.0.2", Element("A2", "General/IP"));
        }
    }

    [Fact]
    public void LeavingAnEditedConfigurationAsksToSaveIt()
    {
        using (TADialog dialog = Open())
        {
            Save(dialog, "A", "10.0.0.1");
            Ui.Click(dialog, "BNew");
            Save(dialog, "B", "10.0.0.2");
            Select(dialog, 0);
            // A is edited and then B is selected, which prompts to save A. With Cancel, A stays
            // selected and the edit stays in the box.
            Type(dialog, "TBIP", "10.0.0.9");
            using (Modals modals = new Modals("Cancel"))
            {
                Select(dialog, 1);
                Assert.Equal(new[] { "Remote configuration 'A' has unsaved changes, do you want to save them?" }, modals.Messages);
            }
            Assert.Equal(0, C<ListBox>(dialog, "LBConfigs").SelectedIndex);
            Assert.Equal("10.0.0.9", C<TextBox>(dialog, "TBIP").Text);

            using (new Modals("Yes"))
                Select(dialog, 1);
            Assert.Equal("10.0.0.9", Element("A", "General/IP"));
            Assert.Equal("10.0.0.2", Element("B", "General/IP"));
            Assert.Equal(new[] { "A" + Current, "B" }, Items(dialog));
            Assert.Equal("10.0.0.2", C<TextBox>(dialog, "TBIP").Text);
        }
    }

    [Fact]
    public void DeleteRemovesAConfigurationButNotTheCurrentOne()
    {
        using (TADialog dialog = Open())
        {
            Save(dialog, "A", "10.0.0.1");
            Ui.Click(dialog, "BNew");
            Save(dialog, "B", "10.0.0.2");
            Ui.Click(dialog, "BNew");
            Save(dialog, "C", "10.0.0.3");
            using (Modals modals = new Modals("Yes"))
            {
                // Delete asks for confirmation; with Yes the selected entry C and its file are
                // removed.
                Ui.Click(dialog, "BDelete");
                Assert.Equal(new[] { "Are you sure you want to remove selected configuration?" }, modals.Messages);
            }
            Assert.Equal(new[] { "A" + Current, "B" }, Items(dialog));
            Assert.False(File.Exists(Path.Combine(configs, "C.xml")));

            // The first entry goes: the one selected after it shows its own settings.
            Ui.Click(dialog, "BDefault");
            Select(dialog, 0);
            using (new Modals("Yes"))
                Ui.Click(dialog, "BDelete");
            Assert.Equal(new[] { "B" + Current }, Items(dialog));
            Assert.Equal("10.0.0.2", C<TextBox>(dialog, "TBIP").Text);

            using (Modals modals = new Modals())
            {
                // The current entry cannot be deleted: a message is shown instead and B.xml
                // remains.
                Ui.Click(dialog, "BDelete");
                Assert.Equal(new[] { "You must set another configuration as 'Current' in order to remove this one." }, modals.Messages);
            }
            Assert.True(File.Exists(Path.Combine(configs, "B.xml")));
        }
    }

    [Fact]
    public void SetAsCurrentStoresItInTheRegistryAndMovesTheMarker()
    {
        using (TADialog dialog = Open())
        {
            Save(dialog, "A", "10.0.0.1");
            // The first save becomes current and is stored by its file name.
            Assert.Equal("A.xml", CurrentInRegistry());
            Ui.Click(dialog, "BNew");
            using (Modals modals = new Modals())
            {
                // An unsaved new entry that fails validation cannot be made current; the first
                // validation message is shown instead.
                Ui.Click(dialog, "BDefault");
                Assert.Equal(new[] { "You must specify a valid IP for Telnet Configuration." }, modals.Messages);
            }
            Save(dialog, "B", "10.0.0.2");
            Ui.Click(dialog, "BDefault");
            Assert.Equal("B.xml", CurrentInRegistry());
            Assert.Equal(new[] { "A", "B" + Current }, Items(dialog));
            using (Modals modals = new Modals())
            {
                Ui.Click(dialog, "BDefault");
                // Setting the current entry as current again only shows a message.
                Assert.Equal(new[] { "This configuration is already the current one." }, modals.Messages);
            }
        }
        using (TADialog dialog = Open())
            Assert.Equal(new[] { "A", "B" + Current }, Items(dialog).OrderBy(i => i));
    }

    [Fact]
    public void TheHardwareTabListsTheBoardsWithTheirDescriptions()
    {
        using (TADialog dialog = Open())
        {
            ComboBox modules = C<ComboBox>(dialog, "CBBModule");
            // Five modules, three processors and four bases are offered, and choosing an entry
            // fills its description box.
            Assert.Equal(new[] { "ConnectCore 9C", "ConnectCore Wi-9C", "ConnectCore 9P 9360", "ConnectCore i.MX51", "ConnectCore i.MX53" },
                modules.Items.Cast<string>());
            Assert.Equal(3, C<ComboBox>(dialog, "CBBProcessor").Items.Count);
            Assert.Equal(4, C<ComboBox>(dialog, "CBBBase").Items.Count);
            modules.SelectedIndex = 4;
            Assert.Equal("i.MX53 module (CCXMX53)", C<TextBox>(dialog, "TBModuledesc").Text);
            C<ComboBox>(dialog, "CBBBase").SelectedIndex = 0;
            Assert.Equal("Development board of the ConnectCore 9C and Wi-9C modules", C<TextBox>(dialog, "TBBasedesc").Text);
        }
    }

    [Fact]
    public void BrowsePicksTheUploadAndDownloadFolders()
    {
        using (TADialog dialog = Open())
        {
            // The preset paths are what the folder dialogs return when Act presses OK, and the
            // text boxes take them.
            C<FolderBrowserDialog>(dialog, "folderBrowserDialog1").SelectedPath = @"C:\Upload";
            C<FolderBrowserDialog>(dialog, "folderBrowserDialog2").SelectedPath = @"C:\Download";
            using (Modals modals = new Modals())
            {
                modals.Act = form => { form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick(); return true; };
                Ui.Click(dialog, "BBrowseUpload");
                Ui.Click(dialog, "BBrowseDownload");
            }
            Assert.Equal(@"C:\Upload", C<TextBox>(dialog, "TBUpload").Text);
            Assert.Equal(@"C:\Download", C<TextBox>(dialog, "TBDownload").Text);
        }
    }
}
