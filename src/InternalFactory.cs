using System.Linq;
using MivaDex.Helpers.Printing;

namespace MivaDex.PrinterUtility
{
	#region Factory
	/// <summary>
	/// Creates the program's classes.
	/// </summary>
	internal class InternalFactory : IInternalFactory
	{
		public static readonly IInternalFactory I = new InternalFactory();

		public IManagedPrinterConnection New_PrinterConnection(IMainForm mainForm)
		{
			return new PrinterConnection();
		}

		public IManagedPrinterConnection New_PrinterConnection(string name, IMainForm mainForm)
		{
			// The name match is ordinal and case-sensitive. If the registry read fails, the list
			// is empty or partial, so a new connection can be created even though one is stored.
			var printerConnection = PrinterConnection.TryGetStoredConnections(mainForm).FirstOrDefault(connection => connection.Name == name);
			if (printerConnection == null)
			{
				printerConnection = new PrinterConnection();
				// Save(name) names the new connection and writes it to the registry at once, so
				// the next lookup with this name finds it.
				printerConnection.Save(name);
			}
			return printerConnection;
		}

		public IManagedPrinterConnection New_PrinterConnection(PRINTER_INFO_2W printerQueue, IMainForm mainForm)
		{
			return new PrinterConnection(printerQueue);
		}

		public IMainForm New_MainForm()
		{
			return new MainForm();
		}

		public IFnSelector New_FnSelector()
		{
			return new FnSelector();
		}

		public void New_MainPresenter(IMainForm mainForm)
		{
			new MainPresenter(mainForm);
		}

		public void New_MainPresenter(IMainForm mainForm, string[] commandLineArguments)
		{
			new MainPresenter(mainForm, commandLineArguments);
		}

		public IPrinterUtilityFnCollector New_PrinterUtilityFnCollector()
		{
			return new PrinterUtilityFnCollector();
		}

		public IHelpLauncher New_HelpLauncher()
		{
			return new HelpLauncher();
		}
	}
	#endregion
}
