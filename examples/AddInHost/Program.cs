using System;
using System.Reflection;
using EnvDTE;
using Extensibility;
using VisualStudio;

// Loads the add-in named on the command line (Target_Admin or Device_Discovery) into the stand-in
// IDE as Visual Studio would, and runs its command once.
public static class AddInHost
{
    /// <summary>
    /// Creates the add-in's Connect and connects it to the IDE after start-up.
    /// </summary>
    public static IDTExtensibility2 Load(Ide ide, string name)
    {
        IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(Assembly.Load(name).GetType(name + ".Connect"));
        Array custom = new object[0];
        addIn.OnConnection(ide.Proxy, ext_ConnectMode.ext_cm_AfterStartup, new LoadedAddIn(name + ".Connect").Proxy, ref custom);
        return addIn;
    }

    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: AddInHost.exe Target_Admin|Device_Discovery");
            return 2;
        }
        string name = args[0];
        Ide ide = new Ide();
        IDTExtensibility2 addIn = Load(ide, name);
        Console.Write(ide.Describe());

        IDTCommandTarget target = (IDTCommandTarget)addIn;
        string command = name + ".Connect." + name;
        vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
        object text = null;
        target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        Console.WriteLine("QueryStatus " + command + ": " + status);

        object varIn = null, varOut = null;
        bool handled = false;
        target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        Console.WriteLine("Exec " + command + ": handled " + handled);

        Array custom = new object[0];
        addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        Console.WriteLine("After OnDisconnection:");
        Console.Write(ide.Describe());
        return 0;
    }
}
