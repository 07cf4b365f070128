/*
 * Enums for printer model, emulation, interface, logo-store style and media-setting result, with
 * mappers to display text. The order of the model name table sets the order of the wizard's model
 * list. MediaSettingResult names are parsed from printer answers and are also used to build the
 * resource keys for prompts.
 */
using System.Collections.Generic;

namespace MivaDex.PrinterUtility.PrinterUtilityFn
{
	#region Enums
	public enum PrinterModel
	{
		TSP650II,
		TSP043,
		TSP043B1,
		TSP100IVSK1,
		BSC10,
		BSC10BR,
		BSC10II,
		BSC20,
		MPOP,
		MCPrint2,
		MCPrint3,
		MCPrint3Special,
		MCigmaMC308,
		MCigmaMC310,
		SK1_200,
		SK1_200_Presenter,
		SK1_300,
		SK1_300_Presenter,
		SM_L200,
		SM_L300
	}

	public enum PrinterEmulation
	{
		StarPRNT,
		StarPRNT_PriceLabel,
		StarLineMode
	}

	public enum InterfaceType
	{
		/// <summary>
		/// Not offered in the connection wizard's interface list.
		/// </summary>
		NoInterface,
		Ethernet,
		USB,
		Bluetooth,
		BluetoothLowEnergy,
		RS232C,
		PrinterDriver
	}

	public enum LogoStoreStyle
	{
		Rastar,
		Old
	}

	public enum MediaSettingResult
	{
		/// <summary>
		/// Stored before the media-setting wizard runs, and selects the first-run prompt instead of
		/// an error message.
		/// </summary>
		Init,
		Success,
		ModelError,
		UnSupportedMedia,
		VerticalCalibrationError,
		NotEnoughRoom
	}
	#endregion

	#region Enum Mappers
	public static class PrinterModelEnumMapper
	{
		/// <summary>
		/// Holds an entry for each of the 20 models, so MapValue finds any defined value; a cast
		/// value that is not defined throws KeyNotFoundException.
		/// </summary>
		public static readonly Dictionary<PrinterModel, string> Names = new Dictionary<PrinterModel, string>
		{
			{ PrinterModel.TSP650II, "TSP650II" }, { PrinterModel.TSP043, "TSP043" }, { PrinterModel.TSP043B1, "TSP043B1N" },
			{ PrinterModel.TSP100IVSK1, "TSP100IV" }, { PrinterModel.BSC10, "BSC10" }, { PrinterModel.BSC10BR, "BSC10BR" },
			{ PrinterModel.BSC10II, "BSC10II" }, { PrinterModel.BSC20, "mC-ConnectDrawer" }, { PrinterModel.MPOP, "mPOP" },
			{ PrinterModel.MCPrint2, "mC-Print2" }, { PrinterModel.MCPrint3, "mC-Print3" }, { PrinterModel.MCPrint3Special, "mC-Print3_MCP30" },
			{ PrinterModel.MCigmaMC308, "mC-Label2" }, { PrinterModel.MCigmaMC310, "mC-Label3" }, { PrinterModel.SK1_200, "SK1_200" },
			{ PrinterModel.SK1_200_Presenter, "SK1_200_Presenter" }, { PrinterModel.SK1_300, "SK1_300" },
			{ PrinterModel.SK1_300_Presenter, "SK1_300_Presenter" }, { PrinterModel.SM_L200, "SM-L200" }, { PrinterModel.SM_L300, "SM-L300" }
		};

		public static string MapValue(PrinterModel value)
		{
			return Names[value];
		}
	}

	public static class PrinterEmulationEnumMapper
	{
		public static string MapValue(PrinterEmulation value)
		{
			// Any value other than the two named falls back to StarPRNT.
			return value == PrinterEmulation.StarPRNT_PriceLabel ? "StarPRNT (price label)" : value == PrinterEmulation.StarLineMode ? "Star Line Mode" : "StarPRNT";
		}
	}

	public static class InterfaceTypeEnumMapper
	{
		public static string MapDisplayValue(InterfaceType value)
		{
			switch (value)
			{
				case InterfaceType.BluetoothLowEnergy:
					return "Bluetooth Low Energy";
				case InterfaceType.RS232C:
					return "Serial (RS-232C)";
				case InterfaceType.PrinterDriver:
					return "Printer driver";
				default:
					// Other types show their enum name, for example USB.
					return value.ToString();
			}
		}
	}
	#endregion
}
