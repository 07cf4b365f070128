/*
 * Declares a selectable function tile that exposes a WinForms Control, title, description and a
 * Backing object, and passes itself to selection handlers.
 */
using System.Windows.Forms;

namespace MivaDex.PrinterUtility
{
	#region Function Selector Control
	internal interface IFnSelector
	{
		void SubscribeFnSelectedEvent(FnSelectedEventHandler handler);
		string Title { get; set; }
		string Description { get; set; }
		object Backing { get; set; }

		/// <summary>
		/// This is write-only, since no getter is declared.
		/// </summary>
		bool linkEnable
		{
			set;
		}

		Control Control { get; }
	}

	internal delegate void FnSelectedEventHandler(IFnSelector fnSelector);

	#endregion
}
