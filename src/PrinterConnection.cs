/*
 * Models one printer connection whose settings live in a nested Settings object. Property setters
 * go through Change, which sets IsChanged and raises the changed event. A connection is stored
 * only once named: Save writes each setting as a string under a key named after the connection,
 * and TryGetStoredConnections reads them back. SetRollbackPoint and Rollback take and restore
 * whole copies of Settings. Static helpers open a port for each call through Inquire, which runs
 * an InformationParser against it and releases the port afterwards, to read the serial number,
 * firmware, interface list and configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MivaDex.Helpers.Printing;
using MivaDex.Helpers.Registry;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using MivaDex.StarCommandManager;
using MivaDex.StarCommandManager.CommandParser;
using MivaDex.StarIO10;

namespace MivaDex.PrinterUtility
{
	/// <summary>
	/// Interface names in a printer's reply are kept only when they parse to a member here. Other
	/// names are dropped.
	/// </summary>
	enum PrinterInterfaceListInformation
	{
		PortC
	}

	#region Printer Connection
	/// <summary>
	/// A printer connection, stored under HKCU\Software\MivaDex\PrinterUtility once it is named.
	/// </summary>
	class PrinterConnection : IManagedPrinterConnection
	{
		const string ApplicationKey = @"MivaDex\PrinterUtility";
		const string ConnectionsKey = ApplicationKey + @"\Connections";
		const string LastActiveConnectionValue = "LastActiveConnection";

		// What a rollback restores.
		class Settings
		{
			public PrinterModel PrinterModel;
			public PrinterEmulation PrinterEmulation;
			public InterfaceType InterfaceType;
			public string PortName = string.Empty;
			public string PortSettings = string.Empty;
			public LogoStoreStyle LogoStoreStyle;
			public MediaSettingResult MediaSettingResult;
			public bool IsChanged;

			/// <summary>
			/// A shallow copy. The enums, strings and bool are independent in the copy, but any
			/// reference held in MediaSettingResult would be shared. IsChanged is copied too, so a
			/// rollback also restores the changed flag.
			/// </summary>
			public Settings Copy() { return (Settings)MemberwiseClone(); }
		}

		/// <summary>
		/// Replaced as a whole by Rollback. Properties must read through this field, never keep
		/// their own copy.
		/// </summary>
		Settings settings = new Settings();
		/// <summary>
		/// Null until SetRollbackPoint is first called.
		/// </summary>
		Settings rollbackPoint;
		PrinterConnectionChangedEventHandler printerConnectionChanged;

		public PrinterConnection()
		{
			Name = Properties.Resources.String_UnnamedConnection;
		}

		public PrinterConnection(PRINTER_INFO_2W printerQueue) : this()
		{
			// These fields are written directly, not through Change, so a connection built from a
			// queue starts with IsChanged false and raises no event.
			settings.InterfaceType = InterfaceType.PrinterDriver;
			settings.PortName = printerQueue.pPrinterName;
			// Picks the longest model name that occurs in the driver name, ordinal and
			// case-sensitive. For example, with names "AB" and "ABC" and driver "XABCY", both
			// match and "ABC" wins. With no match, FirstOrDefault gives the enum's zero value.
			settings.PrinterModel = PrinterModelEnumMapper.Names.Where(model => printerQueue.pDriverName.Contains(model.Value))
				.OrderByDescending(model => model.Value.Length).Select(model => model.Key).FirstOrDefault();
		}

		public string Name { get; private set; }
		public bool IsNamed { get; private set; }

		public PrinterModel PrinterModel { get { return settings.PrinterModel; } set { Change(ref settings.PrinterModel, value); } }
		public PrinterEmulation PrinterEmulation { get { return settings.PrinterEmulation; } set { Change(ref settings.PrinterEmulation, value); } }
		public InterfaceType InterfaceType { get { return settings.InterfaceType; } set { Change(ref settings.InterfaceType, value); } }
		public string PortName { get { return settings.PortName; } set { Change(ref settings.PortName, value); } }
		public string PortSettings { get { return settings.PortSettings; } set { Change(ref settings.PortSettings, value); } }
		public LogoStoreStyle LogoStoreStyle { get { return settings.LogoStoreStyle; } set { Change(ref settings.LogoStoreStyle, value); } }
		public MediaSettingResult MediaSettingResult { get { return settings.MediaSettingResult; } set { Change(ref settings.MediaSettingResult, value); } }

		public bool IsChanged { get { return settings.IsChanged; } set { settings.IsChanged = value; } }

		void Change<T>(ref T field, T value)
		{
			// Equals(object, object) compares boxed enums and strings by value. Setting the
			// current value again leaves IsChanged alone and raises nothing.
			if (Equals(field, value))
			{
				return;
			}
			field = value;
			settings.IsChanged = true;
			// Raised after the field and IsChanged are updated, so handlers see the new state.
			printerConnectionChanged?.Invoke(this);
		}

		public void SubscribePrinterConnectionChangedEvent(PrinterConnectionChangedEventHandler handler)
		{
			// Removing before adding keeps a handler subscribed at most once, however often this
			// is called.
			printerConnectionChanged -= handler;
			printerConnectionChanged += handler;
		}

		public void SetRollbackPoint()
		{
			rollbackPoint = settings.Copy();
		}

		public void Rollback()
		{
			if (rollbackPoint != null)
			{
				// Copies again so the same rollback point can be restored more than once. No
				// change event is raised. Without a rollback point this does nothing.
				settings = rollbackPoint.Copy();
			}
		}

		public void Save()
		{
			// An unnamed connection writes nothing, and IsChanged stays as it was.
			if (IsNamed == false)
			{
				return;
			}
			IRegistryPlumber plumber = MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber();
			string key = ConnectionsKey + @"\" + Name;
			plumber.SetValue(key, "Name", Name);
			// Enums are written by ToString and read back with Enum.TryParse. MediaSettingResult
			// is not written.
			plumber.SetValue(key, "PrinterModel", PrinterModel.ToString());
			plumber.SetValue(key, "PrinterEmulation", PrinterEmulation.ToString());
			plumber.SetValue(key, "InterfaceType", InterfaceType.ToString());
			plumber.SetValue(key, "PortName", PortName);
			plumber.SetValue(key, "PortSettings", PortSettings);
			plumber.SetValue(key, "LogoStoreStyle", LogoStoreStyle.ToString());
			// Reached only when every write succeeded. A throwing SetValue leaves IsChanged set.
			IsChanged = false;
		}

		public void Save(string newName)
		{
			// Only renames in memory. Data under a previous name stays stored, which Rename deals
			// with.
			Name = newName;
			IsNamed = true;
			Save();
		}

		public void Rename(string newName)
		{
			// Deletes the key under the old Name before Save(newName) writes one under the new
			// name.
			RemoveFromStorage();
			Save(newName);
		}

		public void RemoveFromStorage()
		{
			// Deletes by the current Name. The object keeps IsNamed true, so a later Save writes
			// it again.
			MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber().DeleteKey(ConnectionsKey + @"\" + Name);
		}

		public void TryRegisterAsActiveConnection()
		{
			try
			{
				// A registry failure is swallowed, so the previous last-active name can stay in
				// place.
				MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber().SetValue(ApplicationKey, LastActiveConnectionValue, Name);
			}
			catch
			{
			}
		}

		public void SendDataToPrinter(byte[] data, bool checkedBlock)
		{
			// The last argument is a 5000 ms timeout. The port is released in finally even when
			// the write or the status check throws.
			MivaDex.StarIO.IPort port = MivaDex.StarIO.Factory.I.GetPort(PortName, PortSettings, 5 * 1000);
			try
			{
				port.WritePort(data, 0, (uint)data.Length);
				// Status is checked only when checkedBlock is set. Otherwise the data is written
				// and the port released without reading status.
				if (checkedBlock && port.GetParsedStatus().HasError)
				{
					throw new MivaDex.StarIO.PortException("The printer reports an error.");
				}
			}
			finally
			{
				MivaDex.StarIO.Factory.I.ReleasePort(port);
			}
		}

		public void SetMediaInitState(IWin32Window owner, bool state, out DialogResult response)
		{
			try
			{
				// Any exception here leads to a Retry/Cancel message. response is OK on success,
				// otherwise the user's choice.
				Inquire(PortName, PortSettings, new InformationParser("MediaInitState", "MediaInitState=" + (state ? MediaInitState.Set : MediaInitState.Unset)));
				response = DialogResult.OK;
			}
			catch (Exception)
			{
				response = MivaDex.Helpers.MsgBox.Factory.I.New_MsgBoxProvider().Show(owner,
					Properties.Resources.String_MediaInitStateNotSet_Retry,
					Properties.Resources.String_MessageBoxCaption_Failure,
					MessageBoxButtons.RetryCancel,
					MessageBoxIcon.Warning);
			}
		}

		// Opens the port, lets the parser write its command and read the printer's answer, and returns that.
		public static string Inquire(string portName, string portSettings, InformationParser parser)
		{
			// Each call opens and releases its own port. The static inquiries pass empty port
			// settings.
			MivaDex.StarIO.IPort port = MivaDex.StarIO.Factory.I.GetPort(portName, portSettings, 5 * 1000);
			try
			{
				// The lambdas contain no await, so they run synchronously. The write ignores the
				// timeout argument, and the read ignores the requested size.
				parser.RetrieveInformationAsync(
					async (command, timeout) => { port.WritePort(command.ToArray(), 0, (uint)command.Count); },
					async size =>
					{
						byte[] buffer = new byte[1024];
						// Reads up to 1024 bytes per call. The buffer is then cut to the bytes
						// read, and zero bytes are reported as null.
						uint read = port.ReadPort(ref buffer, 0, (uint)buffer.Length);
						Array.Resize(ref buffer, (int)read);
						return read == 0 ? null : buffer;
					},
					5 * 1000).GetAwaiter().GetResult();
				return parser.Value;
			}
			finally
			{
				MivaDex.StarIO.Factory.I.ReleasePort(port);
			}
		}

		public static StarPrinterStatus GetStatus(string portName)
		{
			// Goes through StarIO10's StarPrinter instead of the port factory that Inquire uses.
			return new StarPrinter(portName).GetStatus();
		}

		public static string InquiryProductSerialNumber(string portName)
		{
			return Inquire(portName, string.Empty, new InformationParser("SerialNumber"));
		}

		public static (string Name, string Version) InquiryFirmwareInformation(string portName)
		{
			// Two separate inquiries, so the port is opened and released twice.
			return (Inquire(portName, string.Empty, new InformationParser("Model")), Inquire(portName, string.Empty, new InformationParser("FirmwareVersion")));
		}

		public static List<PrinterInterfaceListInformation> InquiryPrinterInterfaceList(string portName)
		{
			var interfaces = new List<PrinterInterfaceListInformation>();
			// Each comma-separated token is trimmed before parsing. For example, "PortC, XYZ"
			// gives a list with PortC only. Enum.TryParse also accepts a numeric token, such as
			// "7", which gives a value not defined in the enum.
			foreach (string name in Inquire(portName, string.Empty, new InformationParser("Interfaces")).Split(','))
			{
				if (Enum.TryParse(name.Trim(), out PrinterInterfaceListInformation found))
				{
					interfaces.Add(found);
				}
			}
			return interfaces;
		}

		public static string InquiryStarConfiguration(string portName)
		{
			return Inquire(portName, string.Empty, new InformationParser("StarConfiguration"));
		}

		public static IEnumerable<IManagedPrinterConnection> TryGetStoredConnections(IMainForm mainForm)
		{
			var connections = new List<IManagedPrinterConnection>();
			try
			{
				IRegistryPlumber plumber = MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber();
				// Each subkey becomes one connection. If a read throws partway, the catch below
				// returns the connections read so far.
				foreach (string keyName in plumber.GetSubKeyNames(ConnectionsKey))
				{
					string key = ConnectionsKey + @"\" + keyName;
					// Falls back to the key name when no Name value is stored.
					var connection = new PrinterConnection { Name = plumber.GetValue(key, "Name") ?? keyName, IsNamed = true };
					// A missing or unparsable value leaves the field at its enum zero value,
					// because TryParse sets it to default on failure.
					Enum.TryParse(plumber.GetValue(key, "PrinterModel"), out connection.settings.PrinterModel);
					Enum.TryParse(plumber.GetValue(key, "PrinterEmulation"), out connection.settings.PrinterEmulation);
					Enum.TryParse(plumber.GetValue(key, "InterfaceType"), out connection.settings.InterfaceType);
					Enum.TryParse(plumber.GetValue(key, "LogoStoreStyle"), out connection.settings.LogoStoreStyle);
					// Missing strings become empty. Fields are written directly, so loaded
					// connections start with IsChanged false.
					connection.settings.PortName = plumber.GetValue(key, "PortName") ?? string.Empty;
					connection.settings.PortSettings = plumber.GetValue(key, "PortSettings") ?? string.Empty;
					connections.Add(connection);
				}
			}
			catch
			{
			}
			return connections;
		}

		public static string TryGetLastActiveConnectionName()
		{
			try
			{
				// Any registry exception gives null, the same as having no last-active connection.
				return MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber().GetValue(ApplicationKey, LastActiveConnectionValue);
			}
			catch
			{
				return null;
			}
		}

		public static bool PrinterConnectionCompare(IPrinterConnection a, IPrinterConnection b)
		{
			// Compares five settings with ordinal string equality. Name, LogoStoreStyle and
			// MediaSettingResult are ignored.
			return a.PrinterModel == b.PrinterModel && a.PrinterEmulation == b.PrinterEmulation && a.InterfaceType == b.InterfaceType &&
				a.PortName == b.PortName && a.PortSettings == b.PortSettings;
		}

		public static bool IsConnectionNameAcceptable(string name)
		{
			// Rejects null, empty and whitespace-only names, and the default unnamed name after
			// trimming, ignoring case. For example, a padded, differently cased copy of the
			// default name is rejected.
			return string.IsNullOrWhiteSpace(name) == false &&
				string.Equals(name.Trim(), Properties.Resources.String_UnnamedConnection, StringComparison.OrdinalIgnoreCase) == false;
		}
	}
	#endregion
}
