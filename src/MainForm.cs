/*
 * Builds the main window in code as a passive view. A top panel holds the connection list, the
 * printer details and the buttons, and a content panel swaps between the connection wizard, the
 * dashboard of functions and a single function. Each user action is forwarded to a private
 * delegate, which a presenter fills through the Subscribe methods. The presenter drives the window
 * back through the List, Select, Show and Display methods. The displaying field records what
 * content is shown so the return button and the Escape key can report it, and the listing flag
 * mutes selection events while the list is filled from code.
 */
using System.Drawing;
using System.Windows.Forms;
using PrinterUtilityFn = MivaDex.PrinterUtility.PrinterUtilityFn;

namespace MivaDex.PrinterUtility
{
	#region Main Form
	/// <summary>
	/// The main window: the connection list and panel above, the wizard, the dashboard or one function beneath.
	/// </summary>
	class MainForm : Form, IMainForm
	{
		/// <summary>
		/// DropDownList lets the user pick only items added by ListConnections, so the string cast
		/// in the selection handler holds for any user choice.
		/// </summary>
		internal readonly ComboBox connectionList = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(10, 8, 300, 24) };
		internal readonly PictureBox printerPicture = new PictureBox { Bounds = new Rectangle(10, 40, 96, 96), SizeMode = PictureBoxSizeMode.Zoom };
		/// <summary>
		/// Hidden until the presenter calls DisplaySMCSPictureBox(true).
		/// </summary>
		internal readonly PictureBox smcsPicture = new PictureBox { Bounds = new Rectangle(560, 8, 48, 48), Visible = false };
		internal readonly Label connectionLabel = new Label { Bounds = new Rectangle(115, 40, 440, 74) };
		/// <summary>
		/// Its visibility is decided only in DisplayUtilityFnSelection, and
		/// DisplayPrinterConnectionWizard hides it again.
		/// </summary>
		internal readonly LinkLabel maintenanceLink = new LinkLabel { Bounds = new Rectangle(320, 12, 300, 20), Visible = false };
		internal readonly Button changeButton = new Button { Text = "Change...", Bounds = new Rectangle(560, 60, 110, 24) };
		internal readonly Button saveButton = new Button { Text = "Save...", Bounds = new Rectangle(560, 88, 110, 24) };
		internal readonly Button checkButton = new Button { Text = "Check", Bounds = new Rectangle(560, 116, 110, 24) };
		/// <summary>
		/// Like the maintenance link, this is shown only on the dashboard when the presenter asks
		/// for it, and the wizard hides it.
		/// </summary>
		internal readonly Button mediaButton = new Button { Text = "Media settings...", Bounds = new Rectangle(440, 116, 115, 24), Visible = false };
		/// <summary>
		/// ShowContent sets its visibility from the returnable argument on every content switch.
		/// </summary>
		internal readonly Button returnButton = new Button { Text = "< Dashboard", Bounds = new Rectangle(10, 148, 110, 24), Visible = false };
		internal readonly Label titleLabel = new Label { Bounds = new Rectangle(130, 150, 400, 22), Font = new Font(SystemFonts.DefaultFont.FontFamily, 11, FontStyle.Bold) };
		internal readonly Panel content = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
		internal readonly ToolStripMenuItem newMenuItem = new ToolStripMenuItem("New connection...");
		internal readonly ToolStripMenuItem renameMenuItem = new ToolStripMenuItem("Rename connection...");
		internal readonly ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem("Delete connection");
		/// <summary>
		/// CheckOnClick flips the check mark on each click. The check mark itself is the stored
		/// state, read and set through IsOldStyleLogoStoreType and ShowPrinterConnection.
		/// </summary>
		internal readonly ToolStripMenuItem logoStoreMenuItem = new ToolStripMenuItem("TSP650II old-style logo store") { CheckOnClick = true, Visible = false };
		internal readonly ToolStripMenuItem remoteConfigMenuItem = new ToolStripMenuItem("Remote config setting...") { Visible = false };
		internal readonly ToolStripMenuItem helpMenuItem = new ToolStripMenuItem("Help...");

		/// <summary>
		/// One multicast delegate per user action. Each stays null until its Subscribe method adds
		/// a handler, which is why every raise below uses ?.Invoke.
		/// </summary>
		MainWindowLoadedEventHandler mainWindowLoaded;
		LoadConnectionRequestedEventHandler loadConnectionRequested;
		ChangeConnectionRequestedEventHandler changeConnectionRequested;
		SaveConnectionRequestedEventHandler saveConnectionRequested;
		RenameConnectionRequestedEventHandler renameConnectionRequested;
		DeleteConnectionRequestedEventHandler deleteConnectionRequested;
		NewConnectionRequestedEventHandler newConnectionRequested;
		CheckConnectionRequestedEventHandler checkConnectionRequested;
		HelpRequestedEventHandler helpRequested;
		ReturnToDashboardRequestedEventHandler returnToDashboardRequested;
		ChangeTSP650IILogoStoreModeEventHandler changeTSP650IILogoStoreMode;
		RunRemoteConfigSettingRequestedEventHandler runRemoteConfigSettingRequested;
		ChangeMediaTypeRequestedEventHandler changeMediaTypeRequested;
		ClickedMaintenanceLabelEventHandler clickedMaintenanceLabel;

		/// <summary>
		/// Changed only by ShowContent. It is handed to returnToDashboardRequested so the handler
		/// receives the view being left.
		/// </summary>
		MainFormDisplaying displaying = MainFormDisplaying.Dashboard;
		/// <summary>
		/// Holds the last value given to DisplayPrinterConnectionWizard and gates the Escape key
		/// while the wizard is shown.
		/// </summary>
		bool allowESCClosure;
		/// <summary>
		/// True only while ListConnections or SelectConnection changes the list, so selection
		/// changes made from code do not raise loadConnectionRequested.
		/// </summary>
		bool listing;
		/// <summary>
		/// False until the presenter sets IsSupportedMaintenanceNotification. Until then the
		/// maintenance link stays hidden whatever state is reported.
		/// </summary>
		bool isSupportedMaintenanceNotification;

		public MainForm()
		{
			Text = Properties.Resources.String_PrinterUtility;
			Size = new Size(700, 560);
			// KeyPreview lets the form's KeyDown see Escape even when a control inside the wizard
			// has focus.
			KeyPreview = true;

			var connectionMenu = new ToolStripMenuItem("Connection");
			connectionMenu.DropDownItems.AddRange(new ToolStripItem[] { newMenuItem, renameMenuItem, deleteMenuItem });
			var toolsMenu = new ToolStripMenuItem("Tools");
			toolsMenu.DropDownItems.AddRange(new ToolStripItem[] { logoStoreMenuItem, remoteConfigMenuItem });
			var menu = new MenuStrip();
			menu.Items.AddRange(new ToolStripItem[] { connectionMenu, toolsMenu, helpMenuItem });

			var connectionPanel = new Panel { Dock = DockStyle.Top, Height = 180 };
			connectionPanel.Controls.AddRange(new Control[] { connectionList, printerPicture, smcsPicture, connectionLabel, maintenanceLink, changeButton, saveButton, checkButton, mediaButton, returnButton, titleLabel });
			// Docking follows reverse order of addition: the menu added last takes the top edge,
			// the connection panel sits under it, and content fills what remains. If content were
			// added after the others, it would fill the window beneath them.
			Controls.Add(content);
			Controls.Add(connectionPanel);
			Controls.Add(menu);
			MainMenuStrip = menu;

			// Load fires once, before the form is first shown, so the presenter's startup work
			// runs against a created window.
			Load += delegate { mainWindowLoaded?.Invoke(); };
			// Selection changes made from code are muted by listing. Only a user pick passes the
			// chosen name on.
			connectionList.SelectedIndexChanged += delegate { if (listing == false) loadConnectionRequested?.Invoke((string)connectionList.SelectedItem); };
			changeButton.Click += delegate { changeConnectionRequested?.Invoke(); };
			saveButton.Click += delegate { saveConnectionRequested?.Invoke(); };
			checkButton.Click += delegate { checkConnectionRequested?.Invoke(); };
			mediaButton.Click += delegate { changeMediaTypeRequested?.Invoke(); };
			// Passes the view currently shown. After DisplayUtilityFn this is still Dashboard.
			returnButton.Click += delegate { returnToDashboardRequested?.Invoke(displaying); };
			maintenanceLink.LinkClicked += delegate { clickedMaintenanceLabel?.Invoke(); };
			newMenuItem.Click += delegate { newConnectionRequested?.Invoke(); };
			renameMenuItem.Click += delegate { renameConnectionRequested?.Invoke(); };
			deleteMenuItem.Click += delegate { deleteConnectionRequested?.Invoke(); };
			logoStoreMenuItem.Click += delegate { changeTSP650IILogoStoreMode?.Invoke(); };
			remoteConfigMenuItem.Click += delegate { runRemoteConfigSettingRequested?.Invoke(); };
			helpMenuItem.Click += delegate { helpRequested?.Invoke(); };
			// Escape acts only while the wizard is shown and was opened with allowESCClosure true.
			// In every other view the key is ignored. For example,
			// DisplayPrinterConnectionWizard(c, false) leaves both Escape and the return button
			// without effect.
			KeyDown += (sender, e) =>
			{
				if (e.KeyCode == Keys.Escape && displaying == MainFormDisplaying.PrinterConnectionDialog && allowESCClosure)
				{
					returnToDashboardRequested?.Invoke(displaying);
				}
			};
		}

		public Form Form { get { return this; } }
		public IWin32Window Window { get { return this; } }

		/// <summary>
		/// These add with += and never remove, so subscribing the same handler twice makes it run
		/// twice.
		/// </summary>
		public void SubscribeMainWindowLoadedRequestedEvent(MainWindowLoadedEventHandler handler) { mainWindowLoaded += handler; }
		public void SubscribeLoadConnectionRequestedEvent(LoadConnectionRequestedEventHandler handler) { loadConnectionRequested += handler; }
		public void SubscribeChangeConnectionRequestedEvent(ChangeConnectionRequestedEventHandler handler) { changeConnectionRequested += handler; }
		public void SubscribeSaveConnectionRequestedEvent(SaveConnectionRequestedEventHandler handler) { saveConnectionRequested += handler; }
		public void SubscribeRenameConnectionRequestedEvent(RenameConnectionRequestedEventHandler handler) { renameConnectionRequested += handler; }
		public void SubscribeDeleteConnectionRequestedEvent(DeleteConnectionRequestedEventHandler handler) { deleteConnectionRequested += handler; }
		public void SubscribeNewConnectionRequestedEvent(NewConnectionRequestedEventHandler handler) { newConnectionRequested += handler; }
		public void SubscribeCheckConnectionRequestedEvent(CheckConnectionRequestedEventHandler handler) { checkConnectionRequested += handler; }
		public void SubscribeHelpRequestedEvent(HelpRequestedEventHandler handler) { helpRequested += handler; }
		public void SubscribeReturnToDashboardRequestedEvent(ReturnToDashboardRequestedEventHandler handler) { returnToDashboardRequested += handler; }
		public void SubscribeChangeTSP650IILogoStoreModeEvent(ChangeTSP650IILogoStoreModeEventHandler handler) { changeTSP650IILogoStoreMode += handler; }
		public void SubscribeRunRemoteConfigSettingRequestedEvent(RunRemoteConfigSettingRequestedEventHandler handler) { runRemoteConfigSettingRequested += handler; }
		public void SubscribeChangeMediaTypeRequestedEventHandler(ChangeMediaTypeRequestedEventHandler handler) { changeMediaTypeRequested += handler; }
		public void SubscribeClickedMaintenanceLabelEventHandler(ClickedMaintenanceLabelEventHandler handler) { clickedMaintenanceLabel += handler; }

		public void ShowPrinterConnection(Bitmap printerModelImage, string printerModel, string printerEmulation, string interfaceType, string portName, string portSettings, PrinterUtilityFn.LogoStoreStyle logoStoreStyle)
		{
			printerPicture.Image = printerModelImage;
			// Joins five fields into a five-line label, one field per line, each after a fixed
			// caption.
			connectionLabel.Text = "Model: " + printerModel + "\nEmulation: " + printerEmulation + "\nInterface: " + interfaceType + "\nPort: " + portName + "\nSettings: " + portSettings;
			// Setting Checked from code does not raise Click, so showing a connection does not
			// fire changeTSP650IILogoStoreMode.
			logoStoreMenuItem.Checked = logoStoreStyle == PrinterUtilityFn.LogoStoreStyle.Old;
		}

		public void ListConnections(string[] names)
		{
			// Clearing and refilling can move the selection. Setting listing around the calls
			// keeps those moves from being read as user picks.
			listing = true;
			connectionList.Items.Clear();
			connectionList.Items.AddRange(names);
			listing = false;
		}

		public void SelectConnection(string name)
		{
			// The same muting as in ListConnections, so showing the active connection does not
			// trigger a reload of it.
			listing = true;
			connectionList.SelectedItem = name;
			listing = false;
		}

		public void HideSaveConnectionControl()
		{
			saveButton.Visible = false;
		}

		/// <summary>
		/// The only place that swaps the content panel and updates displaying, the title and the
		/// return button together. Controls.Clear detaches the previous controls without disposing
		/// them.
		/// </summary>
		void ShowContent(MainFormDisplaying nowDisplaying, string title, bool returnable, params Control[] controls)
		{
			displaying = nowDisplaying;
			titleLabel.Text = title;
			returnButton.Visible = returnable;
			content.Controls.Clear();
			content.Controls.AddRange(controls);
		}

		public void DisplayPrinterConnectionWizard(Control control, bool allowESCClosure)
		{
			// Stored for the KeyDown handler. The same flag also decides the return button's
			// visibility through ShowContent, so Escape and the button are both available or both
			// absent.
			this.allowESCClosure = allowESCClosure;
			control.Dock = DockStyle.Fill;
			ShowContent(MainFormDisplaying.PrinterConnectionDialog, string.Empty, allowESCClosure, control);
			// The maintenance link and the media button belong to the dashboard only. The save
			// button is left as it was.
			maintenanceLink.Visible = mediaButton.Visible = false;
		}

		public void DisplayUtilityFnSelection(Control[] controls, bool saveConnectionVisible, bool mediaSettingsVisible, MainPresenter.MaintenanceNotificationState maintenanceNotificationState)
		{
			// Stacks the function controls top to bottom in the order given.
			var dashboard = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			dashboard.Controls.AddRange(controls);
			ShowContent(MainFormDisplaying.Dashboard, string.Empty, false, dashboard);
			saveButton.Visible = saveConnectionVisible;
			mediaButton.Visible = mediaSettingsVisible;
			// Cleaning gives the cleaning text, and any other state, None included, gives the
			// parts text. None is then kept hidden by the next line.
			maintenanceLink.Text = maintenanceNotificationState == MainPresenter.MaintenanceNotificationState.Cleaning ? "Cleaning is due: open maintenance" : "Parts replacement is due: open maintenance";
			// The link shows only when support was switched on and the state is not None. For
			// example, support true with Cleaning shows "Cleaning is due". With support false the
			// link stays hidden for every state.
			maintenanceLink.Visible = isSupportedMaintenanceNotification && maintenanceNotificationState != MainPresenter.MaintenanceNotificationState.None;
		}

		public void DisplayUtilityFn(string title, Control control)
		{
			control.Dock = DockStyle.Fill;
			// A single function is recorded as Dashboard, so returning from it reports Dashboard.
			// The return button is shown.
			ShowContent(MainFormDisplaying.Dashboard, title, true, control);
		}

		public void DisplayMenubarItems(bool logoStoreStyleSelectableCheckVisible, bool remoteConfigSettingCheckVisible)
		{
			logoStoreMenuItem.Visible = logoStoreStyleSelectableCheckVisible;
			remoteConfigMenuItem.Visible = remoteConfigSettingCheckVisible;
		}

		public void DisplaySMCSPictureBox(bool visible)
		{
			smcsPicture.Visible = visible;
		}

		public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// Passing this as owner keeps the message box modal over the main window.
			return MessageBox.Show(this, text, caption, buttons, icon);
		}

		// Called from the ShowWindowListener's thread.
		public void BringFront()
		{
			// BeginInvoke moves the work to the UI thread and returns without waiting. It needs
			// the window handle to exist. Restoring a minimized window comes first because
			// Activate alone does not restore it.
			BeginInvoke(new MethodInvoker(delegate
			{
				if (WindowState == FormWindowState.Minimized)
				{
					WindowState = FormWindowState.Normal;
				}
				Activate();
			}));
		}

		public FormWindowState TheWindowState { get { return WindowState; } set { WindowState = value; } }
		/// <summary>
		/// No separate field exists: the menu item's check mark is the logo-store setting.
		/// </summary>
		public bool IsOldStyleLogoStoreType { get { return logoStoreMenuItem.Checked; } set { logoStoreMenuItem.Checked = value; } }
		/// <summary>
		/// Write-only. It takes effect at the next DisplayUtilityFnSelection, which reads it.
		/// </summary>
		public bool IsSupportedMaintenanceNotification { set { isSupportedMaintenanceNotification = value; } }
	}
	#endregion
}
