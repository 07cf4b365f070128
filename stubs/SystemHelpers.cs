// Stand-in for the MivaDex.Helpers system libraries (Registry, Process, Threading, Printing): small working
// replacements over Microsoft.Win32.Registry, System.Diagnostics.Process, System.Threading and, for the Windows
// spooler, a queue file. Each Factory.I may be replaced by a test's own call.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace MivaDex.Helpers.Registry
{
    public interface IRegistryPlumber
    {
        string[] GetSubKeyNames(string path);
        string GetValue(string path, string name);
        void SetValue(string path, string name, string value);
        void DeleteKey(string path);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IRegistryPlumber New_RegistryPlumber() { return new RegistryPlumber(@"Software"); }
    }

    // Paths are below HKEY_CURRENT_USER\root.
    public class RegistryPlumber : IRegistryPlumber
    {
        readonly string root;

        public RegistryPlumber(string root) { this.root = root; }

        public string[] GetSubKeyNames(string path)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Path.Combine(root, path)))
            {
                return key == null ? new string[] { } : key.GetSubKeyNames();
            }
        }

        public string GetValue(string path, string name)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Path.Combine(root, path)))
            {
                return key?.GetValue(name) as string;
            }
        }

        public void SetValue(string path, string name, string value)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path.Combine(root, path)))
            {
                key.SetValue(name, value);
            }
        }

        public void DeleteKey(string path)
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Path.Combine(root, path), false);
        }
    }
}

namespace MivaDex.Helpers.Process
{
    public interface IProcess : IDisposable
    {
    }

    public interface IProcessStarter
    {
        IProcess DoFileVerb(string filePath, string verb, string workingDirectory);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IProcessStarter New_ProcessStarter() { return new ProcessStarter(); }
    }

    class ProcessStarter : IProcessStarter
    {
        // Shell verbs are Windows'; elsewhere the desktop's opener, xdg-open, opens the file.
        public IProcess DoFileVerb(string filePath, string verb, string workingDirectory)
        {
            var info = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new System.Diagnostics.ProcessStartInfo(filePath) { Verb = verb, UseShellExecute = true, WorkingDirectory = workingDirectory }
                : new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + filePath + "\"") { UseShellExecute = false, WorkingDirectory = workingDirectory };
            var process = System.Diagnostics.Process.Start(info);
            return process == null ? null : new StartedProcess(process);
        }
    }

    class StartedProcess : IProcess
    {
        readonly System.Diagnostics.Process process;
        public StartedProcess(System.Diagnostics.Process process) { this.process = process; }
        public void Dispose() { process.Dispose(); }
    }
}

namespace MivaDex.Helpers.Threading
{
    public interface IThread
    {
        void Start(object parameter);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IThread New_Thread(ParameterizedThreadStart start) { return new BackgroundThread(start); }
    }

    class BackgroundThread : IThread
    {
        readonly Thread thread;
        public BackgroundThread(ParameterizedThreadStart start) { thread = new Thread(start) { IsBackground = true }; }
        public void Start(object parameter) { thread.Start(parameter); }
    }
}

namespace MivaDex.Helpers.Printing
{
    public class PRINTER_INFO_2W
    {
        public string pPrinterName;
        public string pDriverName;
        public string pPortName;
    }

    public interface IWindowsPrintingToolbox
    {
        PRINTER_INFO_2W GetPrinter(string printerName);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IWindowsPrintingToolbox New_WindowsPrintingToolbox() { return new WindowsPrintingToolbox(); }
    }

    // The spooler's queues are the lines "name;driver;port" of queues.txt in the printer stand-in folder.
    class WindowsPrintingToolbox : IWindowsPrintingToolbox
    {
        public PRINTER_INFO_2W GetPrinter(string printerName)
        {
            var path = Path.Combine(MivaDex.StarIO.PrinterFile.Folder, "queues.txt");
            var queue = (File.Exists(path) ? File.ReadAllLines(path) : new string[] { })
                .Select(line => line.Split(';'))
                .FirstOrDefault(fields => fields.Length == 3 && fields[0] == printerName);
            if (queue == null)
            {
                throw new ArgumentException("No printer queue " + printerName);
            }
            return new PRINTER_INFO_2W { pPrinterName = queue[0], pDriverName = queue[1], pPortName = queue[2] };
        }
    }
}
