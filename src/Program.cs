using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace MivaDex.PrinterUtility
{
	static class Program
	{
		/// <summary>
		/// Starts PrinterUtility, or brings the running one to the front.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				ShowWindowListener.SendProgramToFront();
				return;
			}
			catch (SocketException)
			{
				// no running instance answers
			}

			Application.EnableVisualStyles();
			IMainForm mainForm = InternalFactory.I.New_MainForm();
			InternalFactory.I.New_MainPresenter(mainForm, args);
			new ShowWindowListener(mainForm).StartListening();
			Application.Run(mainForm.Form);
		}
	}
}
