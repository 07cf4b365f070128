/*
 * Derives from the printer model which device-status rows apply. BSC20 counts as a drawer: it gets
 * the cash drawer, channel and external device rows but no paper or cover rows. MCigmaMC308 and
 * MCigmaMC310 add paper width and roll position to paper and cover, and every other model shows
 * paper and cover only.
 */
using MivaDex.PrinterUtility.PrinterUtilityFn;

namespace MivaDex.PrinterUtility
{
	#region Status Capability
	/// <summary>
	/// Which rows of the device status a printer model has.
	/// </summary>
	class StatusCapability
	{
		public StatusCapability(PrinterModel printerModel)
		{
			bool drawer = printerModel == PrinterModel.BSC20;
			bool label = printerModel == PrinterModel.MCigmaMC308 || printerModel == PrinterModel.MCigmaMC310;

			IsPaper = IsCoverOpen = !drawer;
			IsDetectingPaperWidth = IsRollPositionError = label;
			// For example, MCigmaMC308 gets paper, cover, paper width and roll position set true
			// and all drawer rows false.
			IsCashDrawerDrivableState = IsDriveSignalAllocationSettings = IsCashDrawerPort = IsCashDrawerOpenCloseStatus = IsCashDrawerOpenCloseMethod = drawer;
			IsChannel1 = IsChannel2 = IsChannel3 = IsChannel4 = drawer;
			IsExternalDevicePort = IsExternalDeviceOpenCloseStatus = IsExternalDeviceOpenCloseMethod = drawer;
		}

		public bool IsPaper { get; }
		public bool IsCoverOpen { get; }
		public bool IsDetectingPaperWidth { get; }
		public bool IsRollPositionError { get; }
		public bool IsCashDrawerDrivableState { get; }
		public bool IsDriveSignalAllocationSettings { get; }
		public bool IsCashDrawerPort { get; }
		public bool IsCashDrawerOpenCloseStatus { get; }
		public bool IsCashDrawerOpenCloseMethod { get; }
		public bool IsChannel1 { get; }
		public bool IsChannel2 { get; }
		public bool IsExternalDevicePort { get; }
		public bool IsExternalDeviceOpenCloseStatus { get; }
		public bool IsExternalDeviceOpenCloseMethod { get; }
		public bool IsChannel3 { get; }
		public bool IsChannel4 { get; }
	}
	#endregion
}
