using System;
using System.Windows.Forms;

namespace MivaDex.PrinterUtility.PrinterUtilityFn
{
	#region Printer Utility Function
	/// <summary>
	/// A utility function plug-in; its public class has a constructor that takes the IPrinterConnection.
	/// </summary>
	public interface IPrinterUtilityFn
	{
		string Title { get; }
		string Description { get; }
		Version Version { get; }
		// help file path, relative to the help folder of the UI culture
		string Help { get; }
		Control Display { get; }
	}
	#endregion
}
