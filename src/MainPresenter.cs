/*
 * Runs the main window of a printer utility: it subscribes to the form's request events, keeps a
 * list of printer connections with one of them active, and moves the form between connection
 * wizards and a dashboard of utility functions loaded for the active connection. Most handlers
 * finish with the same refresh chain, where LoadUtilityFns must come before
 * DisplayUtilityFnSelection because the dashboard is built from printerUtilityFns. The connection
 * check runs on a worker thread that reads status and firmware, consults an online firmware list
 * and shows its dialogs through Form.Invoke. Direct printer I/O shares one port field, which
 * GetPort opens and each user releases in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using MivaDex.Helpers;
using MivaDex.Helpers.InputBox;
using MivaDex.Helpers.MsgBox;
using MivaDex.Helpers.Printing;
using MivaDex.Helpers.ProgressDisplay;
using MivaDex.Helpers.Process;
using MivaDex.Helpers.Registry;
using MivaDex.Helpers.Threading;
using MivaDex.Helpers.WizardControl;
using MivaDex.PrinterUtility.PrinterConnectionWizard;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using MivaDex.StarCommandManager;
using MivaDex.StarCommandManager.CommandParser;
using MivaDex.StarConfigurationFormatHelpers;
using MivaDex.StarIO10;
using InterfaceType = MivaDex.PrinterUtility.PrinterUtilityFn.InterfaceType;

namespace MivaDex.PrinterUtility
{
    /// <summary>
    /// Tells WhenReturnToDashboardRequested which view the form was showing. A return from the
    /// connection dialog is handled as a wizard cancel, and a return from anywhere else only
    /// redraws the menu and the function list.
    /// </summary>
    enum MainFormDisplaying
    {
        PrinterConnectionDialog,
        Dashboard
    }

    /// <summary>
    /// Provides all behavior expected from PrinterUtility.
    /// </summary>
    class MainPresenter
    {
        /// <summary>
        /// The view that every handler reads and updates. Code running on the worker thread reaches
        /// it through Form.Invoke.
        /// </summary>
        IMainForm mainForm;

        IRegistryPlumber registryPlumber;

        /// <summary>
        /// Shows all confirmations and error messages. Show returns the button pressed, which
        /// WhenDeleteConnectionRequested tests before deleting anything.
        /// </summary>
        IMsgBoxProvider msgBoxProvider;

        /// <summary>
        /// Asks for connection names in PromptForValidConnectionName, and the DialogResult it
        /// returns decides whether a save or rename goes ahead.
        /// </summary>
        IInputBoxProvider inputBoxProvider;

        /// <summary>
        /// Holds the stored connections loaded at construction plus any unsaved ones created in
        /// this session. DisplayConnectionInformation rebuilds the form's connection list from it,
        /// and new names are checked against it for duplicates.
        /// </summary>
        List<IManagedPrinterConnection> printerConnections;

        /// <summary>
        /// The connection that every handler acts on. Handlers that create a blank connection
        /// append it to printerConnections before it is displayed.
        /// </summary>
        IManagedPrinterConnection activePrinterConnection;

        /// <summary>
        /// Set by the most recent Display*Wizard call. When it is true, a cancelled wizard removes
        /// the active connection instead of rolling it back; only WhenNewConnectionRequested passes
        /// true.
        /// </summary>
        bool destroyActiveConnectionIfCanceled;

        /// <summary>
        /// Folder that contains the executable. Utility function assemblies, help folders and the
        /// working directory for opened help files are all resolved from it.
        /// </summary>
        string applicationDirectoryPath;

        /// <summary>
        /// Arguments passed at construction, which WhenMainWindowLoaded scans for a
        /// -WindowsPrinterQueue option.
        /// </summary>
        string[] commandLineArguments;

        /// <summary>
        /// Windows printer name taken from the argument after -WindowsPrinterQueue. It is also
        /// offered as the suggested name when that connection is first saved.
        /// </summary>
        string commandLinePrinterName;

        /// <summary>
        /// Finds the utility function assemblies that apply to a connection; LoadUtilityFns is its
        /// only caller here.
        /// </summary>
        IPrinterUtilityFnCollector printerUtilityFnCollector;

        /// <summary>
        /// Utility functions for the active connection, shown as dashboard selectors and as extra
        /// entries in the help window. Handlers that leave the dashboard set it to an empty array,
        /// so functions from a previous connection are not shown again.
        /// </summary>
        IPrinterUtilityFn[] printerUtilityFns;

        /// <summary>
        /// Set whenever a blank connection is created and cleared after the first completed
        /// connection wizard. That wizard completion then shows the driver installation hint and
        /// may start media setup.
        /// </summary>
        bool newConnection;

        /// <summary>
        /// Constructor with no command-line arguments, so WhenMainWindowLoaded skips the
        /// -WindowsPrinterQueue scan.
        /// </summary>
        public MainPresenter(IMainForm _mainform)
        {
            Initialize(_mainform, new string[] { });
        }

        public MainPresenter(IMainForm _mainform, string[] _commandLineArguments)
        {
            Initialize(_mainform, _commandLineArguments);
        }

        /// <summary>
        /// Wires every form event to its handler, creates the helper objects and then fills
        /// printerConnections from storage. No connection is made active here; WhenMainWindowLoaded
        /// does that once the window has loaded.
        /// </summary>
        void Initialize(IMainForm _mainform, string[] _commandLineArguments)
        {
            mainForm = _mainform;
            commandLineArguments = _commandLineArguments;
            mainForm.SubscribeLoadConnectionRequestedEvent(WhenLoadConnectionRequested);
            mainForm.SubscribeChangeConnectionRequestedEvent(WhenChangeConnectionRequested);
            mainForm.SubscribeSaveConnectionRequestedEvent(WhenSaveConnectionRequested);
            mainForm.SubscribeRenameConnectionRequestedEvent(WhenRenameConnectionRequested);
            mainForm.SubscribeDeleteConnectionRequestedEvent(WhenDeleteConnectionRequested);
            mainForm.SubscribeNewConnectionRequestedEvent(WhenNewConnectionRequested);
            mainForm.SubscribeCheckConnectionRequestedEvent(WhenCheckConnectionRequested);
            mainForm.SubscribeHelpRequestedEvent(WhenHelpRequested);
            mainForm.SubscribeReturnToDashboardRequestedEvent(WhenReturnToDashboardRequested);
            mainForm.SubscribeChangeTSP650IILogoStoreModeEvent(WhenChangeTSP650IILogoStoreModeRequested);
            mainForm.SubscribeMainWindowLoadedRequestedEvent(WhenMainWindowLoaded);
            mainForm.SubscribeRunRemoteConfigSettingRequestedEvent(WhenRemoteConfigSettingRequested);
            mainForm.SubscribeChangeMediaTypeRequestedEventHandler(WhenChangeMediaTypeRequested);
            mainForm.SubscribeClickedMaintenanceLabelEventHandler(WhenClickedMaintenanceLabelRequested);

            registryPlumber = MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber();
            msgBoxProvider = MivaDex.Helpers.MsgBox.Factory.I.New_MsgBoxProvider();
            inputBoxProvider = MivaDex.Helpers.InputBox.Factory.I.New_InputBoxProvider();
            printerConnections = new List<IManagedPrinterConnection>();
            // Parent folder of the executable's path.
            applicationDirectoryPath = Directory.GetParent(Application.ExecutablePath).FullName;
            printerUtilityFnCollector = InternalFactory.I.New_PrinterUtilityFnCollector();
            // Starts empty, so help and the dashboard see zero functions until the first
            // LoadUtilityFns call after a connection becomes active.
            printerUtilityFns = new IPrinterUtilityFn[] { };

            // The stored connections become the initial list, and its count chooses the startup
            // path in WhenMainWindowLoaded.
            printerConnections.AddRange(PrinterConnection.TryGetStoredConnections(mainForm));
        }

        /// <summary>
        /// Chooses the first active connection when the window appears. A -WindowsPrinterQueue
        /// argument followed by a name opens that Windows printer and returns; if building that
        /// connection throws, the scan continues and the normal startup below runs and then shows a
        /// warning. Otherwise the last active stored connection is used, or else the first stored
        /// one. With no stored connection, a blank connection is created and the connection wizard
        /// is opened without a cancel option.
        /// </summary>
        void WhenMainWindowLoaded()
        {
            bool exceptionOccurred;
            exceptionOccurred = false;

            // A single argument cannot hold both the option and its value, so fewer than two
            // entries skip the scan.
            if (commandLineArguments.Length > 1)
            {
                for (int i = 0; i < commandLineArguments.Length; i++)
                {
                    // The Length check keeps i + 1 in range, so an option at the very end without
                    // a printer name is ignored.
                    if (commandLineArguments[i] == "-WindowsPrinterQueue" && commandLineArguments.Length > i + 1)
                    {
                        try
                        {
                            commandLinePrinterName = commandLineArguments[i + 1];
                            IWindowsPrintingToolbox windowsPrintingToolbox = MivaDex.Helpers.Printing.Factory.I.New_WindowsPrintingToolbox();
                            // Builds a connection from the named Windows printer. Any exception
                            // while resolving the printer lands in the catch below.
                            activePrinterConnection = InternalFactory.I.New_PrinterConnection(windowsPrintingToolbox.GetPrinter(commandLinePrinterName), mainForm);

                            DisplayMenubarItems();

                            // PrinterConnectionCompare decides whether this printer already has a
                            // stored connection. On a match the stored object becomes active and
                            // nothing is added to the list.
                            bool found = false;
                            foreach(var existingConnection in printerConnections)
                            {
                                if(PrinterConnection.PrinterConnectionCompare(existingConnection, activePrinterConnection) == true)
                                {
                                    activePrinterConnection = existingConnection;
                                    found = true;
                                    break;
                                }
                            }
                            // A printer that is not yet stored is added, displayed and then
                            // offered for saving with the printer name as the default. The save
                            // prompt can still be cancelled, which leaves the connection unnamed
                            // in the list.
                            if (found == false)
                            {
                                printerConnections.Add(activePrinterConnection);

                                DisplayConnectionInformation();

                                LoadUtilityFns(GetExcludeDllName());

                                DisplayUtilityFnSelection();

                                WhenSaveConnectionRequested(commandLinePrinterName);
                            }
                            else
                            {
                                DisplayConnectionInformation();

                                LoadUtilityFns(GetExcludeDllName());

                                DisplayUtilityFnSelection();
                            }
                        }
                        catch
                        {
                            // 例外発生したか
                            exceptionOccurred = true;
                            // continue keeps scanning the remaining arguments, so a later
                            // -WindowsPrinterQueue option can still succeed. Otherwise the loop
                            // ends and the normal startup runs with exceptionOccurred set.
                            continue;
                        }
                        // After a successful queue connection the normal startup path is skipped
                        // entirely.
                        return;
                    }
                }
            }

            if (printerConnections.Count > 0)
            {
                string activeConnectionName;
                // The name recorded by the last TryRegisterAsActiveConnection call. If no
                // connection has that name, activePrinterConnection keeps its current value.
                activeConnectionName = PrinterConnection.TryGetLastActiveConnectionName();
                foreach (IManagedPrinterConnection connection in printerConnections)
                {
                    if (connection.Name == activeConnectionName)
                    {
                        activePrinterConnection = connection;
                        break;
                    }
                }
                // Falls back to the first stored connection and records it as the last active one,
                // so the next start selects it by name.
                if (activePrinterConnection == null)
                {
                    activePrinterConnection = printerConnections[0];
                    activePrinterConnection.TryRegisterAsActiveConnection();
                }

                DisplayMenubarItems();

                DisplayConnectionInformation();

                LoadUtilityFns(GetExcludeDllName());

                DisplayUtilityFnSelection();

                // The warning is shown after the dashboard is built, so it appears over the
                // fallback connection that was loaded.
                if (exceptionOccurred)
                {
                    msgBoxProvider.Show(Properties.Resources.String_WindowsPrinterQueue_ConnectionNotEstablished_AnotherLoaded,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            else
            {
                // No stored connection exists, so the blank connection is marked new and the
                // wizard is shown with cancellation disabled and destroyActiveConnectionIfCanceled
                // false.
                newConnection = true;

                activePrinterConnection = InternalFactory.I.New_PrinterConnection(mainForm);
                printerConnections.Add(activePrinterConnection);

                // Both optional menu entries stay disabled while the wizard is shown.
                mainForm.DisplayMenubarItems(false, false);

                DisplayConnectionInformation();

                DisplayPrinterConnectionWizard(false, false);

                if (exceptionOccurred)
                {
                    msgBoxProvider.Show(Properties.Resources.String_WindowsPrinterQueue_ConnectionNotEstablished_CreateNewConnection,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Result of GetMaintenanceNotificationState, which DisplayUtilityFnSelection passes to the
        /// form to choose the maintenance notice.
        /// </summary>
        public enum MaintenanceNotificationState
        {
            None,
            Cleaning,
            Replacement
        }

        /// <summary>
        /// Only the MCigmaMC310 and MCigmaMC308 models are asked; any other model returns None
        /// without opening a port. When both notices are set, the replacement notice wins over the
        /// cleaning notice, and any failure while opening or reading the port gives None.
        /// </summary>
        MaintenanceNotificationState GetMaintenanceNotificationState()
        {
            if (activePrinterConnection.PrinterModel != PrinterModel.MCigmaMC310 && activePrinterConnection.PrinterModel != PrinterModel.MCigmaMC308)
            {
                return MaintenanceNotificationState.None;
            }

            try
            {
                // Opens the shared port. If GetPort leaves it null, GetStatus throws and the empty
                // catch turns that into None.
                GetPort();

                MivaDex.StarIO.StarPrinterStatus status;
                status = GetStatus();
                if (status.PartsReplacementNotification)
                {
                    return MaintenanceNotificationState.Replacement;
                }

                if (status.CleaningNotification)
                {
                    return MaintenanceNotificationState.Cleaning;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Releasing and clearing the shared port here means the next GetPort caller starts
                // from null, whatever happened above.
                if (port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }

            return MaintenanceNotificationState.None;
        }

        /// <summary>
        /// Switches the active connection by name, and selecting the connection that is already
        /// active does nothing. Only a named connection is recorded as last active.
        /// </summary>
        void WhenLoadConnectionRequested(string name)
        {
            if (activePrinterConnection.Name == name)
            {
                return;
            }

            // Names are compared exactly, and a name that matches no connection leaves everything
            // unchanged.
            foreach (IManagedPrinterConnection connection in printerConnections)
            {
                if (connection.Name == name)
                {
                    activePrinterConnection = connection;
                    if (activePrinterConnection.IsNamed)
                    {
                        activePrinterConnection.TryRegisterAsActiveConnection();
                    }

                    DisplayMenubarItems();

                    DisplayConnectionInformation();

                    LoadUtilityFns(GetExcludeDllName());

                    DisplayUtilityFnSelection();
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the connection wizard to edit the active connection. The function list is emptied
        /// and the menu disabled while the wizard is shown, and the rollback point lets a cancel
        /// restore the previous settings through WhenPrinterConnectionWizardCanceled.
        /// </summary>
        void WhenChangeConnectionRequested()
        {
            printerUtilityFns = new IPrinterUtilityFn[] { };

            mainForm.DisplayMenubarItems(false, false);

            activePrinterConnection.SetRollbackPoint();

            DisplayPrinterConnectionWizard(true, false);
        }

        /// <summary>
        /// Works like WhenChangeConnectionRequested but opens the media setting wizard, whose
        /// completion goes to WhenMediaSettingWizardDone. Cancellation is allowed whenever
        /// printerConnections is not empty.
        /// </summary>
        void WhenChangeMediaTypeRequested()
        {
            printerUtilityFns = new IPrinterUtilityFn[] { };

            mainForm.DisplayMenubarItems(false, false);

            activePrinterConnection.SetRollbackPoint();

            DisplayMediaSettingWizard(ExistsPrinterConnection(), false);
        }

        /// <summary>
        /// True when at least one connection is in the list. The media setting and paper position
        /// wizards use it as their allowCancellation flag.
        /// </summary>
        private bool ExistsPrinterConnection()
        {
            if (printerConnections.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves with a suggested name that GetDefaultName builds from the model and the port.
        /// </summary>
        void WhenSaveConnectionRequested()
        {
            var defaultName = GetDefaultName();
            WhenSaveConnectionRequested(defaultName);
        }

        /// <summary>
        /// An unnamed connection is named first. The prompt can be cancelled, and a failed
        /// Save(newName) shows an error and keeps the connection unnamed; after a successful save
        /// the connection is registered as last active and the list is redrawn to show the new
        /// name. A named connection is simply saved again under its name. Either kind of successful
        /// save hides the form's save control.
        /// </summary>
        void WhenSaveConnectionRequested(string defaultName)
        {
            if (activePrinterConnection.IsNamed == false)
            {
                string newName;
                if (PromptForValidConnectionName(MessageBoxButtons.OKCancel, defaultName, out newName) == DialogResult.Cancel)
                {
                    return;
                }

                try
                {
                    activePrinterConnection.Save(newName);
                    mainForm.HideSaveConnectionControl();
                }
                catch
                {
                    msgBoxProvider.Show(Properties.Resources.String_ConnectionNotSaved_TryAgain,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                activePrinterConnection.TryRegisterAsActiveConnection();

                DisplayConnectionInformation();
            }
            else
            {
                try
                {
                    activePrinterConnection.Save();
                    mainForm.HideSaveConnectionControl();
                }
                catch
                {
                    msgBoxProvider.Show(Properties.Resources.String_ConnectionNotSaved_TryAgain,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// An unnamed connection has nothing to rename, so the request becomes a save. For a named
        /// connection the prompt starts with the old name, and any validation failure in the prompt
        /// counts as a cancel.
        /// </summary>
        void WhenRenameConnectionRequested()
        {
            if (activePrinterConnection.IsNamed == false)
            {
                WhenSaveConnectionRequested();
                return;
            }

            string oldName = activePrinterConnection.Name;
            string newName;
            if (PromptForValidConnectionName(MessageBoxButtons.OKCancel, oldName, out newName) == DialogResult.Cancel)
            {
                return;
            }

            try
            {
                activePrinterConnection.Rename(newName);
            }
            catch
            {
                msgBoxProvider.Show(Properties.Resources.String_ConnectionNotRenamed_TryAgain,
                    Properties.Resources.String_MessageBoxCaption_Failure,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The new name is registered as last active, so the next start still finds this
            // connection.
            activePrinterConnection.TryRegisterAsActiveConnection();

            DisplayConnectionInformation();
        }

        /// <summary>
        /// Asks for confirmation and then removes the active connection. An unsaved connection is
        /// removed only from the list; a named one is removed from storage first, and from the list
        /// only if that worked. Afterwards the first remaining connection becomes active, or, if
        /// the list is now empty, a blank connection and a wizard without cancel take its place.
        /// </summary>
        void WhenDeleteConnectionRequested()
        {
            DialogResult response = msgBoxProvider.Show(
                Properties.Resources.String_DeleteConnection_Confirmation,
                Properties.Resources.String_MessageBoxCaption_Confirmation,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);
            // Any answer other than No continues with the delete.
            if (response == DialogResult.No)
            {
                return;
            }

            if (activePrinterConnection.IsNamed == false)
            {
                printerConnections.Remove(activePrinterConnection);
            }
            else
            {
                try
                {
                    // Storage removal comes first, so a failure leaves the connection both stored
                    // and listed.
                    activePrinterConnection.RemoveFromStorage();
                }
                catch
                {
                    msgBoxProvider.Show(Properties.Resources.String_ConnectionNotDeleted_TryAgain,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                printerConnections.Remove(activePrinterConnection);
            }

            // Clears the maintenance notice and the function list of the deleted connection before
            // another connection is shown.
            mainForm.IsSupportedMaintenanceNotification = false;

            printerUtilityFns = new IPrinterUtilityFn[] { };


            if (printerConnections.Count > 0)
            {
                activePrinterConnection = printerConnections[0];
                if (activePrinterConnection.IsNamed)
                {
                    activePrinterConnection.TryRegisterAsActiveConnection();
                }

                DisplayMenubarItems();

                DisplayConnectionInformation();

                LoadUtilityFns(GetExcludeDllName());

                DisplayUtilityFnSelection();
            }
            else
            {
                newConnection = true;

                activePrinterConnection = InternalFactory.I.New_PrinterConnection(mainForm);
                printerConnections.Add(activePrinterConnection);

                mainForm.DisplayMenubarItems(false, false);

                DisplayConnectionInformation();

                DisplayPrinterConnectionWizard(false, false);
            }
        }

        /// <summary>
        /// Creates a blank connection at the end of the list, makes it active and opens the wizard
        /// with cancellation allowed. Because destroyActiveConnectionIfCanceled is true here, a
        /// cancel removes this connection and returns to the first one in the list.
        /// </summary>
        void WhenNewConnectionRequested()
        {
            newConnection = true;

            printerUtilityFns = new IPrinterUtilityFn[] { };
            mainForm.IsSupportedMaintenanceNotification = false;

            activePrinterConnection = InternalFactory.I.New_PrinterConnection(mainForm);
            printerConnections.Add(activePrinterConnection);

            mainForm.DisplayMenubarItems(false, false);

            DisplayConnectionInformation();

            DisplayPrinterConnectionWizard(true, true);
        }

        /// <summary>
        /// Starts the connection check. A marquee progress window is shown with the main window as
        /// owner, while CheckConnectionWorker runs on its own thread and closes that window when it
        /// finishes.
        /// </summary>
        void WhenCheckConnectionRequested()
        {
            IProgressDisplay progressDisplay = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            progressDisplay.Title = Properties.Resources.String_Communicating;
            progressDisplay.Size = new Size(200, 60);
            progressDisplay.Style = ProgressBarStyle.Marquee;
            progressDisplay.MarqueeAnimationSpeed = 20;
            // The progress display reaches the worker as its thread parameter, which is how the
            // worker's finally block can close it.
            MivaDex.Helpers.Threading.Factory.I.New_Thread(CheckConnectionWorker).Start(progressDisplay);
            progressDisplay.Show(mainForm.Window);
        }

        /// <summary>
        /// Worker-thread part of the connection check. It reads the status, serial number, firmware
        /// name and version, and the interface list from the printer, looks up the latest published
        /// firmware, shows the status dialog and then sends a test print, except for
        /// PrinterModel.BSC20. Any exception in these steps shows a single could-not-get-status
        /// warning, and the progress display is closed in every case.
        /// </summary>
        void CheckConnectionWorker(object parameter)
        {
            // Sets the process-wide protocol for ServicePointManager connections before
            // FetchLatestFW downloads the firmware list over the web.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                StarPrinterStatus status = PrinterConnection.GetStatus(activePrinterConnection.PortName);

                string productSerialNumber = PrinterConnection.InquiryProductSerialNumber(activePrinterConnection.PortName);

                var firmwareInformation = PrinterConnection.InquiryFirmwareInformation(activePrinterConnection.PortName);
                string printerModel = firmwareInformation.Name;
                string firmwareVersion = firmwareInformation.Version;

                // find the interface (list)
                var printInterfaceList = PrinterConnection.InquiryPrinterInterfaceList(activePrinterConnection.PortName);

                // Returns null when there is no network or when the download or parsing fails, and
                // the status dialog then leaves out the latest-firmware hint.
                FirmwareInfoDetail latestFW = FetchLatestFW(firmwareVersion, printInterfaceList);

                // Looked up by the model name the firmware reports; a name that is not in the
                // table gets 0.0.
                string requiredFirmwareVersion = GetRequiredFirmwareVersion(printerModel);
                string starconfig = String.Empty;

                // Only this model has its configuration read; for every other model starconfig
                // stays an empty string.
                if (activePrinterConnection.PrinterModel == PrinterModel.BSC20)
                {
                    starconfig = PrinterConnection.InquiryStarConfiguration(activePrinterConnection.PortName);
                }
                ShowPrinterInfoMessage(latestFW, printerModel, firmwareVersion, productSerialNumber, status, requiredFirmwareVersion, starconfig);

                // The test print is skipped for PrinterModel.BSC20. It runs after the Invoke that
                // shows the status dialog has returned.
                if (activePrinterConnection.PrinterModel != PrinterModel.BSC20)
                {
                    TestPrint();
                }
            }
            catch (System.Exception)
            {
                // Form.Invoke moves the message box onto the UI thread, because this method runs
                // on the worker thread.
                mainForm.Form.Invoke(new MethodInvoker
                (
                    delegate
                    {
                        msgBoxProvider.Show(mainForm.Window,
                        Properties.Resources.String_CouldNotGetDeviceStatus,
                            Properties.Resources.String_MessageBoxCaption_Error,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                ));
            }
            finally
            {
                ((IProgressDisplay)parameter).Close();
            }
        }

        /// <summary>
        /// Builds the rows of the status dialog. Each section is added only when the
        /// StatusCapability of the active model allows it, in a fixed order: online state, paper,
        /// cover, detected width, roll position, drive power, drive signal allocation, cash drawer
        /// port and external device port. Firmware and device information are added last for every
        /// model. States that need attention are coloured red or orange, and normal ones blue.
        /// </summary>
        List<TableItem> CreateDeviceStatusList(string printerModel, string firmwareVersion, string productSerialNumber, StarPrinterStatus starPrinterStatus, string starconfig)
        {
            List<TableItem> displays = new List<TableItem>();
            // Becomes true when the drive signal allocation setting is anything other than
            // standard. The drawer and channel sections below read it, so that section has to stay
            // ahead of them.
            bool isChannel = false;
            StatusCapability statusCapability = new StatusCapability(activePrinterConnection.PrinterModel);
            displays.Add(TableItem.CreateSeparator(Properties.Resources.String_DeviceStatusTitle));
            // Any error reported in the status marks the printer as offline.
            string onlineStatus = starPrinterStatus.HasError ? Properties.Resources.String_OfflineStatus : Properties.Resources.String_OnlineStatus;
            System.Drawing.Color onlineStatusColor = starPrinterStatus.HasError ? System.Drawing.Color.Red : System.Drawing.Color.Blue;
            displays.Add(new TableItem(Properties.Resources.String_Online_Title, onlineStatus, System.Drawing.Color.Black, onlineStatusColor));

            if (statusCapability.IsPaper)
            {
                // Empty outranks near-empty: with both flags set the row shows Empty in red, and
                // with only near-empty set it shows orange.
                string statusString = starPrinterStatus.PaperEmpty ? Properties.Resources.String_Empty : starPrinterStatus.PaperNearEmpty ? Properties.Resources.String_NearEmpty : Properties.Resources.String_Ready;
                System.Drawing.Color statusColor = starPrinterStatus.PaperEmpty ? System.Drawing.Color.Red : starPrinterStatus.PaperNearEmpty ? System.Drawing.Color.Orange : System.Drawing.Color.Blue;
                displays.Add(new TableItem(Properties.Resources.String_Paper, statusString, System.Drawing.Color.Black, statusColor));
            }

            if (statusCapability.IsCoverOpen)
            {
                string statusString = starPrinterStatus.CoverOpen ? Properties.Resources.String_Open : Properties.Resources.String_Closed;
                System.Drawing.Color statusColor = starPrinterStatus.CoverOpen ? System.Drawing.Color.Red : System.Drawing.Color.Blue;
                displays.Add(new TableItem(Properties.Resources.String_Cover, statusString, System.Drawing.Color.Black, statusColor));
            }

            if (statusCapability.IsDetectingPaperWidth)
            {
                // 検出紙幅判断
                //0x00(=0)	80 mmロール紙   
                //0x01(=1)	58 mmロール紙   
                //0x02(=2)	40 mmロール紙  
                //0x03(=3)	25 mmロール紙
                string strDetectedPaperWidth = string.Empty;
                // Codes outside 0 to 3 also show 80mm.
                switch (starPrinterStatus.Detail.DetectedPaperWidth)
                {
                    case 0:
                        strDetectedPaperWidth = "80mm";
                        break;
                    case 1:
                        strDetectedPaperWidth = "58mm";
                        break;
                    case 2:
                        strDetectedPaperWidth = "40mm";
                        break;
                    case 3:
                        strDetectedPaperWidth = "25mm";
                        break;
                    default:
                        strDetectedPaperWidth = "80mm";
                        break;
                }
                displays.Add(new TableItem(Properties.Resources.String_DetectedPaperWidth, strDetectedPaperWidth, System.Drawing.Color.Black, System.Drawing.Color.Blue));
            }

            if (statusCapability.IsRollPositionError)
            {
                string statusString;
                System.Drawing.Color statusColor;

                // RollPositionError is a nullable value and Value is read directly, so this
                // capability must only be set for models whose status includes it.
                statusString = starPrinterStatus.Detail.RollPositionError.Value ? Properties.Resources.String_Occurs : Properties.Resources.String_Ready;
                statusColor = starPrinterStatus.Detail.RollPositionError.Value ? System.Drawing.Color.Red : System.Drawing.Color.Blue;

                displays.Add(new TableItem(Properties.Resources.String_RollPositionError, statusString, System.Drawing.Color.Black, statusColor));
            }

            if (statusCapability.IsCashDrawerDrivableState)
            {
                object devicePowerReady;
                // The power state comes from the Reserved dictionary. If the key is absent no row
                // is added; if it is present its value is cast to bool.
                starPrinterStatus.Reserved.TryGetValue("ExternalDevice12Ready", out devicePowerReady);
                if (devicePowerReady != null)
                {
                    string statusString;
                    System.Drawing.Color statusColor;
                    statusString = (bool)devicePowerReady ? Properties.Resources.String_DrivableReady : Properties.Resources.String_DrivableNotReady;
                    statusColor = (bool)devicePowerReady ? System.Drawing.Color.Blue : System.Drawing.Color.Red;

                    displays.Add(new TableItem(Properties.Resources.String_DevicePowerStatus, statusString, System.Drawing.Color.Black, statusColor));
                }
            }

            if (statusCapability.IsDriveSignalAllocationSettings)
            {
                // Parses the JSON configuration that CheckConnectionWorker read and takes
                // ExtDeviceChannelAssign from the first configuration. The value standard shows
                // Disabled; any other value shows Enabled and switches the drawer mapping used
                // below.
                string extDeviceStatus = new JsonUtil().DeserializeStarConfigurationFormat(starconfig).Configurations[0].PrinterControl.ExtDeviceChannelAssign;

                string statusString;
                System.Drawing.Color statusColor;
                statusString = extDeviceStatus == "standard" ? Properties.Resources.String_Disabled : Properties.Resources.String_Enabled;
                isChannel = extDeviceStatus == "standard" ? false : true;
                statusColor = extDeviceStatus == "standard" ? System.Drawing.Color.Blue : System.Drawing.Color.Green;

                displays.Add(new TableItem(Properties.Resources.String_DriveSignalAllocationSettings, statusString, System.Drawing.Color.Black, statusColor));

            }

            if (statusCapability.IsCashDrawerPort)
            {
                displays.Add(TableItem.CreateSeparator(Properties.Resources.String_CashDrawerPortTitle));
            }

            if (statusCapability.IsCashDrawerOpenCloseStatus)
            {
                bool isOpen = false;
                if (isChannel)
                {
                    // Open is shown only when both signals of the pair are true. With channel
                    // allocation the cash drawer pair is drawers 1 and 3, otherwise drawers 1 and
                    // 2; for example, Drawer1 true and Drawer2 false with isChannel false shows
                    // Closed.
                    isOpen = starPrinterStatus.Detail.Drawer1OpenCloseSignal.Value && starPrinterStatus.Detail.Drawer3OpenCloseSignal.Value;
                }
                else
                {
                    isOpen = starPrinterStatus.Detail.Drawer1OpenCloseSignal.Value && starPrinterStatus.Detail.Drawer2OpenCloseSignal.Value;
                }

                string statusString;
                System.Drawing.Color statusColor;
                statusString = isOpen ? Properties.Resources.String_Open : Properties.Resources.String_Closed;
                statusColor = isOpen ? System.Drawing.Color.Red : System.Drawing.Color.Blue;

                displays.Add(new TableItem(Properties.Resources.String_CashDrawerOpenCloseSignal, statusString, System.Drawing.Color.Black, statusColor));
            }

            if (statusCapability.IsCashDrawerOpenCloseMethod)
            {
                // By hand is reported only when both drawers of the pair were opened by hand; any
                // other combination shows By command.
                bool isOpenedByHand = false;
                if (isChannel)
                {
                    isOpenedByHand = starPrinterStatus.Detail.Drawer1OpenedMethod == DrawerOpenedMethod.ByHand && starPrinterStatus.Detail.Drawer3OpenedMethod == DrawerOpenedMethod.ByHand;
                }
                else
                {
                    isOpenedByHand = starPrinterStatus.Detail.Drawer1OpenedMethod == DrawerOpenedMethod.ByHand && starPrinterStatus.Detail.Drawer2OpenedMethod == DrawerOpenedMethod.ByHand;
                }

                string statusString;
                //ByCommand: false ,  ByHand : true 
                statusString = isOpenedByHand ? Properties.Resources.String_ByHand : Properties.Resources.String_ByCommand;

                displays.Add(new TableItem(Properties.Resources.String_CashDrawerOpenCloseMethod, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));
            }

            // Channel 1 always reports external device 1.
            if (statusCapability.IsChannel1)
            {
                string statusString;
                statusString = starPrinterStatus.Detail.ExternalDevice1Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                displays.Add(new TableItem(Properties.Resources.String_Channel_1, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));
            }

            // Under channel allocation this second channel row reports device 3, labelled channel
            // 3 with a green title, and the third channel row below then reports device 2. Without
            // allocation the rows follow the device numbers.
            if (statusCapability.IsChannel2)
            {
                if (isChannel)
                {
                    string statusString;
                    statusString = starPrinterStatus.Detail.ExternalDevice3Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                    displays.Add(new TableItem(Properties.Resources.String_Channel_3, statusString, System.Drawing.Color.Green, System.Drawing.Color.Blue));
                }
                else
                {
                    string statusString;
                    statusString = starPrinterStatus.Detail.ExternalDevice2Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                    displays.Add(new TableItem(Properties.Resources.String_Channel_2, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));
                }
            }

            if (statusCapability.IsExternalDevicePort)
            {
                displays.Add(TableItem.CreateSeparator(Properties.Resources.String_ExternalDevicePortTitle));
            }

            // The external device pair follows the same swap as the cash drawer: drawers 2 and 4
            // with channel allocation, drawers 3 and 4 without. Both signals must be true to show
            // Open.
            if (statusCapability.IsExternalDeviceOpenCloseStatus)
            {
                bool isOpen = false;
                if (isChannel)
                {
                    isOpen = starPrinterStatus.Detail.Drawer2OpenCloseSignal.Value && starPrinterStatus.Detail.Drawer4OpenCloseSignal.Value;
                }
                else
                {
                    isOpen = starPrinterStatus.Detail.Drawer3OpenCloseSignal.Value && starPrinterStatus.Detail.Drawer4OpenCloseSignal.Value;
                }

                string statusString;
                System.Drawing.Color statusColor;
                statusString = isOpen ? Properties.Resources.String_Open : Properties.Resources.String_Closed;
                statusColor = isOpen ? System.Drawing.Color.Red : System.Drawing.Color.Blue;

                displays.Add(new TableItem(Properties.Resources.String_ExternalDeviceOpenCloseSignal, statusString, System.Drawing.Color.Black, statusColor));
            }

            // Uses the same pairing as the open/close signal above, and the row reuses the cash
            // drawer method label.
            if (statusCapability.IsExternalDeviceOpenCloseMethod)
            {
                bool isOpenedByHand = false;
                if (isChannel)
                {
                    isOpenedByHand = starPrinterStatus.Detail.Drawer2OpenedMethod == DrawerOpenedMethod.ByHand && starPrinterStatus.Detail.Drawer4OpenedMethod == DrawerOpenedMethod.ByHand;
                }
                else
                {
                    isOpenedByHand = starPrinterStatus.Detail.Drawer3OpenedMethod == DrawerOpenedMethod.ByHand && starPrinterStatus.Detail.Drawer4OpenedMethod == DrawerOpenedMethod.ByHand;
                }

                string statusString;
                //ByCommand: false ,  ByHand : true 
                statusString = isOpenedByHand ? Properties.Resources.String_ByHand : Properties.Resources.String_ByCommand;

                displays.Add(new TableItem(Properties.Resources.String_CashDrawerOpenCloseMethod, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));

            }

            // Counterpart of the second channel row: with allocation it shows device 2 under the
            // channel 2 label in green.
            if (statusCapability.IsChannel3)
            {
                if (isChannel)
                {
                    string statusString;
                    statusString = starPrinterStatus.Detail.ExternalDevice2Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                    displays.Add(new TableItem(Properties.Resources.String_Channel_2, statusString, System.Drawing.Color.Green, System.Drawing.Color.Blue));
                }
                else
                {
                    string statusString;
                    statusString = starPrinterStatus.Detail.ExternalDevice3Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                    displays.Add(new TableItem(Properties.Resources.String_Channel_3, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));
                }
            }

            // Channel 4 always reports device 4.
            if (statusCapability.IsChannel4)
            {
                string statusString;
                statusString = starPrinterStatus.Detail.ExternalDevice4Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_NotConnected;
                displays.Add(new TableItem(Properties.Resources.String_Channel_4, statusString, System.Drawing.Color.Black, System.Drawing.Color.Blue));
            }
            // Firmware and device information close the table for every model.
            displays.Add(TableItem.CreateSeparator(Properties.Resources.String_FWInformationTitle));
            displays.Add(new TableItem(Properties.Resources.String_FirmwareVersion, firmwareVersion, System.Drawing.Color.Black, System.Drawing.Color.Blue));

            displays.Add(TableItem.CreateSeparator(Properties.Resources.String_DeviceInformationTitle));

            displays.Add(new TableItem(Properties.Resources.String_DeviceModel, printerModel, System.Drawing.Color.Black, System.Drawing.Color.Blue));
            displays.Add(new TableItem(Properties.Resources.String_ProductSerialNumber, productSerialNumber, System.Drawing.Color.Black, System.Drawing.Color.Blue));

            return displays;

        }
        /// <summary>
        /// Runs on the worker thread. It builds the status rows and a warning text: firmware below
        /// the required version adds the dependency warning and the path of the firmware
        /// information file; an empty model name adds the raw firmware version instead; and a newer
        /// published version adds the latest-version lines. The dialog is shown through
        /// Form.Invoke. If anything throws, the dialog still opens, with only the dependency
        /// warning and whatever rows were built.
        /// </summary>
        void ShowPrinterInfoMessage(FirmwareInfoDetail latestFW, string   printerModel, string firmwareVersion, string productSerialNumber, StarPrinterStatus starPrinterStatus, string requiredFirmwareVersion, string starconfig)
        {
            string finalmessage = string.Empty;

            // The firmware information file sits beside the running assembly, and its full path is
            // printed in the warning.
            string path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Properties.Resources.String_FirmwareInfoFileName);
            string firmwaremessage = Properties.Resources.String_FirmwareDependency_Warning + Environment.NewLine + path;

            List<TableItem> statusList = null;
            try
            {
                statusList = CreateDeviceStatusList(printerModel, firmwareVersion, productSerialNumber, starPrinterStatus, starconfig);

                if (!string.IsNullOrEmpty(printerModel))
                {
                    // ファームウェアチェック
                    if (CompareVersions(firmwareVersion, requiredFirmwareVersion) < 0)
                    {
                        finalmessage += Properties.Resources.String_FirmwareDependency_Warning + Environment.NewLine + path;
                    }
                }
                else
                {
                    finalmessage = Properties.Resources.String_Firmware + " : " + firmwareVersion + Environment.NewLine + firmwaremessage;
                }

                if (latestFW != null)
                {
                    // Only a strictly newer MainVersion from the web list adds the update hint; an
                    // equal version adds nothing.
                    if (CompareVersions(firmwareVersion, latestFW.MainVersion) < 0)
                    {
                        finalmessage += Properties.Resources.String_LatestFirmware + " : " + latestFW.MainVersion;
                        finalmessage += System.Environment.NewLine + Properties.Resources.String_CanUpdateFirmware;
                    }
                }
                List<NotificationMessage> messages = new List<NotificationMessage>();
                if (!string.IsNullOrEmpty(finalmessage))
                {
                    messages.Add(new NotificationMessage(finalmessage, MessageType.Warning));
                }

                // Invoke waits until the delegate has finished on the UI thread, so the worker
                // continues only after this call returns.
                mainForm.Form.Invoke(new MethodInvoker(delegate { DeviceStatusDisplay.ShowDialog(Properties.Resources.String_DeviceStatusTitle, statusList, messages, mainForm.Window); }));

            }
            catch (System.Exception)
            {
                {
                    // statusList can still be null here if CreateDeviceStatusList itself threw.
                    finalmessage = firmwaremessage;

                    List<NotificationMessage> messages = new List<NotificationMessage>();
                    if (!string.IsNullOrEmpty(finalmessage))
                    {
                        messages.Add(new NotificationMessage(finalmessage, MessageType.Warning));
                    }

                    mainForm.Form.Invoke(new MethodInvoker(delegate { DeviceStatusDisplay.ShowDialog(Properties.Resources.String_DeviceStatusTitle, statusList, messages, mainForm.Window); }));
                }
            }
        }

        /// <summary>
        /// Shape of the JSON returned by the firmware list service. The DataMember names match the
        /// JSON keys that DataContractJsonSerializer reads in FetchLatestFW.
        /// </summary>
        [DataContract]
        public class FirmwareListInfo
        {
            [DataMember(Name = "FileInfoList")]
            public List<FirmwareInfoDetail> FileInfoList { get; set; }

            [DataMember(Name = "Result")]
            public string Result { get; set; }
        }

        /// <summary>
        /// One firmware entry. Only MainVersion is used, compared with the printer's own version in
        /// ShowPrinterInfoMessage.
        /// </summary>
        [DataContract]
        public class FirmwareInfoDetail
        {
            [DataMember(Name = "FileName")]
            public string FileName { get; set; }

            [DataMember(Name = "MainVersion")]
            public string MainVersion { get; set; }

            [DataMember(Name = "BootVersion")]
            public string BootVersion { get; set; }
        }

        /// <summary>
        /// Looks up the latest firmware for the active model on the web service given by the
        /// FirmwareInfoUrl app setting. The model parameter comes from a fixed mapping of
        /// PrinterModel values, and any other model sends an empty model. Without a network, or
        /// when the request or the JSON parsing fails, it returns null and shows nothing.
        /// </summary>
        FirmwareInfoDetail FetchLatestFW(string firmwareVersion, List<PrinterInterfaceListInformation> printerInterfaceList)
        {
            string model = string.Empty;
            bool ret = false;
            FirmwareListInfo firmwareList = null;
            FirmwareInfoDetail firmwaredetail = null;
            // GetIsNetworkAvailable only checks that some network interface is usable; the request
            // can still fail, and that failure is caught below.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                //WEBでFWを検索する　型式をまずセットしてJSONをゲット
                if (activePrinterConnection.PrinterModel == PrinterModel.MPOP)
                {
                    model = "mPOP";
                    // From firmware 4.0 onward, a listed PortC interface selects a separate model
                    // key; 4.1 with PortC uses it, while 3.9 or a missing PortC keeps the base
                    // key. A non-numeric version part makes CompareVersions throw, which ends the
                    // whole check in CheckConnectionWorker's catch.
                    if (0 <= CompareVersions(firmwareVersion, "4.0") && printerInterfaceList.Contains(PrinterInterfaceListInformation.PortC))
                    {
                        // CIが接続されているのであれば
                        model = "mPOP_POP10CI";
                    }
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.MCPrint2)
                {
                    model = "mC-Print2";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.MCPrint3Special)
                {
                    model = "mC-Print3_MCP30";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.MCPrint3)
                {
                    model = "mC-Print3";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308)
                {
                    model = "mC-Label2";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310)
                {
                    model = "mC-Label3";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.TSP100IVSK1)
                {
                    model = "TSP100IV";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.BSC10II)
                {
                    model = "BSC10II";
                }
                if (activePrinterConnection.PrinterModel == PrinterModel.BSC20)
                {
                    model = "mC-ConnectDrawer";
                }
                // The WebClient is disposed after the request whether or not it succeeded.
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        string url = System.Configuration.ConfigurationManager.AppSettings["FirmwareInfoUrl"] + "FirmwareFileInfoList?model=";
                        url += model;
                        url += "&password=latest";
                        // A blocking call on the worker thread. The query carries the model key
                        // and a fixed password parameter.
                        string jsonoutput = client.DownloadString(url);

                        var serializer = new DataContractJsonSerializer(typeof(FirmwareListInfo));
                        MemoryStream jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonoutput));
                        firmwareList = (FirmwareListInfo)serializer.ReadObject(jsonStream);
                        ret = true;

                    }
                    catch
                    {
                        //通信が出来なかった場合のメッセージはいらないから、返戻しない
                    }
                    // The loop leaves the last entry of the list as the result, so the order the
                    // service returns decides which entry counts as the latest. An empty list
                    // returns null.
                    if (ret && firmwareList.FileInfoList.Count > 0)
                    {
                        for (int i = 0; i <= firmwareList.FileInfoList.Count - 1; i++)
                        {
                            firmwaredetail = firmwareList.FileInfoList[i];
                        }
                    }
                }
            }
            return firmwaredetail;
        }

        /// <summary>
        /// Sends a short connection-check page. The status is read again first, and an error status
        /// throws into the catch, so nothing is sent and the could-not-print box appears. The byte
        /// payload depends on the emulation, and the MCigmaMC310 model gets one more leading line
        /// feed.
        /// </summary>
        void TestPrint()
        {
            try
            {
                if (PrinterConnection.GetStatus(activePrinterConnection.PortName).HasError)
                {
                    throw new Exception();
                }

                byte[] testPrint = null;
                if (activePrinterConnection.PrinterEmulation == PrinterEmulation.StarPRNT)
                {
                    if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310)
                    {
                        testPrint = Encoding.ASCII.GetBytes("\n\n\nStar Micronics Printer Utility\nConnection check print.\n\n\n\x1b" + "d3");
                    }
                    else
                    {
                        testPrint = Encoding.ASCII.GetBytes("\n\nStar Micronics Printer Utility\nConnection check print.\n\x1b" + "d3");
                    }

                }
                else if (activePrinterConnection.PrinterEmulation == PrinterEmulation.StarPRNT_PriceLabel)
                {
                    testPrint = Encoding.ASCII.GetBytes("\n\n\n\nStar Micronics Printer Utility\nConnection check print.\n\x1d" + "VB\0");
                }
                else if (activePrinterConnection.PrinterEmulation == PrinterEmulation.StarLineMode)
                {
                    testPrint = Encoding.ASCII.GetBytes(
                        "\x1b" + "C\n\0" +
                        "\x1b" + "D0200\n\0" +
                        "\x1b" + "PC00;0000,0080,1,1,2,00,02\n\0" +
                        "\x1b" + "PC01;0000,0120,1,1,2,00,02\n\0" +
                        "\x1b" + "B*00\n\0" +
                        "\x1b" + "RC00;MivaDex Printer Utility\n\0" +
                        "\x1b" + "RC01;Connection check print.\n\0" +
                        "\x1b" + "I\n\0");
                }

                // The data is sent through the connection object itself, not through the shared
                // port field.
                activePrinterConnection.SendDataToPrinter(testPrint, true);

            }
            catch (Exception)
            {
                mainForm.Form.Invoke(new MethodInvoker
                (
                    delegate
                    {
                        msgBoxProvider.Show(mainForm.Window,
                            Properties.Resources.String_CouldNotPrint,
                            Properties.Resources.String_MessageBoxCaption_Error,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                ));

            }
            finally
            {
                // Releases and clears the shared port field in the same way as the other port
                // users.
                if (port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        /// <summary>
        /// Compares dotted numeric versions part by part as integers, treating missing parts of the
        /// shorter version as zero. For example, 1.10 against 1.9 gives 1, 4 against 4.0 gives 0,
        /// and 3.9 against 4.0 gives -1. A non-numeric part makes int.Parse throw, and a null
        /// argument throws on Split.
        /// </summary>
        static int CompareVersions(String version1, String version2)
        {
            string[] word1 = version1.Split(new char[] { '.' });
            string[] word2 = version2.Split(new char[] { '.' });

            int length = Math.Max(word1.Length, word2.Length);
            for (int i = 0; i < length; i++)
            {
                int ver1 = (i < word1.Length) ? int.Parse(word1[i]) : 0;
                int ver2 = (i < word2.Length) ? int.Parse(word2[i]) : 0;
                if (ver1 < ver2)
                {
                    return -1;
                }
                else if (ver1 > ver2)
                {
                    return 1;
                }
            }

            return 0;
        }
        /// <summary>
        /// Single port shared by GetPort, GetStatus, WritePort and ReadPort. Each user opens it
        /// with GetPort and, in a finally block, releases it with Factory.I.ReleasePort and sets it
        /// back to null.
        /// </summary>
        MivaDex.StarIO.IPort port;
        /// <summary>
        /// Opens the active connection's port with its port settings and a 5000 ms timeout, and
        /// returns false if the factory gave no port.
        /// </summary>
        bool GetPort()
        {
            port = MivaDex.StarIO.Factory.I.GetPort(activePrinterConnection.PortName, activePrinterConnection.PortSettings, 5 * 1000);

            if (port == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs a port already opened by GetPort. A null port throws PortException, so callers
        /// fall into their catch.
        /// </summary>
        MivaDex.StarIO.StarPrinterStatus GetStatus()
        {
            if (port == null)
            {
                throw new MivaDex.StarIO.PortException(string.Empty);
            }

            return port.GetParsedStatus();
        }

        /// <summary>
        /// Builds a text summary of a status, each item starting on a new line. PrinterModel.BSC20
        /// lists the drawer and four external devices; other models list cover and paper, and
        /// MCigmaMC310 adds the roll position and the detected width. A null status gives an empty
        /// string.
        /// </summary>
        string GetStatusMessage(StarPrinterStatus status)
        {
            string msg = String.Empty;

            if (status == null)
            {
                return msg;
            }
            if (activePrinterConnection.PrinterModel == PrinterModel.BSC20)
            {
                msg += "\n\n" + Properties.Resources.String_CashDrawer + " : " + (status.DrawerOpenCloseSignal ? Properties.Resources.String_Open : Properties.Resources.String_Closed);
                msg += "\n" + Properties.Resources.String_ExternalDevice1 + " : " + (status.Detail.ExternalDevice1Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_Disconnected);
                msg += "\n" + Properties.Resources.String_ExternalDevice2 + " : " + (status.Detail.ExternalDevice2Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_Disconnected);

                msg += "\n" + Properties.Resources.String_ExternalDevice3 + " : " + (status.Detail.ExternalDevice3Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_Disconnected);
                msg += "\n" + Properties.Resources.String_ExternalDevice4 + " : " + (status.Detail.ExternalDevice4Connected.Value ? Properties.Resources.String_Connected : Properties.Resources.String_Disconnected);
            }
            else
            {
                msg += "\n\n" + Properties.Resources.String_Cover + " : " + (status.CoverOpen ? Properties.Resources.String_Open : Properties.Resources.String_Closed);
                msg += "\n" + Properties.Resources.String_Paper + " : " +
                    (status.PaperEmpty ? Properties.Resources.String_Empty : 
                    status.PaperNearEmpty ? Properties.Resources.String_NearEmpty :
                    Properties.Resources.String_Ready);

                if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310)
                {
                    msg += "\n" + Properties.Resources.String_RollPositionError + " : " + (status.Detail.RollPositionError.Value ? Properties.Resources.String_Occurs : Properties.Resources.String_Ready);
                    msg += "\n" + Properties.Resources.String_DetectedPaperWidth + " : ";
                    // Unlike CreateDeviceStatusList, a width code outside 0 to 3 appends nothing
                    // after the label.
                    switch (status.Detail.DetectedPaperWidth)
                    {
                        case 0:
                            msg += "80mm";
                            break;
                        case 1:
                            msg += "58mm";
                            break;
                        case 2:
                            msg += "40mm";
                            break;
                        case 3:
                            msg += "25mm";
                            break;
                        default:
                            break;
                    }

                }
            }
            return msg;
        }

        /// <summary>
        /// Writes the whole buffer, looping because one port write may accept only part of it. A
        /// write of zero bytes throws PortException instead of looping forever. Returns the total
        /// written, for example 10 for a 10-byte buffer accepted as 6 and then 4.
        /// </summary>
        uint WritePort(byte[] data)
        {
            if (port == null)
            {
                throw new MivaDex.StarIO.PortException(string.Empty);
            }

            uint total = 0;

            while (total < data.Length)
            {
                uint written = port.WritePort(data, total, (uint)data.Length - total);

                if (written == 0)
                {
                    throw new MivaDex.StarIO.PortException(string.Empty);
                }

                total += written;
            }

            return total;
        }

        /// <summary>
        /// Polls the port for up to 5000 ms, sleeping 10 ms after each empty read, and returns the
        /// first non-empty read trimmed to its length, at most 64 bytes. Only that first read is
        /// returned, and null means nothing arrived in time.
        /// </summary>
        byte[] ReadPort()
        {
            if (port == null)
            {
                throw new MivaDex.StarIO.PortException("port is null.");
            }

            byte[] buffer = new byte[64];

            uint size = 0;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            var timeout = 5000;

            while (timeout >= stopWatch.ElapsedMilliseconds)
            {
                size = port.ReadPort(ref buffer, 0, (uint)buffer.Length);

                if (size > 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(10);
            }

            if (size == 0)
            {
                return null;
            }

            Array.Resize<byte>(ref buffer, (int)size);

            return buffer;
        }

        /// <summary>
        /// Lets a command parser talk to the printer through the shared port. Its write callback
        /// sends the commands through WritePort, and its read callback returns ReadPort's next
        /// chunk, ignoring the requested size. GetPort must have opened the port first, as
        /// IsNeedToExecuteMediaSetting does.
        /// </summary>
        public void RetrieveInformation(MivaDex.StarCommandManager.CommandParser.CommandParser parser, int timeout)
        {
            parser.RetrieveInformationAsync(
                async (commands, writetimeout) => { WritePort(commands.ToArray()); },
                async size => { return ReadPort(); },
                timeout);
        }

        /// <summary>
        /// Opens the help launcher with one entry for the utility itself, followed by one entry per
        /// loaded utility function, using parallel title, version and file arrays. Entry 0 uses the
        /// executing assembly's version and the PrinterUtility index page under the culture folder.
        /// </summary>
        void WhenHelpRequested()
        {
            string baseUrl;
            string[] titles;
            Version[] versions;
            string[] helpfiles;

            baseUrl = MakeHelpBasePath();

            titles = new string[1 + printerUtilityFns.Length];
            versions = new Version[1 + printerUtilityFns.Length];
            helpfiles = new string[1 + printerUtilityFns.Length];

            titles[0] = Properties.Resources.String_PrinterUtility_HelpTitle;
            versions[0] = Assembly.GetExecutingAssembly().GetName().Version;
            helpfiles[0] = Path.Combine(baseUrl, "PrinterUtility", "index.htm");

            for (int i = 0; i < printerUtilityFns.Length; i++)
            {
                titles[1 + i] = printerUtilityFns[i].Title;
                versions[1 + i] = printerUtilityFns[i].Version;
                // Plain concatenation works here because MakeHelpBasePath ends the base path with
                // a directory separator, and each function's Help path is appended to that folder.
                helpfiles[1 + i] = baseUrl + printerUtilityFns[i].Help;
            }

            IHelpLauncher helpLauncher = InternalFactory.I.New_HelpLauncher();
            helpLauncher.SubscribeLaunchHelpRequestedEvent(WhenLaunchHelpRequested);
            helpLauncher.Show(titles, versions, helpfiles);
        }

        /// <summary>
        /// Opens the chosen help file with the shell open verb, using the application folder as the
        /// working directory. A missing file and a failed start each show their own error. A
        /// returned process handle is disposed at once, which does not close the opened viewer.
        /// </summary>
        void WhenLaunchHelpRequested(string helpFilePath)
        {
            if (File.Exists(helpFilePath) == false)
            {
                msgBoxProvider.Show(Properties.Resources.String_HelpNotAvailable,
                    Properties.Resources.String_MessageBoxCaption_Failure,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            try
            {
                IProcess process = MivaDex.Helpers.Process.Factory.I.New_ProcessStarter().DoFileVerb(helpFilePath, "open", applicationDirectoryPath);
                if (process != null)
                {
                    process.Dispose();
                }
            }
            catch
            {
                msgBoxProvider.Show(Properties.Resources.String_HelpNotShown,
                    Properties.Resources.String_MessageBoxCaption_Failure,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// A return from the connection dialog is handled as a wizard cancel. A return from
        /// anywhere else redraws the menu and the function selection without reloading the
        /// functions.
        /// </summary>
        void WhenReturnToDashboardRequested(MainFormDisplaying displaying)
        {
            if (displaying == MainFormDisplaying.PrinterConnectionDialog)
            {
                WhenPrinterConnectionWizardCanceled();
            }
            else
            {
                DisplayMenubarItems();

                DisplayUtilityFnSelection();
            }
        }

        /// <summary>
        /// Applies the logo store style chosen on the form. The style is set first because
        /// GetExcludeDllName reads it to decide which logo function assembly to leave out, and the
        /// connection is saved afterwards.
        /// </summary>
        void WhenChangeTSP650IILogoStoreModeRequested()
        {
            activePrinterConnection.LogoStoreStyle = mainForm.IsOldStyleLogoStoreType ? LogoStoreStyle.Old : LogoStoreStyle.Rastar;

            DisplayConnectionInformation();

            LoadUtilityFns(GetExcludeDllName());

            DisplayUtilityFnSelection();

            activePrinterConnection.Save();
        }

        /// <summary>
        /// Starts RemoteConfigSetting.exe from the startup folder, passing the port name, the port
        /// settings and a timeout of 5000. Double quotes inside the values are escaped with a
        /// backslash, so a port name a"b is passed as /PortName "a\"b". Any start failure, such as
        /// a missing file, is shown with the exception message.
        /// </summary>
        void WhenRemoteConfigSettingRequested()
        {
            try
            {
                string path;
                path = Path.Combine(Application.StartupPath, "RemoteConfigSetting.exe");

                string arg;
                arg = "/PortName \"" + activePrinterConnection.PortName.Replace("\"", "\\\"") + "\" " + "/PortSettings \"" + activePrinterConnection.PortSettings.Replace("\"", "\\\"") + "\" " + "/Timeout " + "5000";
                System.Diagnostics.Process.Start(path, arg);
            }
            catch (Exception ex)
            {
                msgBoxProvider.Show(ex.Message,
                    Properties.Resources.String_MessageBoxCaption_Failure,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Backing holds the IPrinterUtilityFn that DisplayUtilityFnSelection stored. The menu
        /// stays disabled while the function's view is shown.
        /// </summary>
        void WhenFnSelected(IFnSelector fnSelector)
        {
            IPrinterUtilityFn printerUtilityFn = (IPrinterUtilityFn)fnSelector.Backing;

            mainForm.DisplayMenubarItems(false, false);

            mainForm.DisplayUtilityFn(printerUtilityFn.Title, printerUtilityFn.Display);
        }

        /// <summary>
        /// Handles a cancelled wizard. Normally the connection returns to its rollback point and
        /// the dashboard is rebuilt. A connection created by WhenNewConnectionRequested is removed
        /// instead, and the first remaining connection becomes active; taking index 0 relies on the
        /// connections that were in the list before the new one was appended.
        /// </summary>
        void WhenPrinterConnectionWizardCanceled()
        {
            if (destroyActiveConnectionIfCanceled == false)
            {
                activePrinterConnection.Rollback();

                DisplayMenubarItems();

                DisplayConnectionInformation();

                LoadUtilityFns(GetExcludeDllName());

                DisplayUtilityFnSelection();
            }
            else
            {
                printerConnections.Remove(activePrinterConnection);

                activePrinterConnection = printerConnections[0];
                if (activePrinterConnection.IsNamed)
                {
                    activePrinterConnection.TryRegisterAsActiveConnection();
                }

                DisplayMenubarItems();

                DisplayConnectionInformation();

                LoadUtilityFns(GetExcludeDllName());

                DisplayUtilityFnSelection();
            }
        }
        /// <summary>
        /// Finishes the media setting wizard. Unchanged settings only rebuild the dashboard. An
        /// unnamed connection is offered a name and saved, and a cancel at that prompt stops
        /// without rebuilding. A named connection is saved, SetMediaInitState is repeated while it
        /// answers Retry, and then the dashboard is rebuilt.
        /// </summary>
        void WhenMediaSettingWizardDone()
        {
            if (activePrinterConnection.IsChanged == false)
            {
                // Functions are loaded before the selection is drawn, because
                // DisplayUtilityFnSelection reads printerUtilityFns.
                LoadUtilityFns(GetExcludeDllName());

                DisplayMenubarItems();

                DisplayUtilityFnSelection();
                return;
            }

            string newName;

            if (activePrinterConnection.IsNamed == false)
            {
                string defaultName = GetDefaultName();

                switch (PromptForValidConnectionName(MessageBoxButtons.OKCancel, defaultName, out newName))
                {
                    case DialogResult.Cancel:
                        return;

                    case DialogResult.OK:
                        try
                        {
                            activePrinterConnection.Save(newName);
                        }
                        catch
                        {
                            // A failed save shows an error and returns, leaving the connection
                            // unnamed and the dashboard not rebuilt.
                            msgBoxProvider.Show(Properties.Resources.String_ConnectionNotSaved_TryAgain,
                                Properties.Resources.String_MessageBoxCaption_Failure,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }
                        activePrinterConnection.TryRegisterAsActiveConnection();
                        break;

                    case DialogResult.No:
                        break;
                }

                DisplayMenubarItems();
                DisplayConnectionInformation();

                LoadUtilityFns(GetExcludeDllName());

                DisplayUtilityFnSelection();
                return;
            }

            activePrinterConnection.Save();
            DialogResult response = DialogResult.None;
            // Repeats while SetMediaInitState reports Retry; any other response ends the loop.
            do
            {
                activePrinterConnection.SetMediaInitState(mainForm.Window, true, out response);
            } while (response == DialogResult.Retry);

            DisplayMenubarItems();

            DisplayConnectionInformation();

            LoadUtilityFns(GetExcludeDllName());

            DisplayUtilityFnSelection();
        }

        /// <summary>
        /// Finishes the connection wizard. It names or saves the connection in the same way as
        /// WhenMediaSettingWizardDone, runs the media init loop for named label models and rebuilds
        /// the dashboard. For a connection created in this session it then shows a driver
        /// installation hint and, if a label printer reports an unset media state, opens the media
        /// setting wizard.
        /// </summary>
        void WhenPrinterConnectionWizardDone()
        {
            string newName;

            // With nothing changed, this only reloads the functions and shows the dashboard, and
            // newConnection keeps its value.
            if (activePrinterConnection.IsChanged == false)
            {
                LoadUtilityFns(GetExcludeDllName());

                DisplayMenubarItems();

                DisplayUtilityFnSelection();
                return;
            }

            if (activePrinterConnection.IsNamed == false)
            {
                string defaultName = GetDefaultName();

                switch (PromptForValidConnectionName(MessageBoxButtons.OKCancel, defaultName, out newName))
                {
                    case DialogResult.Cancel:
                        // Cancelling the name prompt returns before the newConnection block, so
                        // the hint and the media check wait for a later completion of the wizard.
                        return;

                    case DialogResult.OK:
                        try
                        {
                            activePrinterConnection.Save(newName);
                        }
                        catch
                        {
                            msgBoxProvider.Show(Properties.Resources.String_ConnectionNotSaved_TryAgain,
                                Properties.Resources.String_MessageBoxCaption_Failure,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }
                        activePrinterConnection.TryRegisterAsActiveConnection();
                        break;

                    case DialogResult.No:
                        break;
                }

                DisplayMenubarItems();
                DisplayConnectionInformation();
                LoadUtilityFns(GetExcludeDllName());
                DisplayUtilityFnSelection();
            }
            else
            {
                activePrinterConnection.Save();
                // Only the two label models run the media init loop after saving.
                if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310 || activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308)
                {
                    DialogResult response = DialogResult.None;
                    do
                    {
                        activePrinterConnection.SetMediaInitState(mainForm.Window, true, out response);
                    } while (response == DialogResult.Retry);

                }
                DisplayMenubarItems();
                DisplayConnectionInformation();
                LoadUtilityFns(GetExcludeDllName());
                DisplayUtilityFnSelection();
            }
            if (newConnection == true)
            {
                // The driver hint applies to StarPRNT emulation and to the SM_L200 and SM_L300
                // models. The message depends on the model group, and PrinterModel.BSC20 gets
                // none.
                if (activePrinterConnection.PrinterEmulation == PrinterEmulation.StarPRNT ||
    activePrinterConnection.PrinterModel == PrinterModel.SM_L200 ||
    activePrinterConnection.PrinterModel == PrinterModel.SM_L300)
                {
                    // Port names of six or more characters that start with USBPRN or USBVEN,
                    // compared in upper case, get no hint, and shorter port names always get one.
                    // For example, usbprn:x is skipped, while a five-character port name still
                    // gets the hint.
                    if (activePrinterConnection.PortName.Length >= 6)
                    {
                        if (activePrinterConnection.PortName.Substring(0, 6).ToUpper() != "USBPRN" &&
                                activePrinterConnection.PortName.Substring(0, 6).ToUpper() != "USBVEN")
                        {
                            if(activePrinterConnection.PrinterModel == PrinterModel.MPOP ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint2 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint3Special ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint3 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310 ||
                                activePrinterConnection.PrinterModel == PrinterModel.TSP100IVSK1 ||
                                activePrinterConnection.PrinterModel == PrinterModel.BSC10II)
                            {
                                msgBoxProvider.Show(
                                    Properties.Resources.String_InstallDriverFromQueue_MCP,
                                    Properties.Resources.String_PrinterUtility,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                            else if (activePrinterConnection.PrinterModel == PrinterModel.TSP043 ||
                                activePrinterConnection.PrinterModel == PrinterModel.TSP043B1 ||
                                activePrinterConnection.PrinterModel == PrinterModel.BSC10BR ||
                                activePrinterConnection.PrinterModel == PrinterModel.SK1_200 ||
                                activePrinterConnection.PrinterModel == PrinterModel.SK1_200_Presenter ||
                                activePrinterConnection.PrinterModel == PrinterModel.SK1_300 ||
                                activePrinterConnection.PrinterModel == PrinterModel.SK1_300_Presenter)
                            {
                                msgBoxProvider.Show(
                                    Properties.Resources.String_InstallDriverFromQueue_NoOPOS_NoSMCS,
                                    Properties.Resources.String_PrinterUtility,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                            else if (activePrinterConnection.PrinterModel == PrinterModel.BSC10)
                            {
                                msgBoxProvider.Show(
                                    Properties.Resources.String_InstallDriverFromQueue_NoSMCS,
                                    Properties.Resources.String_PrinterUtility,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                            else if (activePrinterConnection.PrinterModel != PrinterModel.BSC20)
                            {
                                msgBoxProvider.Show(
                                    Properties.Resources.String_InstallDriverFromQueue,
                                    Properties.Resources.String_PrinterUtility,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                        }
                    }
                    else
                    {
                        if (activePrinterConnection.PrinterModel == PrinterModel.MPOP ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint2 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint3Special ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCPrint3 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308 ||
                                activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310 ||
                                activePrinterConnection.PrinterModel == PrinterModel.TSP100IVSK1 ||
                                activePrinterConnection.PrinterModel == PrinterModel.BSC10II)
                        {
                            msgBoxProvider.Show(
                                Properties.Resources.String_InstallDriverFromQueue_MCP,
                                Properties.Resources.String_PrinterUtility,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        else if (activePrinterConnection.PrinterModel == PrinterModel.TSP043 ||
                           activePrinterConnection.PrinterModel == PrinterModel.TSP043B1 ||
                           activePrinterConnection.PrinterModel == PrinterModel.BSC10BR ||
                           activePrinterConnection.PrinterModel == PrinterModel.SK1_200 ||
                           activePrinterConnection.PrinterModel == PrinterModel.SK1_200_Presenter ||
                           activePrinterConnection.PrinterModel == PrinterModel.SK1_300 ||
                           activePrinterConnection.PrinterModel == PrinterModel.SK1_300_Presenter)
                        {
                            msgBoxProvider.Show(
                                Properties.Resources.String_InstallDriverFromQueue_NoOPOS_NoSMCS,
                                Properties.Resources.String_PrinterUtility,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        else if (activePrinterConnection.PrinterModel == PrinterModel.BSC10)
                        {
                            msgBoxProvider.Show(
                                Properties.Resources.String_InstallDriverFromQueue_NoSMCS,
                                Properties.Resources.String_PrinterUtility,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        else if (activePrinterConnection.PrinterModel != PrinterModel.BSC20)
                        {
                            msgBoxProvider.Show(
                                Properties.Resources.String_InstallDriverFromQueue,
                                Properties.Resources.String_PrinterUtility,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                    }
                }
                // Cleared before the media check, so the next completed connection wizard does not
                // show the hint again.
                newConnection = false;

                try
                {
                    // A port failure during the check is shown as a port exception message, and
                    // the dashboard already drawn stays in place.
                    if (IsNeedToExecuteMediaSetting())
                    {
                        DisplayMediaSettingWizard(ExistsPrinterConnection(), false);
                    }
                }
                catch (Exception)
                {
                    msgBoxProvider.Show(Properties.Resources.String_PortException,
                        Properties.Resources.String_MessageBoxCaption_Failure,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

        }

        /// <summary>
        /// Returns true only for the two label models, and only when the printer reports an unset
        /// media init state. It opens the shared port and asks through MediaInitStateParser. A port
        /// that cannot be opened throws, and every exception reaches the caller after the port has
        /// been released.
        /// </summary>
        bool IsNeedToExecuteMediaSetting()
        {
            bool result = false;

            if (activePrinterConnection.PrinterModel != PrinterModel.MCigmaMC310 &&
                activePrinterConnection.PrinterModel != PrinterModel.MCigmaMC308)
            {
                return result;
            }

            try
            {
                if (GetPort() == false)
                {
                    throw new Exception();
                }

                MediaInitStateParser parser = new MediaInitStateParser();
                RetrieveInformation(parser, 5 * 1000);
                if (parser.State == MediaInitState.Unset)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

            }
            catch (Exception)
            {
                // Rethrown unchanged; the finally block below still releases the port before the
                // caller sees the exception.
                throw;
            }
            finally
            {
                if (port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Called by the active connection while a wizard is running. It redraws the connection
        /// details, and for the four listed media setting failures it opens the paper position
        /// wizard with that result.
        /// </summary>
        void WhenPrinterConnectionChanged(IPrinterConnection printerConnection)
        {
            DisplayConnectionInformation();

            if (printerConnection.MediaSettingResult == MediaSettingResult.ModelError ||
                printerConnection.MediaSettingResult == MediaSettingResult.UnSupportedMedia ||
                printerConnection.MediaSettingResult == MediaSettingResult.VerticalCalibrationError ||
                printerConnection.MediaSettingResult == MediaSettingResult.NotEnoughRoom)
            {
                DisplayAdjustPaperPositionWizard(ExistsPrinterConnection(), false, printerConnection.MediaSettingResult);
            }
        }

        /// <summary>
        /// Overload that suggests an empty name.
        /// </summary>
        DialogResult PromptForValidConnectionName(MessageBoxButtons buttons, out string name)
        {
            return PromptForValidConnectionName(buttons, "", out name);
        }

        /// <summary>
        /// Asks for a connection name and checks it. OKCancel uses the plain prompt, while other
        /// button sets use the save/use/return prompt and pass Cancel and No straight back. A name
        /// containing a backslash, a reserved name, or a name already used by any listed connection
        /// ignoring case (Front against FRONT) shows a warning and returns Cancel, so callers treat
        /// it like a user cancel. A valid name returns OK for OKCancel and Yes otherwise.
        /// </summary>
        DialogResult PromptForValidConnectionName(MessageBoxButtons buttons, string defaultName, out string name)
        {
            DialogResult result = DialogResult.None;

            if (buttons == MessageBoxButtons.OKCancel)
            {
                if (inputBoxProvider.ShowInputBox(Properties.Resources.String_ConnectionName_Prompt, Properties.Resources.String_PrinterUtility, defaultName, false, buttons, out name) == DialogResult.Cancel)
                {
                    return DialogResult.Cancel;
                }
            }
            else
            {
                result = inputBoxProvider.ShowInputBox(Properties.Resources.String_ConnectionName_Save_Use_ReturnToWizard_Prompt, Properties.Resources.String_PrinterUtility, defaultName, false, buttons, out name);
                switch (result)
                {
                    case DialogResult.Cancel:
                        return DialogResult.Cancel;
                    case DialogResult.No:
                        return DialogResult.No;
                }
            }

            if (name.Contains(@"\") == true)
            {
                msgBoxProvider.Show(Properties.Resources.String_ConnectionName_InvalidCharacter,
                    Properties.Resources.String_MessageBoxCaption_Failure,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return DialogResult.Cancel;
            }

            if (PrinterConnection.IsConnectionNameAcceptable(name) == false)
            {
                msgBoxProvider.Show(Properties.Resources.String_ConnectionName_IsReserved,
                    Properties.Resources.String_MessageBoxCaption_Warning,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return DialogResult.Cancel;
            }

            foreach (IManagedPrinterConnection connection in printerConnections)
            {
                if (connection.Name.ToUpper() == name.ToUpper())
                {
                    msgBoxProvider.Show(Properties.Resources.String_ConnectionName_IsTaken,
                        Properties.Resources.String_MessageBoxCaption_Warning,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return DialogResult.Cancel;
                }
            }
            if (buttons == MessageBoxButtons.OKCancel)
            {
                return DialogResult.OK;
            }
            return DialogResult.Yes;
            // 'No' can be returned after 'ReturnToWizard' button pushed.
        }

        /// <summary>
        /// Enables the two optional menu entries from the active model: the JPOPS entry only for
        /// TSP650II, and the portable supporter entry for the six listed models.
        /// </summary>
        void DisplayMenubarItems()
        {
            bool supportJPOPS = false;
            bool portableSupporterFn = false;
            if (activePrinterConnection.PrinterModel == PrinterModel.TSP650II)
            {
                supportJPOPS = true;
            }

            if (activePrinterConnection.PrinterModel == PrinterModel.MCPrint2
                || activePrinterConnection.PrinterModel == PrinterModel.MCPrint3Special
                || activePrinterConnection.PrinterModel == PrinterModel.MCPrint3
                || activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308
                || activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310
                || activePrinterConnection.PrinterModel == PrinterModel.TSP100IVSK1)

            {
                portableSupporterFn = true;
            }

            mainForm.DisplayMenubarItems(supportJPOPS, portableSupporterFn);
        }

        /// <summary>
        /// Refreshes the connection list and the details panel for the active connection. Names are
        /// listed in printerConnections order, and the active connection is selected.
        /// </summary>
        void DisplayConnectionInformation()
        {
            List<string> connectionNames = new List<string>();

            foreach (var connection in printerConnections)
            {
                connectionNames.Add(connection.Name);
            }

            mainForm.ListConnections(connectionNames.ToArray());

            mainForm.SelectConnection(activePrinterConnection.Name);

            Bitmap printerModelImage;
            string printerModelName;
            string printerEmulation;
            string interfaceType;
            string portName;
            string portSettings;
            LogoStoreStyle logoStoreStyle;

            printerModelImage = MivaDex.PrinterUtility.PrinterConnectionWizard.ResourcesMapper.GetPrinterModelPicture(activePrinterConnection.PrinterModel);
            printerModelName = PrinterModelEnumMapper.MapValue(activePrinterConnection.PrinterModel);
            printerEmulation = PrinterEmulationEnumMapper.MapValue(activePrinterConnection.PrinterEmulation);
            // A connection without an interface shows an empty interface text.
            interfaceType = activePrinterConnection.InterfaceType == InterfaceType.NoInterface ? string.Empty : InterfaceTypeEnumMapper.MapDisplayValue(activePrinterConnection.InterfaceType);
            portName = MakePrettyPortName(activePrinterConnection.InterfaceType, activePrinterConnection.PortName);
            portSettings = activePrinterConnection.PortSettings;
            logoStoreStyle = activePrinterConnection.LogoStoreStyle;
            // For price label emulation a ;escpos suffix is added to the port settings once and
            // kept on the connection, and GetPort later passes those settings to the port factory.
            // The local portSettings was read above, so the call that adds the suffix still
            // displays the settings without it.
            if (activePrinterConnection.PrinterEmulation == PrinterEmulation.StarPRNT_PriceLabel && (!activePrinterConnection.PortSettings.Contains(";escpos")))
            {
                activePrinterConnection.PortSettings = activePrinterConnection.PortSettings + ";escpos";
            }


            mainForm.ShowPrinterConnection(printerModelImage, printerModelName, printerEmulation, interfaceType, portName, portSettings, logoStoreStyle);
        }

        /// <summary>
        /// Shortens a port name for display by dropping a fixed-length prefix: 7 characters for USB
        /// and BLE, and 4 for Ethernet. A name no longer than the prefix gives an empty string; for
        /// example, USBPRN:Printer1 becomes Printer1. Serial, Bluetooth and all other types show
        /// the name unchanged.
        /// </summary>
        public static string MakePrettyPortName(InterfaceType interfaceType, string portName)
        {
            switch (interfaceType)
            {
                case InterfaceType.RS232C:
                    return portName;
                case InterfaceType.Bluetooth:
                    return portName;
                case InterfaceType.USB:
                    return portName.Length > 7 ? portName.Substring(7) : "";
                case InterfaceType.BluetoothLowEnergy:
                    return portName.Length > 7 ? portName.Substring(7) : "";
                case InterfaceType.Ethernet:
                    return portName.Length > 4 ? portName.Substring(4) : "";
                default:
                    return portName;
            }

        }

        /// <summary>
        /// Finds the help folder for the UI culture, trying the culture itself and then each parent
        /// under the application folder; for ja-JP it tries ja-JP and then ja. If none of those
        /// folders exists, it falls back to the en folder without checking it. The result always
        /// ends with a directory separator.
        /// </summary>
        string MakeHelpBasePath()
        {
            string basePath = null;
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;

            while (uiCulture != CultureInfo.InvariantCulture)
            {
                basePath = Path.Combine(applicationDirectoryPath, uiCulture.Name) + Path.DirectorySeparatorChar;

                if (Directory.Exists(basePath))
                {
                    break;
                }

                basePath = null;

                uiCulture = uiCulture.Parent;
            }

            if (basePath == null)
            {
                basePath = Path.Combine(applicationDirectoryPath, "en") + Path.DirectorySeparatorChar;
            }

            return basePath;
        }

        /// <summary>
        /// Builds one selector control per loaded function, each subscribed to WhenFnSelected, and
        /// passes them to the form with three more inputs: whether the save control shows (unnamed
        /// or changed connection), whether the label-model maintenance notice is used, and the
        /// current maintenance state. GetMaintenanceNotificationState opens the printer port for
        /// label models, so each redraw for those models talks to the printer.
        /// </summary>
        void DisplayUtilityFnSelection()
        {
            bool showinstaller = false;

            List<Control> controls = new List<Control>();
            foreach (IPrinterUtilityFn printerUtilityFn in printerUtilityFns)
            {
                IFnSelector fnSelector = InternalFactory.I.New_FnSelector();
                fnSelector.Title = printerUtilityFn.Title;
                fnSelector.Description = printerUtilityFn.Description;
                fnSelector.Backing = printerUtilityFn;
                fnSelector.SubscribeFnSelectedEvent(WhenFnSelected);
                controls.Add(fnSelector.Control);
            }

            // DisplaySMCSPictureBox always receives false here.
            mainForm.DisplaySMCSPictureBox(showinstaller);
            // メンテナンスの場合はマルチブートのところに通知を表示する
            bool displayMultiBootImageAsNotification = false;
            bool isSupportedMaintenanceMultiBootImageAsNotification = false;
            if (activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC310 || activePrinterConnection.PrinterModel == PrinterModel.MCigmaMC308)
            {
                displayMultiBootImageAsNotification = true;
                isSupportedMaintenanceMultiBootImageAsNotification = true;
            }
            mainForm.IsSupportedMaintenanceNotification = isSupportedMaintenanceMultiBootImageAsNotification;
            mainForm.DisplayUtilityFnSelection(controls.ToArray(), (activePrinterConnection.IsNamed == false || activePrinterConnection.IsChanged == true), displayMultiBootImageAsNotification, GetMaintenanceNotificationState());
        }

        /// <summary>
        /// Jumps from the maintenance notice to the first function whose Display converts to a
        /// string containing Maintenance. If no function matches, nothing happens.
        /// </summary>
        void WhenClickedMaintenanceLabelRequested()
        {
            foreach (IPrinterUtilityFn printerUtilityFn in printerUtilityFns)
            {
                if (printerUtilityFn.Display.ToString().Contains("Maintenance"))
                {
                    mainForm.DisplayMenubarItems(false, false);

                    mainForm.DisplayUtilityFn(printerUtilityFn.Title, printerUtilityFn.Display);
                    return;
                }
            }
        }

        /// <summary>
        /// Shared setup used by all three wizards: store the cancel behaviour, subscribe
        /// WhenPrinterConnectionChanged, set a rollback point, then build the wizard on the active
        /// connection and hand its view to the form. This variant sends completion to
        /// WhenPrinterConnectionWizardDone.
        /// </summary>
        void DisplayPrinterConnectionWizard(bool allowCancellation, bool _destroyActiveConnectionIfCanceled)
        {
            destroyActiveConnectionIfCanceled = _destroyActiveConnectionIfCanceled;

            activePrinterConnection.SubscribePrinterConnectionChangedEvent(WhenPrinterConnectionChanged);
            activePrinterConnection.SetRollbackPoint();

            IWizard wizard = MivaDex.PrinterUtility.PrinterConnectionWizard.Factory.I.New_PrinterConnectionWizard(false, allowCancellation, activePrinterConnection);
            wizard.SubscribeWizardCanceledEvent(WhenPrinterConnectionWizardCanceled);
            wizard.SubscribeWizardDoneEvent(WhenPrinterConnectionWizardDone);

            mainForm.DisplayPrinterConnectionWizard(wizard.View, allowCancellation);
        }

        /// <summary>
        /// Same as DisplayPrinterConnectionWizard, except that the wizard starts from media setting
        /// with the Init result and its completion goes to WhenMediaSettingWizardDone. A cancel
        /// still goes to WhenPrinterConnectionWizardCanceled.
        /// </summary>
        void DisplayMediaSettingWizard(bool allowCancellation, bool _destroyActiveConnectionIfCanceled)
        {
            destroyActiveConnectionIfCanceled = _destroyActiveConnectionIfCanceled;

            activePrinterConnection.SubscribePrinterConnectionChangedEvent(WhenPrinterConnectionChanged);
            activePrinterConnection.SetRollbackPoint();

            // clear media setting result
            IWizard wizard = MivaDex.PrinterUtility.PrinterConnectionWizard.Factory.I.New_PrinterConnectionWizard(
                false,
                allowCancellation,
                activePrinterConnection,
                MediaSettingResult.Init);
            wizard.SubscribeWizardCanceledEvent(WhenPrinterConnectionWizardCanceled);
            wizard.SubscribeWizardDoneEvent(WhenMediaSettingWizardDone);

            mainForm.DisplayPrinterConnectionWizard(wizard.View, allowCancellation);
        }

        /// <summary>
        /// Starts the wizard with the failed media setting result passed in by
        /// WhenPrinterConnectionChanged. Completion is handled in the same way as for the media
        /// setting wizard.
        /// </summary>
        void DisplayAdjustPaperPositionWizard(bool allowCancellation, bool _destroyActiveConnectionIfCanceled, MediaSettingResult mediaSettingResult)
        {
            destroyActiveConnectionIfCanceled = _destroyActiveConnectionIfCanceled;

            activePrinterConnection.SubscribePrinterConnectionChangedEvent(WhenPrinterConnectionChanged);
            activePrinterConnection.SetRollbackPoint();

            IWizard wizard = MivaDex.PrinterUtility.PrinterConnectionWizard.Factory.I.New_PrinterConnectionWizard(
                false,
                allowCancellation,
                activePrinterConnection,
                mediaSettingResult);
            wizard.SubscribeWizardCanceledEvent(WhenPrinterConnectionWizardCanceled);
            wizard.SubscribeWizardDoneEvent(WhenMediaSettingWizardDone);

            mainForm.DisplayPrinterConnectionWizard(wizard.View, allowCancellation);
        }

        void LoadUtilityFns()
        {
            printerUtilityFns = printerUtilityFnCollector.GetPrinterUtilityFns(applicationDirectoryPath, activePrinterConnection);
        }

        /// <summary>
        /// Replaces printerUtilityFns with the functions found in the application folder for the
        /// active connection, leaving out the assembly names given.
        /// </summary>
        void LoadUtilityFns(string[] excludePattern)
        {
            printerUtilityFns = printerUtilityFnCollector.GetPrinterUtilityFns(applicationDirectoryPath, activePrinterConnection, excludePattern);
        }

        /// <summary>
        /// Only TSP650II has exclusions. The Old logo style leaves out LogoStoreFn2.dll and any
        /// other style leaves out LogoStoreFn.dll, so exactly one of the two logo functions loads.
        /// Every other model excludes nothing.
        /// </summary>
        string[] GetExcludeDllName()
        {
            var result = new List<string>();

            // TSP650II対応用
            if (activePrinterConnection.PrinterModel == PrinterModel.TSP650II)
            {
                if (activePrinterConnection.LogoStoreStyle == LogoStoreStyle.Old)
                {
                    result.Add("MivaDex.PrinterUtility.LogoStoreFn2.dll");
                }
                else
                {
                    result.Add("MivaDex.PrinterUtility.LogoStoreFn.dll");
                }
            }

            return result.ToArray();
        }

        // 新規接続、編集その名前を変更するときのデフォルトの名前を返す
        string GetDefaultName()
        {
            // Builds the model name, a dash and a port part; a USB port USBPRN:Printer1 adds
            // USB:Printer1. Ethernet drops four characters and USB and BLE drop seven, while the
            // other listed types keep the whole port name. An interface type not listed leaves
            // only the model name and the dash. A port name shorter than the dropped length makes
            // Substring throw ArgumentOutOfRangeException to the caller.
            var result = PrinterModelEnumMapper.MapValue(activePrinterConnection.PrinterModel) + "-";

            switch (activePrinterConnection.InterfaceType)
            {
                case InterfaceType.Ethernet:
                    result += "Ethernet:" + activePrinterConnection.PortName.Substring(4);
                    break;
                case InterfaceType.USB:
                    result += "USB:" + activePrinterConnection.PortName.Substring(7);
                    break;
                case InterfaceType.Bluetooth:
                    result += activePrinterConnection.PortName;
                    break;
                case InterfaceType.RS232C:
                    result += activePrinterConnection.PortName;
                    break;
                case InterfaceType.PrinterDriver:
                    result += activePrinterConnection.PortName;
                    break;
                case InterfaceType.BluetoothLowEnergy:
                    result += activePrinterConnection.PortName.Substring(7);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Minimum firmware version for each firmware-reported model name, compared in
        /// ShowPrinterInfoMessage. A name not in the list gets 0.0, which no ordinary version falls
        /// below, so no warning is shown for it.
        /// </summary>
        string GetRequiredFirmwareVersion(string printerModel)
        {
            string requiredFirmwareVersion = "0.0";

            switch (printerModel)
            {
                case "SP500":
                    requiredFirmwareVersion = "4.0";
                    break;
                case "SP700":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "TSP700II":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "TUP500":
                    requiredFirmwareVersion = "3.2";
                    break;
                case "TUP900":
                    requiredFirmwareVersion = "4.5";
                    break;
                case "BSC10":
                    requiredFirmwareVersion = "1.3";
                    break;
                case "BSC10BR":
                    requiredFirmwareVersion = "1.3";
                    break;
                case "TSP043B1N":
                    requiredFirmwareVersion = "1.3";
                    break;
                case "TSP800II":
                    requiredFirmwareVersion = "1.2";
                    break;
                case "FVP10":
                    requiredFirmwareVersion = "1.2";
                    break;
                case "TSP650II":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "BSC10 LAN":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "TSP043B1N LAN":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SM_T300i":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "SM_T300":
                    requiredFirmwareVersion = "4.0";
                    break;
                case "SM_T400i":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "SM_L200":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SM_L204":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SM_L300":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SM_L304":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SM_S210i":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "SM_S220i":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "SM_S230i":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SAC10":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "POP10":
                    requiredFirmwareVersion = "1.1";
                    break;
                case "MCP20":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "MCP30":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "MCP31":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "mC-Label2":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "mC-Label3":
                    requiredFirmwareVersion = "1.1";
                    break;
                case "SK1_200":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK1_200_Presenter":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK1_300":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK1_300_Presenter":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK1_41":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK1_41_Presenter":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "SK5_31_Presenter":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "BSC20":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "TSP100IV":
                    requiredFirmwareVersion = "1.0";
                    break;
                case "BSC10II":
                    requiredFirmwareVersion = "3.0";
                    break;
                case "mC-ConnectDrawer":
                    requiredFirmwareVersion = "1.0";
                    break;
            }
            return requiredFirmwareVersion;
        }

        /// <summary>
        /// Splits a firmware string into a model and a version. The model is the first entry of the
        /// prefix list that the string starts with, and four short codes are renamed to full model
        /// names; with no match the method returns false with version 0.0. For the two renamed
        /// serial models the version is taken around the last dot, and for all others from the
        /// digits and dots after Ver.
        /// </summary>
        bool parseFirmwareString(string firmwareString, out string printerModel, out string firmwareVersion)
        {
            // 型番
            string[] printerNameArray = new string[]
            {
                "BSC10 LAN",
                "TSP043B1N LAN",
                "TSP043 LAN",
                "S5",
                "S7",
                "TSP650II",
                "TSP700II",
                "TSP800II",
                "FVP10",
                "TB5",
                "TB9",
                "BSC10",
                "TSP043B1N",
                "TSP043",
                "BSC10BR",
                "SM-T300I",
                "SM-T400I",
                "SM-L200",
                "SM-L300",
                "SM-L304",
                "SM-S210I",
                "SM-S220I",
                "SM-S230I",
                "SAC10",
                "POP10",
                "mC-Print2",
                "mC-Print3",
                "mC-Print3",
                "mC-Label2",
                "mC-Label3",
                "SK1",
                "SK1",
                "SK1",
                "SK1",
                "SK1",
                "SK1",
                "SK5",
                "BSC20",
                "TSP100IV",
                "BSC10II",
                "mC-ConnectDrawer"
            };

            bool modelFind = false;

            string find = string.Empty;

            // The first match in list order wins, which is why the LAN entries sit before their
            // shorter names.
            for (int i = 0; i < printerNameArray.Length; i++)
            {
                if (firmwareString.StartsWith(printerNameArray[i]))
                {
                    find = printerNameArray[i];
                    modelFind = true;
                    break;
                }
            }

            switch (find)
            {
                case "S5":
                    printerModel = "SP500";
                    break;
                case "S7":
                    printerModel = "SP700";
                    break;
                case "TB5":
                    printerModel = "TUP500";
                    break;
                case "TB9":
                    printerModel = "TUP900";
                    break;
                default:
                    printerModel = find;
                    break;
            }

            if (modelFind == false)
            {
                // バージョンナンバー
                firmwareVersion = "0.0";
                return false;
            }

            string restString = string.Empty;

            // ファームバージョン
            if (printerModel == "SP500" || printerModel == "SP700")
            {
                if (firmwareString.Contains(".") == false)
                {
                    // バージョンナンバー
                    firmwareVersion = "0.0";
                    return false;
                }

                int positionOfDot = firmwareString.LastIndexOf('.');
                firmwareVersion = firmwareString.Substring(positionOfDot - 1);
            }
            else
            {

                // For example, text containing Ver1.2 yields 1.2, and text without Ver returns
                // false with 0.0.
                Match m = Regex.Match(firmwareString, "Ver([\\d\\.]+)");
                if (m.Success)
                {
                    // バージョンナンバー
                    firmwareVersion = m.Groups[1].Value;
                }
                else
                {
                    // バージョンナンバー
                    firmwareVersion = "0.0";
                    return false;
                }
            }

            // リリースバージョンの確認が終わったので数値変換
            CultureInfo currentCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The thread culture is switched to en-US around the parse, so a dot counts as the
            // decimal separator, and the saved culture is restored afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            float releaseNumber = 0;
            bool returnValue = float.TryParse(restString, out releaseNumber);

            System.Threading.Thread.CurrentThread.CurrentCulture = currentCI;
            return returnValue;
        }
    }
}
