using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace Target_Admin
{
	/// <summary>
	/// Add-in entry point: IDTExtensibility2 supplies the load and unload callbacks, and
	/// IDTCommandTarget answers status and execution requests for the single command registered
	/// here.
	/// </summary>
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		private EnvDTE80.DTE2 _applicationObject;
		private EnvDTE.AddIn _addInInstance;
		private Microsoft.VisualStudio.CommandBars.CommandBarControl stdCmdBarCtl;
		private Microsoft.VisualStudio.CommandBars.CommandBarPopup myTemporaryCommandBarPopup;
		private Microsoft.VisualStudio.CommandBars.CommandBar myTemporaryCommandBar;
		private Microsoft.VisualStudio.CommandBars.CommandBars commandbars;
		private Microsoft.VisualStudio.CommandBars.CommandBar FentetorBar;
		private Microsoft.VisualStudio.CommandBars.CommandBarButton cmdBarBtn;
		private Microsoft.VisualStudio.CommandBars.CommandBar menuCommandBar;
		private Microsoft.VisualStudio.CommandBars.CommandBar toolsCommandBar;
		private Microsoft.VisualStudio.CommandBars.CommandBarControl toolsCommandBarControl;
		private int position;
		private EnvDTE.Commands commands;
		private EnvDTE.Command command;
		private object[] contextGUIDS;

		public Connect()
		{
		}
		//Addin Connection Code
		public void setAddinUI()
		{
			string toolsMenuName;
			try
			{
				ResourceManager resourceManager = new ResourceManager("Target_Admin.CommandBar", Assembly.GetExecutingAssembly());
				CultureInfo cultureInfo = new CultureInfo(_applicationObject.LocaleID);
				string resourceName = cultureInfo.TwoLetterISOLanguageName + "Tools";
				toolsMenuName = resourceManager.GetString(resourceName);
			}
			catch
			{
				//We tried to find a localized version of the word Tools, but one was not found.
				//  Default to the en-US word, which may work for the current culture.
				toolsMenuName = "Tools";
			}

			//Find the appropriate command bar on the MenuBar command bar:
			CommandBar barInQuestion;
			barInQuestion = ((Microsoft.VisualStudio.CommandBars.CommandBars)_applicationObject.CommandBars)["MenuBar"];
			CommandBarControl barx = barInQuestion.Controls[toolsMenuName];
			var myBar = (CommandBarPopup)barx;

			try
			{
				if (command == null)
				{
					try
					{
						command = commands.AddNamedCommand(_addInInstance, "Target_Admin", "Target Administrator","Open Target Administrator", false, 1, ref contextGUIDS,(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
					}
					catch
					{
						// A command with this full name is already registered, so AddNamedCommand
						// throws; deleting the stale one lets the second call succeed. The name is
						// the add-in's ProgID plus the short name "Target_Admin", the same string
						// QueryStatus and Exec compare against.
						commands.Item("Target_Admin.Connect.Target_Admin", -1).Delete();
						command = commands.AddNamedCommand(_addInInstance, "Target_Admin", "Target Administrator", "Open Target Administrator", false, 1, ref contextGUIDS,(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
					}
				}

				try
				{
					FentetorBar = commandbars["Fentetor Add-ins"];
					FentetorBar.Visible = true;
				}
				catch
				{
					// The indexer throws when no bar has this name, so that is the signal to
					// create a new one at the top of the IDE.
					FentetorBar = commandbars.Add("Fentetor Add-ins", MsoBarPosition.msoBarTop, Type.Missing, true);
					FentetorBar.Visible = true;
				}

				// Index 1 puts the button first on the bar; this runs on every load, so the bar
				// can receive another button each time.
				stdCmdBarCtl = (CommandBarControl)command.AddControl(FentetorBar, 1);
				stdCmdBarCtl.BeginGroup = true;
				stdCmdBarCtl.Caption = "Open Target Administrator";
				cmdBarBtn = (CommandBarButton)stdCmdBarCtl;
				cmdBarBtn.Style = MsoButtonStyle.msoButtonIcon;
				menuCommandBar = commandbars["MenuBar"];
				toolsCommandBar = commandbars["Tools"];
				try
				{
					// The popup bar is found by this name on later loads; if it is missing, the
					// indexer throws and the catch below builds it.
					myTemporaryCommandBar = commandbars["Fentetor_Addins_Popup"];
					command.AddControl(myTemporaryCommandBar, 1);
					FentetorBar.Visible = true;
				}

				
				catch
				{
					//Find the Tools command bar on the MenuBar command bar:
					toolsCommandBarControl = (CommandBarControl)toolsCommandBar.Parent;
					//This is the position in the MenuBar where we want to add the new command bar:
					position = toolsCommandBarControl.Index + 1;

					//Add a temporary command bar to the MenuBar command bar:
					myTemporaryCommandBarPopup = (CommandBarPopup)menuCommandBar.Controls.Add(MsoControlType.msoControlPopup,
					Type.Missing, Type.Missing, position, true);
					// Naming the popup's command bar is what lets the lookup above find it the
					// next time the add-in loads.
					myTemporaryCommandBarPopup.CommandBar.Name = "Fentetor_Addins_Popup";
					myTemporaryCommandBarPopup.Caption = "Fentetor Add-ins";
					myTemporaryCommandBarPopup.Visible = true;
					command.AddControl(myTemporaryCommandBarPopup.CommandBar, 1);
				}
			}
			catch (System.ArgumentException)
			{
				// Only ArgumentException is caught here, so other failures while building the
				// command, toolbar or menu reach the caller.
				MessageBox.Show("Couldn't set 'Target Administrator' interface, there was an error creating menu or toolbar control.", "Target Admin Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		//Addin connection code end
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			_applicationObject = (DTE2)application;
			 _addInInstance = (AddIn)addInInst;

			
			//When run, the Add-in wizard prepared the registry for the Add-in.
			//At a later time, the Add-in or its commands my become unregistered.  To make sure
			//   this Add-in remains registered, we will call our setup function each time the Add-in is 
			//   loaded Do not assume, however, that the Add-in will not be loaded before this time.
			//   For example, if a Add-in's setup function is only run from the Add-in wizard, and the 
			//   Add-in is loaded (Automatically or Manually) without going through the wizard again,
			//   the registration would not have been set up at that point.  Therefore, the registration
			//   code in this function is being called on each load.
			//
			//   If you would prefer a quick load time for the Add-in, you could perform checks to see if 
			//   the items have already been added to the environment before creating them again.

			commandbars = (Microsoft.VisualStudio.CommandBars.CommandBars)_applicationObject.CommandBars;
			// AddNamedCommand takes this array by ref, so it must be non-null before setAddinUI
			// runs.
			contextGUIDS = new object[] { };
			commands = _applicationObject.Commands;
			switch (connectMode)
			{
				// The UI is built both when the add-in is loaded after the IDE is up and when it
				// loads at IDE start; other connect modes add nothing.
				case ext_ConnectMode.ext_cm_AfterStartup:
					{
						setAddinUI();
					}
					break;
				case ext_ConnectMode.ext_cm_Startup:
					{
						setAddinUI();
					} break;
				default:
					{

					} break;
			}
		}
	

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			// Only the toolbar button is removed on unload; the popup menu and the named command
			// stay registered.
			if (stdCmdBarCtl != null)
			{

				stdCmdBarCtl.Delete(Type.Missing);
			}
		}
		public void OnAddInsUpdate(ref Array custom)
		{
		}
		public void OnStartupComplete(ref Array custom)
		{

		}

		public void OnBeginShutdown(ref Array custom)
		{

		}
		
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is set only when no status text is requested; for other requests the incoming
			// status is left unchanged.
			if (neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if (commandName == "Target_Admin.Connect.Target_Admin")
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
				}
				else
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
			}
		}

		public void Exec(string commandName, vsCommandExecOption executeOption , ref object varIn, ref object varOut, ref bool handled)
		{
			handled = false;
			// Only the default execution option opens the dialog; any other option or command name
			// leaves handled false so the IDE can route it elsewhere.
			if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if (commandName == "Target_Admin.Connect.Target_Admin")
				{
					TADialog FentetorForm = new TADialog();
					// ShowDialog is modal, so Exec does not return until the dialog is closed.
					FentetorForm.ShowDialog();
					FentetorForm.Dispose();
					handled = true;
					return;
				}
			}
		}

    }
}
