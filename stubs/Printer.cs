// Stand-in for the printer (a device) and the StarIO, StarIO10, StarCommandManager and StarConfigurationFormatHelpers
// libraries that talk to it. The printer is a file: see PrinterFile and README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MivaDex.StarIO
{
    public class PortException : Exception
    {
        public PortException(string message) : base(message) { }
    }

    public class StarPrinterStatus
    {
        public bool HasError { get; set; }
        public bool CleaningNotification { get; set; }
        public bool PartsReplacementNotification { get; set; }
    }

    public interface IPort
    {
        uint WritePort(byte[] data, uint offset, uint size);
        uint ReadPort(ref byte[] buffer, uint offset, uint size);
        StarPrinterStatus GetParsedStatus();
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IPort GetPort(string portName, string portSettings, int timeoutMillis) { return new PrinterFile(portName); }
        /// <summary>
        /// Does nothing in this stub, unlike StarIO, where ReleasePort closes the port got from
        /// GetPort.
        /// </summary>
        public virtual void ReleasePort(IPort port) { }
    }

    // The printer: file <port name with : / \ as _>.ini in $PRINTER_STANDIN_DIR, else in printers/ beside the program,
    // of "Key=Value" lines; no file, no port. Every byte written is appended to the same name plus .out. A written line
    // "!Key=Value" sets that key in the file, and "?Key" makes the printer answer the key's value and a line feed.
    class PrinterFile : IPort
    {
        internal static string Folder
        {
            get { return Environment.GetEnvironmentVariable("PRINTER_STANDIN_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printers"); }
        }

        readonly string path;
        readonly List<byte> answer = new List<byte>();

        public PrinterFile(string portName)
        {
            path = Path.Combine(Folder, Regex.Replace(portName ?? string.Empty, @"[:/\\]", "_") + ".ini");
            if (File.Exists(path) == false)
            {
                throw new PortException("The port " + portName + " cannot be opened.");
            }
        }

        internal Dictionary<string, string> Values
        {
            get
            {
                var values = new Dictionary<string, string>();
                foreach (var pair in File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2))
                {
                    values[pair[0].Trim()] = pair[1].Trim();
                }
                return values;
            }
        }

        internal bool HasError
        {
            get
            {
                var values = Values;
                return new[] { "HasError", "PaperEmpty", "CoverOpen" }.Any(key => values.TryGetValue(key, out var value) && value == "true");
            }
        }

        // Sets each writable property of target from the key of its name: true/false, a number or an enum member.
        internal T Fill<T>(T target)
        {
            var values = Values;
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                values.TryGetValue(property.Name, out var value);
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(bool))
                {
                    property.SetValue(target, value == "true");
                }
                else if (type == typeof(int))
                {
                    property.SetValue(target, int.TryParse(value, out var number) ? number : 0);
                }
                else if (type.IsEnum && string.IsNullOrEmpty(value) == false)
                {
                    property.SetValue(target, Enum.Parse(type, value));
                }
            }
            return target;
        }

        public uint WritePort(byte[] data, uint offset, uint size)
        {
            using (var output = new FileStream(path + ".out", FileMode.Append))
            {
                output.Write(data, (int)offset, (int)size);
            }
            foreach (var line in Encoding.ASCII.GetString(data, (int)offset, (int)size).Split('\n'))
            {
                if (line.StartsWith("?"))
                {
                    Values.TryGetValue(line.Substring(1), out var value);
                    answer.AddRange(Encoding.ASCII.GetBytes(value + "\n"));
                }
                else if (line.StartsWith("!") && line.Contains("="))
                {
                    var key = line.Substring(1, line.IndexOf('=') - 1);
                    var lines = File.ReadAllLines(path).Where(old => old.Split('=')[0].Trim() != key);
                    File.WriteAllLines(path, lines.Concat(new[] { line.Substring(1) }));
                }
            }
            return size;
        }

        public uint ReadPort(ref byte[] buffer, uint offset, uint size)
        {
            var count = Math.Min((int)size, answer.Count);
            answer.CopyTo(0, buffer, (int)offset, count);
            answer.RemoveRange(0, count);
            return (uint)count;
        }

        public StarPrinterStatus GetParsedStatus()
        {
            var status = Fill(new StarPrinterStatus());
            status.HasError = HasError;
            return status;
        }
    }
}

namespace MivaDex.StarIO10
{
    public enum DrawerOpenedMethod
    {
        ByCommand,
        ByHand
    }

    public class StarPrinterStatusDetail
    {
        public int DetectedPaperWidth { get; set; }
        public bool? RollPositionError { get; set; }
        public bool? Drawer1OpenCloseSignal { get; set; }
        public bool? Drawer2OpenCloseSignal { get; set; }
        public bool? Drawer3OpenCloseSignal { get; set; }
        public bool? Drawer4OpenCloseSignal { get; set; }
        public DrawerOpenedMethod Drawer1OpenedMethod { get; set; }
        public DrawerOpenedMethod Drawer2OpenedMethod { get; set; }
        public DrawerOpenedMethod Drawer3OpenedMethod { get; set; }
        public DrawerOpenedMethod Drawer4OpenedMethod { get; set; }
        public bool? ExternalDevice1Connected { get; set; }
        public bool? ExternalDevice2Connected { get; set; }
        public bool? ExternalDevice3Connected { get; set; }
        public bool? ExternalDevice4Connected { get; set; }
    }

    public class StarPrinterStatus
    {
        public bool HasError { get; set; }
        public bool PaperEmpty { get; set; }
        public bool PaperNearEmpty { get; set; }
        public bool CoverOpen { get; set; }
        public bool DrawerOpenCloseSignal { get; set; }
        public StarPrinterStatusDetail Detail { get; set; }
        // Every true/false key of the printer that has no property of its own.
        public Dictionary<string, object> Reserved { get; set; }
    }

    public class StarPrinter
    {
        readonly string portName;

        public StarPrinter(string portName) { this.portName = portName; }

        public StarPrinterStatus GetStatus()
        {
            var printer = new MivaDex.StarIO.PrinterFile(portName);
            var status = printer.Fill(new StarPrinterStatus());
            status.HasError = printer.HasError;
            status.Detail = printer.Fill(new StarPrinterStatusDetail());
            status.Reserved = printer.Values.Where(pair => pair.Value == "true" || pair.Value == "false")
                .ToDictionary(pair => pair.Key, pair => (object)(pair.Value == "true"));
            return status;
        }
    }
}

namespace MivaDex.StarCommandManager
{
    public enum MediaInitState
    {
        Unset,
        Set
    }
}

namespace MivaDex.StarCommandManager.CommandParser
{
    public abstract class CommandParser
    {
        protected abstract string Command { get; }

        protected abstract void Parse(string answer);

        // Writes the command, then reads until the answer's line feed; finished on return when the delegates are.
        public async Task RetrieveInformationAsync(Func<List<byte>, int, Task> write, Func<int, Task<byte[]>> read, int timeout)
        {
            await write(new List<byte>(Encoding.ASCII.GetBytes(Command)), timeout);
            var answer = new List<byte>();
            while (answer.Contains((byte)'\n') == false)
            {
                var part = await read(timeout);
                if (part == null)
                {
                    throw new TimeoutException();
                }
                answer.AddRange(part);
            }
            Parse(Encoding.ASCII.GetString(answer.ToArray()).TrimEnd('\n'));
        }
    }

    // Sets each "Key=Value" given, then asks the printer for the value of one key.
    public class InformationParser : CommandParser
    {
        readonly string command;

        public InformationParser(string key, params string[] settings)
        {
            command = string.Concat(settings.Select(setting => "!" + setting + "\n")) + "?" + key + "\n";
        }

        public string Value { get; private set; }

        protected override string Command { get { return command; } }

        protected override void Parse(string answer) { Value = answer; }
    }

    public class MediaInitStateParser : InformationParser
    {
        public MediaInitStateParser() : base("MediaInitState") { }

        public MediaInitState State { get { return (MediaInitState)Enum.Parse(typeof(MediaInitState), Value); } }
    }
}

namespace MivaDex.StarConfigurationFormatHelpers
{
    public class PrinterControl
    {
        public string ExtDeviceChannelAssign { get; set; }
    }

    public class Configuration
    {
        public PrinterControl PrinterControl { get; set; }
    }

    public class StarConfigurationFormat
    {
        public List<Configuration> Configurations { get; set; }
    }

    public class JsonUtil
    {
        public StarConfigurationFormat DeserializeStarConfigurationFormat(string json)
        {
            return JsonConvert.DeserializeObject<StarConfigurationFormat>(json);
        }
    }
}
