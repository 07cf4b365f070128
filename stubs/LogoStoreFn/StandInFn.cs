// Stand-in utility-function plug-ins (the real ones are separate products): a plain function that shows what it is
// and the connection it was given. Built as MivaDex.PrinterUtility.LogoStoreFn.dll, and with MAINTENANCE defined
// as MivaDex.PrinterUtility.MaintenanceFn.dll, whose Display's type name holds "Maintenance".
using System;
using System.Windows.Forms;
using MivaDex.PrinterUtility.PrinterUtilityFn;

namespace MivaDex.PrinterUtility.StandInFns
{
    public abstract class StandInFn : IPrinterUtilityFn
    {
        protected StandInFn(IPrinterConnection printerConnection, string title, string description, Control display)
        {
            Title = title;
            Description = description;
            Display = display;
            Display.Text = title + ": a stand-in utility function." + Environment.NewLine + "Connection: " + PrinterModelEnumMapper.MapValue(printerConnection.PrinterModel) +
                ", " + printerConnection.InterfaceType + " " + printerConnection.PortName + ", logo store style " + printerConnection.LogoStoreStyle;
        }

        public string Title { get; }
        public string Description { get; }
        public Control Display { get; }
        public Version Version { get { return GetType().Assembly.GetName().Version; } }
        public string Help { get { return GetType().Name + "/index.htm"; } }
    }

#if MAINTENANCE
    public class MaintenanceFn : StandInFn
    {
        public MaintenanceFn(IPrinterConnection printerConnection) : base(printerConnection, "Maintenance", "Cleaning and parts replacement (stand-in).", new MaintenanceDisplay()) { }
    }

    public class MaintenanceDisplay : Label
    {
    }
#else
    public class LogoStoreFn : StandInFn
    {
        public LogoStoreFn(IPrinterConnection printerConnection) : base(printerConnection, "Logo store", "Stores logos in the printer (stand-in).", new Label()) { }
    }
#endif
}
