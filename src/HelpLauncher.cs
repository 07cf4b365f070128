/*
 * A modeless dialog that lists one row per title with its version. The Open button or a double
 * click raises the launch-help event with the help path at the same index as the selected row, so
 * Show needs three parallel arrays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.PrinterUtility
{
	#region Help Launcher
	/// <summary>
	/// Lists the program and its functions with their versions; choosing one asks for its help file.
	/// </summary>
	class HelpLauncher : Form, IHelpLauncher
	{
		readonly ListBox helpList = new ListBox { Dock = DockStyle.Fill };
		readonly Button openButton = new Button { Text = "Open help", Dock = DockStyle.Bottom };
		LaunchHelpRequestedEventHandler launchHelpRequested;
		string[] helpPaths;

		public HelpLauncher()
		{
			Text = Properties.Resources.String_PrinterUtility_HelpTitle;
			Size = new Size(360, 260);
			StartPosition = FormStartPosition.CenterParent;
			Controls.Add(helpList);
			Controls.Add(openButton);
			openButton.Click += delegate { LaunchSelected(); };
			helpList.DoubleClick += delegate { LaunchSelected(); };
		}

		void LaunchSelected()
		{
			// SelectedIndex is -1 when nothing is selected, and then no event is raised.
			if (helpList.SelectedIndex >= 0)
			{
				launchHelpRequested?.Invoke(helpPaths[helpList.SelectedIndex]);
			}
		}

		public void SubscribeLaunchHelpRequestedEvent(LaunchHelpRequestedEventHandler handler) { launchHelpRequested += handler; }

		public void Show(string[] titles, Version[] versions, string[] helpPaths)
		{
			this.helpPaths = helpPaths;
			for (int i = 0; i < titles.Length; i++)
			{
				// Rows are added in array order, which keeps each row's index equal to its path's
				// index in helpPaths; each call appends without clearing the list.
				helpList.Items.Add(titles[i] + "  " + versions[i]);
			}
			helpList.SelectedIndex = 0;
			Show();
		}
	}
	#endregion
}
