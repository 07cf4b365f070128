/*
 * Builds the printer wizards as pages of docked controls: each page is a prompt label over its
 * inputs, and each choice is a drop-down list whose index maps back to a parallel array of enum
 * values. The connection wizard preselects the current settings and writes the choices back to the
 * connection only when the wizard is done. The media-setting wizard instead asks the printer when
 * its first page is left, and lets the user go on only when the printer answers Success.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MivaDex.Helpers.WizardControl;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using MivaDex.StarCommandManager.CommandParser;

namespace MivaDex.PrinterUtility.PrinterConnectionWizard
{
	#region Factory
	internal class Factory
	{
		public static readonly Factory I = new Factory();

		// The connection wizard: interface, port, model and emulation (model and emulation only when modelOnly).
		public IWizard New_PrinterConnectionWizard(bool modelOnly, bool allowCancellation, IPrinterConnection printerConnection)
		{
			// NoInterface is left out, so list index i stands for interfaceTypes[i], not for the
			// enum's own numeric value.
			var interfaceTypes = ((InterfaceType[])Enum.GetValues(typeof(InterfaceType))).Where(type => type != InterfaceType.NoInterface).ToArray();
			// If the current type is NoInterface, IndexOf gives -1 and Choice clamps it to 0,
			// which preselects the first listed type.
			var interfaceList = Choice("interfaceType", interfaceTypes.Select(InterfaceTypeEnumMapper.MapDisplayValue), Array.IndexOf(interfaceTypes, printerConnection.InterfaceType));
			var portBox = new TextBox { Name = "portName", Dock = DockStyle.Top, Text = MainPresenter.MakePrettyPortName(printerConnection.InterfaceType, printerConnection.PortName) };
			// Keys and Values of one dictionary enumerate in matching order, so list index i names
			// models[i].
			var models = PrinterModelEnumMapper.Names.Keys.ToArray();
			var modelList = Choice("printerModel", PrinterModelEnumMapper.Names.Values, Array.IndexOf(models, printerConnection.PrinterModel));
			var modelPicture = new PictureBox { Dock = DockStyle.Top, Height = 100, SizeMode = PictureBoxSizeMode.Zoom, Image = ResourcesMapper.GetPrinterModelPicture(printerConnection.PrinterModel) };
			modelList.SelectedIndexChanged += delegate { modelPicture.Image = ResourcesMapper.GetPrinterModelPicture(models[modelList.SelectedIndex]); };
			var emulations = (PrinterEmulation[])Enum.GetValues(typeof(PrinterEmulation));
			var emulationList = Choice("printerEmulation", emulations.Select(PrinterEmulationEnumMapper.MapValue), Array.IndexOf(emulations, printerConnection.PrinterEmulation));

			var pages = new[]
			{
				Page(Properties.Resources.String_Wizard_InterfaceType, interfaceList),
				Page(Properties.Resources.String_Wizard_PortName, portBox),
				Page(Properties.Resources.String_Wizard_PrinterModel, modelList, modelPicture),
				Page(Properties.Resources.String_Wizard_PrinterEmulation, emulationList)
			};
			var wizard = new Wizard(allowCancellation, modelOnly ? pages.Skip(2).ToArray() : pages);
			wizard.SubscribeWizardDoneEvent(delegate
			{
				// When only the model pages were shown, interface and port stay unchanged.
				if (modelOnly == false)
				{
					InterfaceType interfaceType = interfaceTypes[interfaceList.SelectedIndex];
					printerConnection.InterfaceType = interfaceType;
					// The port text gets a prefix by interface. For example, USB with text X gives
					// USBPRN:X, while Bluetooth, RS232C and PrinterDriver get no prefix.
					printerConnection.PortName = (interfaceType == InterfaceType.Ethernet ? "TCP:" : interfaceType == InterfaceType.USB ? "USBPRN:" : interfaceType == InterfaceType.BluetoothLowEnergy ? "BLEPRN:" : string.Empty) + portBox.Text;
				}
				printerConnection.PrinterModel = models[modelList.SelectedIndex];
				printerConnection.PrinterEmulation = emulations[emulationList.SelectedIndex];
			});
			return wizard;
		}

		// The media-setting wizard (Init), or the adjust-paper-position wizard (an error result) that sets the media again.
		public IWizard New_PrinterConnectionWizard(bool modelOnly, bool allowCancellation, IPrinterConnection printerConnection, MediaSettingResult mediaSettingResult)
		{
			string[] mediaTypes = { "Gap", "BlackMark", "Continuous" };
			// The display names run parallel to mediaTypes, so index 0, the default, maps to Gap.
			var mediaList = Choice("mediaType", new[] { "Die-cut labels (gap)", "Black mark", "Continuous" }, 0);
			// For an error result the prompt is looked up by name: NotEnoughRoom, for example,
			// reads String_MediaSettingResult_NotEnoughRoom, followed by the paper-position
			// advice.
			string prompt = mediaSettingResult == MediaSettingResult.Init ? Properties.Resources.String_MediaSetting_Prompt :
				Properties.Resources.ResourceManager.GetString("String_MediaSettingResult_" + mediaSettingResult) + Environment.NewLine + Properties.Resources.String_AdjustPaperPosition;
			var wizard = new Wizard(allowCancellation, Page(prompt, mediaList), Page(Properties.Resources.String_MediaSetting_Done));
			printerConnection.MediaSettingResult = mediaSettingResult;
			// Receives the index of the page being left; any page after the first may be left
			// freely.
			wizard.Leaving = page =>
			{
				if (page > 0)
				{
					return true;
				}
				try
				{
					string answer = PrinterConnection.Inquire(printerConnection.PortName, printerConnection.PortSettings, new InformationParser("MediaSettingResult", "MediaType=" + mediaTypes[mediaList.SelectedIndex]));
					// Enum.Parse throws on an answer that is not a MediaSettingResult name, and
					// that ends in the message box below, the same as a port failure.
					var result = (MediaSettingResult)Enum.Parse(typeof(MediaSettingResult), answer);
					printerConnection.MediaSettingResult = MediaSettingResult.Init;
					printerConnection.MediaSettingResult = result;
					return result == MediaSettingResult.Success;
				}
				catch (Exception)
				{
					MivaDex.Helpers.MsgBox.Factory.I.New_MsgBoxProvider().Show(Properties.Resources.String_PortException,
						Properties.Resources.String_MessageBoxCaption_Failure, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
			};
			return wizard;
		}

		static ComboBox Choice(string name, System.Collections.Generic.IEnumerable<string> items, int selectedIndex)
		{
			var choice = new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
			choice.Items.AddRange(items.ToArray<object>());
			// A missing preselection, -1, becomes 0.
			choice.SelectedIndex = Math.Max(selectedIndex, 0);
			return choice;
		}

		static Control Page(string prompt, params Control[] inputs)
		{
			var page = new Panel { Padding = new Padding(10) };
			// Docking lays out the last-added control first, so the label added after the reversed
			// inputs sits on top, and the inputs follow beneath it in their given order.
			page.Controls.AddRange(inputs.Reverse().ToArray());
			page.Controls.Add(new Label { Text = prompt, Dock = DockStyle.Top, Height = 60 });
			return page;
		}
	}
	#endregion

	#region Resources Mapper
	internal static class ResourcesMapper
	{
		// No model art ships: every model has a blank placeholder.
		public static Bitmap GetPrinterModelPicture(PrinterModel printerModel)
		{
			return new Bitmap(96, 96);
		}
	}
	#endregion
}
