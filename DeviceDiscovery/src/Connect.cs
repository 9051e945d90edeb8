/*
 * Registers a Visual Studio add-in command that opens a MainWindow dialog, and places controls for
 * it on a toolbar and in a popup menu on the main menu bar. When the IDE connects at startup or
 * after startup, OnConnection caches the DTE, add-in and command collections in fields, then
 * AddTemporaryUI creates or reuses the named command and its UI. The IDE then calls QueryStatus to
 * enable the command and Exec to run it. Both match the full name, built as ProgID plus "." plus
 * COMMAND_NAME. OnDisconnection removes the toolbar control.
 */
using System;
using Extensibility;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;

namespace Device_Discovery
{
   public class Connect : IDTExtensibility2, IDTCommandTarget
   {
      const string COMMAND_NAME = "Device_Discovery";
      const string COMMAND_CAPTION = "Device Discovery";
      const string COMMAND_TOOLTIP = "Device Discovery tooltip";

      /// <summary>
      /// Static and set in OnConnection, so every other method depends on OnConnection having run
      /// first.
      /// </summary>
      public static EnvDTE.DTE application_object;
      private AddIn addin_instance;
      private CommandBarControl std_cmd_bar_ctl;

      private CommandBarPopup temporary_command_bar_popup;
      private CommandBar temporary_command_bar;
      private CommandBar fentetor_bar;

      private CommandBarButton cmd_bar_btn;

      private CommandBar menu_command_bar;

      private CommandBar tools_command_bar;

      /// <summary>
      /// Index just after the Tools menu entry, computed only when the popup has to be created.
      /// </summary>
      private int position;

      private Commands commands;
      private Command command;
      private CommandBars command_bars;
      /// <summary>
      /// Empty array, set in OnConnection and passed by ref to AddNamedCommand.
      /// </summary>
      private object[] context_guids;

      public Connect()
      {
      }


      public void OnConnection(object application, ext_ConnectMode connect_mode,
          object add_in_inst, ref System.Array custom)
      {
         try
         {
            application_object = (DTE)application;

            addin_instance = (AddIn)add_in_inst;

            commands = application_object.Commands;

            command_bars = (CommandBars)application_object.CommandBars;

            context_guids = new object[0];

            // Only the two startup modes build the UI; any other connect mode leaves the command
            // and its controls uncreated.
            switch (connect_mode)
            {
                case ext_ConnectMode.ext_cm_Startup:
                    AddTemporaryUI();
                    break;
                case ext_ConnectMode.ext_cm_AfterStartup:
                    AddTemporaryUI();
                    break;

            }
         }
         catch (System.Exception e)
         {
             // Any failure, including one thrown by AddTemporaryUI outside its own try blocks, is
             // shown to the user instead of reaching the IDE.
             System.Windows.Forms.MessageBox.Show(e.ToString());
         }
      }

      public void OnStartupComplete(ref System.Array custom)
      {

      }

      public void AddTemporaryUI()
      {
          string culture_name;
          ResourceManager resource_manager;
          CultureInfo culture_info;
          string name;
          CommandBar iter;
          CommandBarControl iter_ctl;
          CommandBarPopup command_bar_popup;

          try
          {
              resource_manager = new ResourceManager("Device_Discovery.CommandBar",
                      Assembly.GetExecutingAssembly());
              // The IDE locale picks the resource key; for example, LocaleID 1033 gives the
              // language "en" and the key "enTools".
              culture_info = new CultureInfo(application_object.LocaleID);

              name = culture_info.TwoLetterISOLanguageName + "Tools";
              culture_name = resource_manager.GetString(name);
          }
          catch
          {
              // An exception from the resource lookup falls back to the plain menu caption.
              culture_name = "Tools";
          }

          // Unlike the steps around it, this lookup has no try block, so a missing menu bar or
          // Tools entry throws out to OnConnection.
          iter = command_bars["MenuBar"];
          iter_ctl = iter.Controls[culture_name];
          command_bar_popup = (CommandBarPopup)iter_ctl;
          menu_command_bar = iter;
          tools_command_bar = command_bar_popup.CommandBar;

          try
          {
              // The command is kept in a field, so a later call on the same instance reuses it
              // instead of registering it again.
              if (command == null)
              {
                  try
                  {
                      command = application_object.Commands.AddNamedCommand(
                          addin_instance, COMMAND_NAME, COMMAND_CAPTION, 
                          COMMAND_TOOLTIP, false, 1, ref context_guids, 
                          (int)vsCommandStatus.vsCommandStatusSupported + 
                          (int)vsCommandStatus.vsCommandStatusEnabled);
                  }
                  catch
                  {
                      // AddNamedCommand throws if the name is already registered, for example by
                      // an earlier session; the old command is deleted by its full name, then
                      // added again.
                      commands.Item(addin_instance.ProgID + "." + 
                          COMMAND_NAME, -1).Delete();
                      command = commands.AddNamedCommand(
                          addin_instance, COMMAND_NAME, COMMAND_CAPTION, 
                          COMMAND_TOOLTIP, false, 1, ref context_guids, 
                          (int)vsCommandStatus.vsCommandStatusSupported + 
                          (int)vsCommandStatus.vsCommandStatusEnabled);
                  }
              }

              try
              {
                  // This relies on the indexer throwing when no bar has this name, which sends
                  // control to the catch that creates the bar.
                  fentetor_bar = command_bars["Fentetor Add-ins"];
                  fentetor_bar.Visible = true;
              }
              catch
              {
                  // The final true creates the toolbar as temporary.
                  fentetor_bar = command_bars.Add("Fentetor Add-ins", 
                      MsoBarPosition.msoBarTop, System.Type.Missing, true);
                  fentetor_bar.Visible = true;
              }
                  // Count + 1 appends the button after any controls already on the toolbar.
                  std_cmd_bar_ctl = 
                      (CommandBarControl)command.AddControl(fentetor_bar, 
                      fentetor_bar.Controls.Count + 1);

                  std_cmd_bar_ctl.Caption = COMMAND_CAPTION;

                  cmd_bar_btn = (CommandBarButton)std_cmd_bar_ctl;
                  cmd_bar_btn.Style = MsoButtonStyle.msoButtonIcon;

              // Same lookup-or-create pattern, this time for the popup menu on the main menu bar.
              try
              {
                  temporary_command_bar = command_bars["Fentetor_Addins_Popup"];
                  command.AddControl(temporary_command_bar, 
                      temporary_command_bar.Controls.Count + 1);
                  fentetor_bar.Visible = true;
              }
              catch
              {
                  CommandBarControl tools_ctl = (CommandBarControl)tools_command_bar.Parent;
                  // Tools is reached through the Parent of its submenu bar; adding 1 places the
                  // new popup right after it.
                  position = tools_ctl.Index + 1;
                  temporary_command_bar_popup = (CommandBarPopup)
                      (menu_command_bar.Controls.Add(
                      MsoControlType.msoControlPopup,
                   System.Type.Missing, System.Type.Missing, position, true));

                  // Naming the popup's bar lets the lookup at the start of this try find it on a
                  // later call.
                  temporary_command_bar_popup.CommandBar.Name = 
                      "Fentetor_Addins_Popup";
                  temporary_command_bar_popup.Caption = "Fentetor Add-ins";

                  command.AddControl(temporary_command_bar_popup.CommandBar, 
                      temporary_command_bar_popup.Controls.Count + 1);
                      
                  temporary_command_bar_popup.Visible = true;
              }
          }
          catch
          {

          }

      }

      public void OnDisconnection(ext_DisconnectMode remove_mode, ref System.Array custom)
      {
          // The toolbar control is deleted only if it was created; the popup menu controls are not
          // removed here.
          if (std_cmd_bar_ctl != null)
         {
             std_cmd_bar_ctl.Delete(Type.Missing);
          }
      }

      public void OnBeginShutdown(ref System.Array custom)
      {

      }

      public void OnAddInsUpdate(ref System.Array custom)
      {

      }

      public void Exec(string cmd_name, vsCommandExecOption execute_option, 
          ref object var_in, ref object var_out, ref bool handled)
      {
         handled = false;
         // Only default execution is handled; other options leave handled false.
         if(execute_option == vsCommandExecOption.vsCommandExecOptionDoDefault)
         {
             if (cmd_name == addin_instance.ProgID + "." + COMMAND_NAME)
             {
                 // The dialog is modal, so Dispose runs only after the user closes it.
                 MainWindow form = new MainWindow();
                 form.ShowDialog();
                 form.Dispose();
                 handled = true;
                 return;
             }
         }
      }

      public void QueryStatus(string cmd_name, 
          vsCommandStatusTextWanted needed_text, 
          ref vsCommandStatus status_option, ref object command_text)
      {
         // Status is set only when the IDE asks for no text; otherwise status_option is left
         // unchanged.
         if(needed_text == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
         {
             if (cmd_name == addin_instance.ProgID + "." + COMMAND_NAME)
             {
                 status_option = vsCommandStatus.vsCommandStatusEnabled 
                     | vsCommandStatus.vsCommandStatusSupported;
                 return;
             }
             else
             {
                 // Commands other than this add-in's are reported as unsupported.
                 status_option = vsCommandStatus.vsCommandStatusUnsupported;
             }
         }
      }
   }
}
