/*
 * Declares a help chooser that is shown with arrays of titles, versions and help paths, and
 * requests a launch for one path.
 */
using System;

namespace MivaDex.PrinterUtility
{
	#region Help Requested Functionality

	internal delegate void LaunchHelpRequestedEventHandler(string helpFilePath);

	internal interface IHelpLauncher
	{
		void SubscribeLaunchHelpRequestedEvent(LaunchHelpRequestedEventHandler handler);

		void Show(string[] titles, Version[] versions, string[] helpPaths);
	}
	#endregion
}
