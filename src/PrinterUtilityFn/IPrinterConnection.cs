/*
 * The printer settings shared by the connection wizards and the plug-in functions, with a
 * change-event subscription and calls that send data and set the media init state.
 */
using System.Windows.Forms;

namespace MivaDex.PrinterUtility.PrinterUtilityFn
{
	#region Printer Connection
	public delegate void PrinterConnectionChangedEventHandler(IPrinterConnection printerConnection);

	public interface IPrinterConnection
	{
		PrinterModel PrinterModel { get; set; }
		PrinterEmulation PrinterEmulation { get; set; }
		InterfaceType InterfaceType { get; set; }
		string PortName { get; set; }
		string PortSettings { get; set; }
		LogoStoreStyle LogoStoreStyle { get; set; }
		/// <summary>
		/// The media-setting wizard writes this before it runs and after each printer answer.
		/// </summary>
		MediaSettingResult MediaSettingResult { get; set; }

		void SubscribePrinterConnectionChangedEvent(PrinterConnectionChangedEventHandler handler);
		void SendDataToPrinter(byte[] data, bool checkedBlock);
		void SetMediaInitState(IWin32Window owner, bool state, out DialogResult response);
	}
	#endregion
}
