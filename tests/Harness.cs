/*
 * Starts the printer utility's main form as Program.Main does, once the constructor has swapped
 * the registry, message box, input box, progress and threading factories and DeviceStatusDisplay.I
 * for doubles: a test registry key, message and name boxes answered from queues, a silent progress
 * display, workers run on the caller and a status display that only stores its rows. A test builds
 * the Harness, writes printers and connections with Printer and Store, calls Start, then drives
 * the form with Find, Click and Wizard; Dispose closes the forms and deletes the printer folder.
 * These statics and PRINTER_STANDIN_DIR are process-wide, hence parallel tests are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MivaDex.Helpers;
using MivaDex.Helpers.InputBox;
using MivaDex.Helpers.MsgBox;
using MivaDex.Helpers.ProgressDisplay;
using MivaDex.PrinterUtility;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterUtility.Tests
{
    // Starts the program as Program.Main does, with every dialog answered here, a registry key and a printer folder of its own.
    class Harness : IDisposable
    {
        /// <summary>
        /// Text of each message shown through the message box double, in order.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Answers given to message boxes, first in, first out; once it is empty, MsgBox falls back
        /// to its defaults.
        /// </summary>
        public readonly Queue<DialogResult> MessageAnswers = new Queue<DialogResult>();
        /// <summary>
        /// Names typed into the name prompts, one per prompt; once it is empty, a prompt is
        /// cancelled.
        /// </summary>
        public readonly Queue<string> Names = new Queue<string>();
        /// <summary>
        /// The default text of each name prompt, in order.
        /// </summary>
        public readonly List<string> DefaultNames = new List<string>();
        /// <summary>
        /// Rows and messages of the latest device status shown; null until one is shown, and each
        /// later show replaces both.
        /// </summary>
        public List<TableItem> StatusRows;
        public List<NotificationMessage> StatusMessages;
        /// <summary>
        /// A folder of its own, named with a new GUID, so harnesses do not share printer files; it
        /// is created as the field is set, before the constructor points PRINTER_STANDIN_DIR at it.
        /// </summary>
        public readonly string Printers = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "printers-" + Guid.NewGuid())).FullName;
        /// <summary>
        /// Main forms from Start, disposed in Dispose.
        /// </summary>
        readonly List<Form> forms = new List<Form>();

        public Harness()
        {
            // PrinterFile.Folder reads the variable on every access, so a printer opened from here
            // on is looked up in Printers.
            Environment.SetEnvironmentVariable("PRINTER_STANDIN_DIR", Printers);
            // Deleted straight through the Win32 registry, before the registry double is in place,
            // so each harness starts with no stored connections; false keeps a missing key from
            // throwing.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\PrinterUtilityTests", false);
            // Each Factory.I is a static field, so these doubles serve every later caller in the
            // process until another harness replaces them.
            MivaDex.Helpers.Registry.Factory.I = new Registry();
            MivaDex.Helpers.MsgBox.Factory.I = new MsgBox(this);
            MivaDex.Helpers.InputBox.Factory.I = new InputBox(this);
            MivaDex.Helpers.ProgressDisplay.Factory.I = new Progress();
            MivaDex.Helpers.Threading.Factory.I = new Synchronous();
            DeviceStatusDisplay.I = new StatusDisplay(this);
        }

        public MainForm Start(params string[] args)
        {
            // Builds the form and its presenter through InternalFactory as Program.Main does; the
            // presenter is not returned, so it is found below through reflection.
            var mainForm = (MainForm)InternalFactory.I.New_MainForm();
            InternalFactory.I.New_MainPresenter(mainForm, args);
            // the test host runs from the SDK's folder: the program's folder is this one
            object presenter = ((Delegate)typeof(MainForm).GetField("mainWindowLoaded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm)).Target;
            presenter.GetType().GetField("applicationDirectoryPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(presenter, AppDomain.CurrentDomain.BaseDirectory);
            // Shown so that its controls count as visible; Click relies on that.
            mainForm.Show();
            forms.Add(mainForm);
            return mainForm;
        }

        public void Store(string name, PrinterModel model, string portName, PrinterEmulation emulation = PrinterEmulation.StarPRNT)
        {
            // Always Ethernet; the printer file for portName is written separately with Printer.
            var connection = new PrinterConnection { PrinterModel = model, PrinterEmulation = emulation, InterfaceType = InterfaceType.Ethernet, PortName = portName };
            // Saved under name, then offered as the active connection; the result of
            // TryRegisterAsActiveConnection is not checked.
            connection.Save(name);
            connection.TryRegisterAsActiveConnection();
        }

        public string Printer(string portName, string lines)
        {
            string path = Path.Combine(Printers, portName.Replace(':', '_') + ".ini");
            // Spaces split the lines, so "PaperEmpty=true CoverOpen=false" becomes two Key=Value
            // lines and no value can hold a space.
            File.WriteAllText(path, lines.Replace(' ', '\n'));
            // The caller can add .out to this path to read the bytes the program wrote to the
            // printer.
            return path;
        }

        public static string[] Stored()
        {
            // Uses whichever registry factory is current, so after the constructor this lists the
            // test key's connections.
            var plumber = MivaDex.Helpers.Registry.Factory.I.New_RegistryPlumber();
            // Each subkey's Name value, sorted so a test can compare without depending on the
            // registry's order; a subkey with no Name gives null.
            return plumber.GetSubKeyNames(@"MivaDex\PrinterUtility\Connections")
                .Select(key => plumber.GetValue(@"MivaDex\PrinterUtility\Connections\" + key, "Name")).OrderBy(name => name).ToArray();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches every descendant, hidden ones too; Single throws when no control, or more
            // than one, has the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string buttonName)
        {
            // PerformClick does nothing for a hidden or disabled button, so such a click passes
            // silently.
            Find<Button>(parent, buttonName).PerformClick();
        }

        // A link is clicked as the mouse would: its LinkClicked event.
        public static void Click(LinkLabel link)
        {
            // OnLinkClicked is protected, hence reflection; the event carries Links[0], so
            // handlers always see the label's first link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        public static FnSelector[] FnSelectors(MainForm mainForm)
        {
            // Only FnSelectors directly inside FlowLayoutPanels that are direct children of
            // content are found, in control order.
            return mainForm.content.Controls.OfType<FlowLayoutPanel>().SelectMany(panel => panel.Controls.OfType<FnSelector>()).ToArray();
        }

        // Fills the connection wizard's pages and presses Done.
        public static void Wizard(MainForm mainForm, string interfaceType, string port, string model, string emulation = "StarPRNT")
        {
            Find<ComboBox>(mainForm.content, "interfaceType").SelectedItem = interfaceType;
            Find<TextBox>(mainForm.content, "portName").Text = port;
            Find<ComboBox>(mainForm.content, "printerModel").SelectedItem = model;
            Find<ComboBox>(mainForm.content, "printerEmulation").SelectedItem = emulation;
            // Three Next clicks and Done fit a four-page wizard, since Next is hidden on the last
            // page and Done on the others: with more pages Done is still hidden and its click does
            // nothing, and a page whose Leaving returns false holds the wizard where it is.
            Click(mainForm.content, "Next");
            Click(mainForm.content, "Next");
            Click(mainForm.content, "Next");
            Click(mainForm.content, "Done");
        }

        public void Dispose()
        {
            // Forms first, then the folder; the test registry key and the swapped factories stay
            // as they are until the next harness's constructor resets them.
            forms.ForEach(form => form.Dispose());
            Directory.Delete(Printers, true);
        }

        class Registry : MivaDex.Helpers.Registry.Factory
        {
            /// <summary>
            /// Roots every plumber from this factory at Software\PrinterUtilityTests under
            /// HKEY_CURRENT_USER instead of the stub's Software, so stored connections land in the
            /// test key.
            /// </summary>
            public override MivaDex.Helpers.Registry.IRegistryPlumber New_RegistryPlumber() { return new MivaDex.Helpers.Registry.RegistryPlumber(@"Software\PrinterUtilityTests"); }
        }

        // Answers each message from MessageAnswers, else Yes to a question, Cancel to Retry/Cancel and OK to the rest.
        class MsgBox : MivaDex.Helpers.MsgBox.Factory, IMsgBoxProvider
        {
            readonly Harness harness;
            public MsgBox(Harness harness) { this.harness = harness; }
            public override IMsgBoxProvider New_MsgBoxProvider() { return this; }
            /// <summary>
            /// The owner is dropped and the call goes to the overload below, so both record the
            /// text alike.
            /// </summary>
            public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return Show(text, caption, buttons, icon); }

            public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                harness.Messages.Add(text);
                // A queued answer is used whatever the buttons are; for example, with No queued,
                // even an OK box returns No.
                return harness.MessageAnswers.Count > 0 ? harness.MessageAnswers.Dequeue() :
                    buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : buttons == MessageBoxButtons.RetryCancel ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        // Answers each name prompt with the next of Names (OK), or Cancel when there is none.
        class InputBox : MivaDex.Helpers.InputBox.Factory, IInputBoxProvider
        {
            readonly Harness harness;
            public InputBox(Harness harness) { this.harness = harness; }
            public override IInputBoxProvider New_InputBoxProvider() { return this; }

            public DialogResult ShowInputBox(string prompt, string title, string defaultText, bool masked, MessageBoxButtons buttons, out string text)
            {
                // Recorded before answering, so it holds one entry per prompt even when the prompt
                // is cancelled.
                harness.DefaultNames.Add(defaultText);
                // Prompt, title, masking and buttons are ignored; a null queued in Names also
                // cancels.
                text = harness.Names.Count > 0 ? harness.Names.Dequeue() : null;
                return text == null ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        // Counts the show requests that reach the main form and hands them on: under Xvfb no window manager minimizes or activates it.
        public class FrontRecorder : System.Runtime.Remoting.Proxies.RealProxy
        {
            readonly IMainForm mainForm;
            /// <summary>
            /// Number of BringFront calls seen so far.
            /// </summary>
            public int BringFronts;
            /// <summary>
            /// The form behind the proxy; the object to pass on as IMainForm comes from
            /// GetTransparentProxy.
            /// </summary>
            public FrontRecorder(IMainForm mainForm) : base(typeof(IMainForm)) { this.mainForm = mainForm; }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
                BringFronts += call.MethodName == nameof(IMainForm.BringFront) ? 1 : 0;
                // Hands each call to the real form by reflection with its arguments and returns
                // its result.
                return new System.Runtime.Remoting.Messaging.ReturnMessage(call.MethodBase.Invoke(mainForm, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        class Progress : MivaDex.Helpers.ProgressDisplay.Factory, IProgressDisplay
        {
            /// <summary>
            /// One object is both factory and display, and every member does nothing, so a progress
            /// display never appears and Show returns at once.
            /// </summary>
            public override IProgressDisplay New_ProgressDisplay() { return this; }
            public string Title { set { } }
            public System.Drawing.Size Size { set { } }
            public ProgressBarStyle Style { set { } }
            public int MarqueeAnimationSpeed { set { } }
            public void Show(IWin32Window owner) { }
            public void Close() { }
        }

        // Runs the worker at once on the calling thread.
        class Synchronous : MivaDex.Helpers.Threading.Factory, MivaDex.Helpers.Threading.IThread
        {
            System.Threading.ParameterizedThreadStart start;
            /// <summary>
            /// One instance is both factory and thread: New_Thread keeps only the latest start, so
            /// Start runs the worker given last.
            /// </summary>
            public override MivaDex.Helpers.Threading.IThread New_Thread(System.Threading.ParameterizedThreadStart start) { this.start = start; return this; }
            /// <summary>
            /// The worker runs to its end on the calling thread before Start returns, so a test can
            /// check results right after the click that started it, and an exception from the
            /// worker reaches that caller.
            /// </summary>
            public void Start(object parameter) { start(parameter); }
        }

        class StatusDisplay : DeviceStatusDisplay
        {
            readonly Harness harness;
            public StatusDisplay(Harness harness) { this.harness = harness; }

            /// <summary>
            /// Title and owner are ignored; the lists are kept, not copied, so a change made to
            /// them after this call shows up in StatusRows and StatusMessages.
            /// </summary>
            public override void Show(string title, List<TableItem> items, List<NotificationMessage> messages, IWin32Window owner)
            {
                harness.StatusRows = items;
                harness.StatusMessages = messages;
            }
        }
    }
}
