// Stand-in for Visual Studio's automation model (DTE, AddIn, Commands, CommandBars), which cannot
// be had here. Each object of the model is a plain class below, and a RealProxy hands it to the
// add-in as the EnvDTE / CommandBars interfaces it plays: a call of an interface member runs the
// model's member of the same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
    /// <summary>
    /// The transparent proxy of a model object: it casts to every interface the object plays.
    /// </summary>
    class ModelProxy : RealProxy, IRemotingTypeInfo
    {
        internal readonly ModelObject target;

        public ModelProxy(ModelObject target) : base(target.Plays[0])
        {
            this.target = target;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type type, object o)
        {
            return target.Plays.Any(t => type.IsAssignableFrom(t));
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            if (call.MethodName == "GetType")
                return new ReturnMessage(target.Plays[0], null, 0, call.LogicalCallContext, call);
            MethodInfo method = target.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == call.ArgCount);
            // A member the model lacks fails with NotImplementedException, where Visual Studio
            // would carry the call out.
            if (method == null)
                return new ReturnMessage(new NotImplementedException(call.MethodName + " is not in the stand-in"), call);
            object[] args = call.Args.Select(ModelObject.Unwrap).ToArray();
            try
            {
                object result = method.Invoke(target, args);
                return new ReturnMessage(ModelObject.Wrap(result), call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }

    /// <summary>
    /// An object of the model, with the interfaces it plays.
    /// </summary>
    public abstract class ModelObject
    {
        object proxy;

        internal abstract Type[] Plays { get; }

        /// <summary>The object as the add-in sees it.</summary>
        public object Proxy
        {
            get { return proxy ?? (proxy = new ModelProxy(this).GetTransparentProxy()); }
        }

        internal static object Wrap(object value)
        {
            ModelObject model = value as ModelObject;
            return model != null ? model.Proxy : value;
        }

        internal static object Unwrap(object value)
        {
            if (value == Type.Missing)
                return null;
            ModelProxy proxy = value != null && RemotingServices.IsTransparentProxy(value)
                ? RemotingServices.GetRealProxy(value) as ModelProxy : null;
            return proxy != null ? proxy.target : value;
        }
    }

    /// <summary>
    /// The IDE: it starts with a MenuBar holding File, Edit, View, Tools, Window and Help popups;
    /// the Tools popup's bar is the bar named "Tools".
    /// </summary>
    public class Ide : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(EnvDTE80.DTE2), typeof(DTE), typeof(_DTE) }; } }

        public readonly Bars Bars;
        public readonly CommandList CommandList = new CommandList();

        /// <summary>
        /// Visual Studio opens with many more bars and menus; this model starts with the menu bar
        /// and these six popups only.
        /// </summary>
        public Ide()
        {
            Bars = new Bars();
            Bar menu = Bars.Add("MenuBar", MsoBarPosition.msoBarMenuBar, true, false);
            menu.Visible = true;
            foreach (string caption in new[] { "File", "Edit", "View", "Tools", "Window", "Help" })
            {
                Control popup = menu.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, false);
                popup.Caption = caption;
                popup.CommandBar.Name = caption;
            }
        }

        /// <summary>
        /// Always 1033 here, whereas Visual Studio reports the locale of the running IDE.
        /// </summary>
        public int LocaleID { get { return 1033; } }
        public object CommandBars { get { return Bars.Proxy; } }
        public Commands Commands { get { return (Commands)CommandList.Proxy; } }

        /// <summary>The bars and their controls, a line each.</summary>
        public string Describe()
        {
            StringBuilder text = new StringBuilder();
            foreach (Bar bar in Bars.All)
            {
                text.AppendLine("bar \"" + bar.Name + "\"" + (bar.Visible ? "" : " (hidden)"));
                foreach (Control control in bar.Controls.List)
                    text.AppendLine("  " + control.Index + ": " + (control.CommandBar != null ? "popup" : "button") + " \"" + control.Caption + "\"");
            }
            return text.ToString();
        }
    }

    /// <summary>An add-in as the IDE loaded it.</summary>
    public class LoadedAddIn : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(AddIn) }; } }

        public LoadedAddIn(string progID)
        {
            ProgID = progID;
        }

        public string ProgID { get; private set; }
    }

    /// <summary>The IDE's named commands: an add-in's command is named ProgID.name.</summary>
    public class CommandList : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(Commands) }; } }

        internal readonly List<NamedCommand> List = new List<NamedCommand>();

        public int Count { get { return List.Count; } }

        public NamedCommand AddNamedCommand(object AddInInstance, string Name, string ButtonText, string Tooltip,
            bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
        {
            string full = ((LoadedAddIn)Unwrap(AddInInstance)).ProgID + "." + Name;
            if (List.Any(c => c.Name == full))
                throw new ArgumentException("The command \"" + full + "\" is already registered");
            NamedCommand command = new NamedCommand(this, full, ButtonText);
            List.Add(command);
            return command;
        }

        /// <summary>
        /// Only a command name is matched here, and ID is ignored; Visual Studio's Commands.Item
        /// also accepts a numeric index, or a GUID together with the ID.
        /// </summary>
        public NamedCommand Item(object index, int ID)
        {
            NamedCommand command = List.FirstOrDefault(c => c.Name.Equals(index));
            if (command == null)
                throw new ArgumentException("No command named \"" + index + "\"");
            return command;
        }
    }

    public class NamedCommand : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(Command) }; } }

        readonly CommandList owner;
        readonly string buttonText;

        internal NamedCommand(CommandList owner, string name, string buttonText)
        {
            this.owner = owner;
            this.buttonText = buttonText;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>Puts a button for the command on the bar, at position (1 is first).</summary>
        public Control AddControl(object Owner, int Position)
        {
            Bar bar = (Bar)Unwrap(Owner);
            Control button = bar.Controls.Insert(new Control(bar, null), Position);
            button.Caption = buttonText;
            return button;
        }

        public void Delete()
        {
            owner.List.Remove(this);
        }
    }

    /// <summary>Every command bar of the IDE, found by name.</summary>
    public class Bars : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(CommandBars) }; } }

        internal readonly List<Bar> All = new List<Bar>();

        public Bar get_Item(object Index)
        {
            Bar bar = All.FirstOrDefault(b => b.Name.Equals(Index));
            if (bar == null)
                throw new ArgumentException("No command bar named \"" + Index + "\"");
            return bar;
        }

        /// <summary>
        /// Only Name is used here. Position, MenuBar and Temporary are ignored, whereas Visual
        /// Studio uses them to place the bar, to make it the menu bar and to drop a temporary bar
        /// when the IDE closes.
        /// </summary>
        public Bar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            Bar bar = new Bar(this, (string)Name, null);
            All.Add(bar);
            return bar;
        }
    }

    public class Bar : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(CommandBar) }; } }

        internal readonly Bars Bars;

        internal Bar(Bars bars, string name, Control parent)
        {
            Bars = bars;
            Name = name;
            Parent = parent;
            Controls = new Controls(this);
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public Controls Controls { get; private set; }
        public object Parent { get; internal set; }
    }

    /// <summary>The controls of a bar, numbered from 1 and found by caption.</summary>
    public class Controls : ModelObject
    {
        internal override Type[] Plays { get { return new[] { typeof(CommandBarControls) }; } }

        readonly Bar bar;
        internal readonly List<Control> List = new List<Control>();

        internal Controls(Bar bar)
        {
            this.bar = bar;
        }

        public int Count { get { return List.Count; } }

        public Control get_Item(object Index)
        {
            Control control = Index is int ? List.ElementAtOrDefault((int)Index - 1) : List.FirstOrDefault(c => c.Caption.Equals(Index));
            if (control == null)
                throw new ArgumentException("No control \"" + Index + "\" on \"" + bar.Name + "\"");
            return control;
        }

        /// <summary>Adds a button, or a popup with a bar of its own, before position Before.</summary>
        public Control Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Any Type other than a popup makes a button, and Id, Parameter and Temporary are
            // ignored; Office command bars instead build a control of the given type and id.
            Control control = new Control(bar, null);
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
            {
                control = new Control(bar, new Bar(bar.Bars, "", null));
                control.CommandBar.Parent = control;
                bar.Bars.All.Add(control.CommandBar);
            }
            return Insert(control, Before is int ? (int)Before : List.Count + 1);
        }

        internal Control Insert(Control control, int position)
        {
            List.Insert(Math.Max(0, Math.Min(position - 1, List.Count)), control);
            return control;
        }
    }

    /// <summary>A button or, with a bar of its own, a popup.</summary>
    public class Control : ModelObject
    {
        internal override Type[] Plays
        {
            get
            {
                return CommandBar != null
                    ? new[] { typeof(CommandBarPopup), typeof(CommandBarControl) }
                    : new[] { typeof(CommandBarButton), typeof(CommandBarControl) };
            }
        }

        readonly Bar bar;

        internal Control(Bar bar, Bar popupBar)
        {
            this.bar = bar;
            CommandBar = popupBar;
            Caption = "";
            Visible = true;
        }

        public string Caption { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public MsoButtonStyle Style { get; set; }
        public Bar CommandBar { get; internal set; }
        public object Parent { get { return bar; } }
        public int Index { get { return bar.Controls.List.IndexOf(this) + 1; } }
        public Controls Controls { get { return CommandBar.Controls; } }

        public void Delete(object Temporary)
        {
            bar.Controls.List.Remove(this);
        }
    }
}
