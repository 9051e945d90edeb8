using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Level = Fentetor.Drivers.GPIO.IoValue;

// This test run's machine: a registry folder (MONO_REGISTRY_PATH), the board stand-in's pin state
// file (BOARD_STATE) and a working folder standing for the Windows drive: Mono maps no drive
// letters, and a relative name keeps its backslashes, so C:\, C:\Upload and C:\Download are folders
// of that name.
public static class Machine
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "fentetor-tests-" + Guid.NewGuid().ToString("N"));

    static Machine()
    {
        Directory.CreateDirectory(Path.Combine(Root, "work"));
        Environment.CurrentDirectory = Path.Combine(Root, "work");
        foreach (string folder in new[] { @"C:\", @"C:\Upload", @"C:\Download" })
            Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        Environment.SetEnvironmentVariable("BOARD_STATE", Path.Combine(Root, "board-state"));
    }

    public static void Init()
    {
    }

    // A fresh install folder (the JumpStart Kit's JSKDir in the registry) with the hardware lists.
    public static string NewInstall()
    {
        string jsk = Path.Combine(Root, "jsk-" + Guid.NewGuid().ToString("N"));
        string devices = Path.Combine(jsk, "Resources", "Devices");
        Directory.CreateDirectory(devices);
        foreach (string list in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Devices")))
            File.Copy(list, Path.Combine(devices, Path.GetFileName(list)));
        Microsoft.Win32.Registry.LocalMachine
            .CreateSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0")
            .SetValue("JSKDir", jsk);
        return jsk;
    }
}

// The stubs/coredll board's pin state file.
public static class Board
{
    // Sets the level seen on an input pin, as a board button would.
    public static void Press(uint pin, Level level)
    {
        Machine.Init();
        File.AppendAllText(Path.Combine(Machine.Root, "board-state"), pin + " " + (int)level + "\n");
    }

    public static string Text()
    {
        Machine.Init();
        string state = Path.Combine(Machine.Root, "board-state");
        return File.Exists(state) ? File.ReadAllText(state) : "";
    }
}

// Working a window as a person would.
public static class Ui
{
    public static void Pump(int milliseconds = 150)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(5))
            Application.DoEvents();
    }

    // Pumps until done says so, ten seconds at most.
    public static void PumpUntil(Func<bool> done)
    {
        for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; )
            Pump(20);
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    // Raises a control's event through its On... method (OnClick, OnMouseDown ...).
    public static void Raise(Control control, string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        Pump(20);
    }

    public static void Click(object form, string button)
    {
        Raise(Field<Control>(form, button), "OnClick", EventArgs.Empty);
    }
}

// Answers the modal windows that open while it lives: a message box with the next button caption
// of the answers given (OK when none is left); any other modal window is handed to Act at each tick
// until Act returns true.
public sealed class Modals : IDisposable
{
    readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
    readonly Queue<string> answers;
    readonly HashSet<Form> seen = new HashSet<Form>();
    public readonly List<string> Messages = new List<string>();
    public Func<Form, bool> Act = form => { form.Close(); return true; };

    public Modals(params string[] answers)
    {
        this.answers = new Queue<string>(answers);
        timer.Tick += Answer;
        timer.Start();
    }

    void Answer(object sender, EventArgs e)
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !seen.Contains(f)).ToList())
        {
            seen.Add(form);
            if (form.GetType().Name == "MessageBoxForm")
            {
                Messages.Add(Ui.Field<string>(form, "msgbox_text"));
                string answer = answers.Count > 0 ? answers.Dequeue() : "OK";
                form.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick();
            }
            else
                // Acts from the window's own queue, not from this timer, which does not tick
                // again while a handler of its runs a nested modal window.
                form.BeginInvoke((Action)(() => { if (!Act(form)) seen.Remove(form); }));
        }
    }

    public void Dispose()
    {
        timer.Dispose();
    }
}
