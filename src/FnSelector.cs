/*
 * A dashboard entry: a title link sits above a description label that fills the rest. Clicking the
 * link raises the selected event with this control as its argument, so a subscriber can read its
 * Title or Backing.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.PrinterUtility
{
	#region Function Selector Control
	/// <summary>
	/// A utility function on the dashboard: its title as a link, its description beneath.
	/// </summary>
	class FnSelector : UserControl, IFnSelector
	{
		readonly LinkLabel titleLink = new LinkLabel { Dock = DockStyle.Top, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11) };
		readonly Label descriptionLabel = new Label { Dock = DockStyle.Fill };
		FnSelectedEventHandler fnSelected;

		public FnSelector()
		{
			Size = new Size(280, 70);
			// The label is added before the link because docking lays out the last-added control
			// first: the link takes the top strip and the label fills only what remains.
			Controls.Add(descriptionLabel);
			Controls.Add(titleLink);
			titleLink.LinkClicked += delegate { fnSelected?.Invoke(this); };
		}

		public void SubscribeFnSelectedEvent(FnSelectedEventHandler handler) { fnSelected += handler; }
		public string Title { get { return titleLink.Text; } set { titleLink.Text = value; } }
		public string Description { get { return descriptionLabel.Text; } set { descriptionLabel.Text = value; } }
		public object Backing { get; set; }
		/// <summary>
		/// Write-only. A disabled link cannot be clicked, so it raises no selected event.
		/// </summary>
		public bool linkEnable { set { titleLink.Enabled = value; } }
		public Control Control { get { return this; } }
	}
	#endregion
}
