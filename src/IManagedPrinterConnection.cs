/*
 * Declares a printer connection that can be named, saved, renamed or removed from storage,
 * combining the function connection with change tracking.
 */
using MivaDex.Helpers.Printing;

namespace MivaDex.PrinterUtility
{
	#region Managed Printer Connection
	internal interface IManagedPrinterConnection : PrinterUtilityFn.IPrinterConnection, IChangeTracker
	{
		bool IsNamed { get; }
		string Name { get; }

		void Rename(string newName);
		void Save();
		void Save(string newName);
		void RemoveFromStorage();
		void TryRegisterAsActiveConnection();
	}
	#endregion
}
