/*
 * Declares the main window's contract for a presenter. Each user request has its own delegate,
 * taking no argument or one, and its own Subscribe method so handlers can be attached. Display
 * methods let the presenter show the saved connections, the current printer details, a wizard
 * page, the function tiles or one function. The form also exposes its Form and an IWin32Window,
 * the type WinForms dialogs accept as an owner. Message boxes go through ShowMessageBox so results
 * come back as a DialogResult.
 */
using System.Windows.Forms;
using System.Drawing;
using PrinterUtilityFn = MivaDex.PrinterUtility.PrinterUtilityFn;

namespace MivaDex.PrinterUtility
{
	#region Main Form
	internal delegate void MainWindowLoadedEventHandler();

	internal delegate void LoadConnectionRequestedEventHandler(string name);

	internal delegate void ChangeConnectionRequestedEventHandler();

	internal delegate void SaveConnectionRequestedEventHandler();

	internal delegate void RenameConnectionRequestedEventHandler();

	internal delegate void DeleteConnectionRequestedEventHandler();

	internal delegate void NewConnectionRequestedEventHandler();

	internal delegate void CheckConnectionRequestedEventHandler();

	internal delegate void HelpRequestedEventHandler();

	/// <summary>
	/// Apart from loading a connection by name, this is the only request delegate that carries an
	/// argument, a MainFormDisplaying value.
	/// </summary>
	internal delegate void ReturnToDashboardRequestedEventHandler(MainFormDisplaying displaying);

	internal delegate void ChangeTSP650IILogoStoreModeEventHandler();

	internal delegate void RunRemoteConfigSettingRequestedEventHandler();
	
	internal delegate void ChangeMediaTypeRequestedEventHandler();

	internal delegate void ClickedMaintenanceLabelEventHandler();

	internal interface IMainForm
	{
		Form Form { get; }
		IWin32Window Window { get; }
		void SubscribeMainWindowLoadedRequestedEvent(MainWindowLoadedEventHandler handler);
		void SubscribeLoadConnectionRequestedEvent(LoadConnectionRequestedEventHandler handler);
		void SubscribeChangeConnectionRequestedEvent(ChangeConnectionRequestedEventHandler handler);
		void SubscribeSaveConnectionRequestedEvent(SaveConnectionRequestedEventHandler handler);
		void SubscribeRenameConnectionRequestedEvent(RenameConnectionRequestedEventHandler handler);
		void SubscribeDeleteConnectionRequestedEvent(DeleteConnectionRequestedEventHandler handler);
		void SubscribeNewConnectionRequestedEvent(NewConnectionRequestedEventHandler handler);
		void SubscribeCheckConnectionRequestedEvent(CheckConnectionRequestedEventHandler handler);
		void SubscribeHelpRequestedEvent(HelpRequestedEventHandler handler);
		void SubscribeReturnToDashboardRequestedEvent(ReturnToDashboardRequestedEventHandler handler);
		void SubscribeChangeTSP650IILogoStoreModeEvent(ChangeTSP650IILogoStoreModeEventHandler handler);
		void SubscribeRunRemoteConfigSettingRequestedEvent(RunRemoteConfigSettingRequestedEventHandler handler);
		void SubscribeChangeMediaTypeRequestedEventHandler(ChangeMediaTypeRequestedEventHandler handler);
		void SubscribeClickedMaintenanceLabelEventHandler(ClickedMaintenanceLabelEventHandler handler);
		/// <summary>
		/// Receives the connection already reduced to an image, display strings and a logo store
		/// style.
		/// </summary>
		void ShowPrinterConnection(Bitmap printerModelImage, string printerModel, string printerEmulation, string interfaceType, string portName, string portSettings, PrinterUtilityFn.LogoStoreStyle logoStoreStyle);
		void ListConnections(string[] names);
		void SelectConnection(string name);
		void HideSaveConnectionControl();
		void DisplayPrinterConnectionWizard(Control control, bool allowESCClosure);
		/// <summary>
		/// The tiles arrive as plain Controls, while flags and a MainPresenter maintenance state
		/// control the extra items.
		/// </summary>
		void DisplayUtilityFnSelection(Control[] controls, bool saveConnectionVisible, bool mediaSettingsVisible, MainPresenter.MaintenanceNotificationState maintenanceNotificationState);
		void DisplayUtilityFn(string title, Control control);
		void DisplayMenubarItems(bool logoStoreStyleSelectableCheckVisible, bool remoteConfigSettingCheckVisible);
		void DisplaySMCSPictureBox(bool visible);
		/// <summary>
		/// Returns the DialogResult so callers can branch on the button the user pressed.
		/// </summary>
		DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
		void BringFront();
		FormWindowState TheWindowState { get; set; }
		/// <summary>
		/// This can be both read and written, unlike the maintenance flag below.
		/// </summary>
		bool IsOldStyleLogoStoreType { get; set; }
		/// <summary>
		/// This is write-only, like IFnSelector.linkEnable, so the form provides no getter.
		/// </summary>
		bool IsSupportedMaintenanceNotification { set; }
	}
	#endregion
}
