/*
 * Declares a factory for printer connections, the main form, selector tiles, the presenter, the
 * function collector and the help launcher. Callers get these objects through this one interface,
 * and the factory has no access checks of its own.
 */
using MivaDex.Helpers.Printing;

namespace MivaDex.PrinterUtility
{
	#region Factory
	internal interface IInternalFactory
	{
		// new changeable connection
		IManagedPrinterConnection New_PrinterConnection(IMainForm mainForm);
		IManagedPrinterConnection New_PrinterConnection(string name, IMainForm mainForm);
		IManagedPrinterConnection New_PrinterConnection(PRINTER_INFO_2W printerQueue, IMainForm mainForm);

		IMainForm New_MainForm();
		IFnSelector New_FnSelector();

		/// <summary>
		/// These return void, so the caller keeps no reference to the presenter built for the form.
		/// </summary>
		void New_MainPresenter(IMainForm mainForm);
		void New_MainPresenter(IMainForm mainForm, string[] commandLineArguments);

		IPrinterUtilityFnCollector New_PrinterUtilityFnCollector();
        IHelpLauncher New_HelpLauncher();
    }
	#endregion
}
