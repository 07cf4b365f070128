/*
 * Drives each user job end to end through the main form. Each test creates a Harness inside a
 * using block and seeds it with stored connections, simulated printers or files. It then starts
 * the form and clicks menu items, buttons and links as a user would. Answers to name prompts and
 * message boxes are queued on the harness beforehand. The tests check results through the form's
 * controls, the messages and default names the harness records, and the stored connection names.
 * The static helpers Find, Click, Wizard, Stored and FnSelectors come from Harness through the
 * using static directive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MivaDex.PrinterUtility;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using Xunit;
using static PrinterUtility.Tests.Harness;
using Resources = MivaDex.PrinterUtility.Properties.Resources;

namespace PrinterUtility.Tests
{
    // One test a job of ../shared/JOBS.md, through MainPresenter and the classes InternalFactory creates.
    public class JobsTests
    {
        [Fact]
        public void Job01_Start_WithoutStoredConnection_ShowsWizardThatCannotBeCanceled()
        {
            using (var harness = new Harness())
            {
                // With nothing stored, the first start lands in the connection wizard. Cancel and
                // the return button are both hidden, so the user cannot leave the wizard without
                // creating a connection.
                var mainForm = harness.Start();
                Assert.NotNull(Find<ComboBox>(mainForm.content, "interfaceType"));
                Assert.False(Find<Button>(mainForm.content, "Cancel").Visible);
                Assert.False(mainForm.returnButton.Visible);
            }
        }

        [Fact]
        public void Job02_SecondStart_BringsRunningWindowToFront()
        {
            using (var harness = new Harness())
            {
                var mainForm = harness.Start();
                // The window is minimized first so the final assertion can show that the second
                // start restored it to Normal.
                mainForm.WindowState = FormWindowState.Minimized;
                // The listener is handed the recorder's transparent proxy instead of the form, so
                // every bring-to-front call it makes is counted in BringFronts.
                var recorder = new FrontRecorder(mainForm);
                new ShowWindowListener((IMainForm)recorder.GetTransparentProxy()).StartListening();
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        // A caller that resets its connection must not stop the listener.
                        var resetting = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        resetting.Connect("127.0.0.1", 20801);
                        // Setting linger on with a zero timeout makes Close reset the connection
                        // instead of shutting it down gracefully. This is the abrupt caller the
                        // listener has to survive.
                        resetting.LingerState = new System.Net.Sockets.LingerOption(true, 0);
                        resetting.Close();
                        break;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        Thread.Sleep(50);
                    }
                }
                // Invoking the assembly's entry point with no arguments acts as the program being
                // started a second time while the first window is still open.
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { } });
                // Messages are pumped until the first bring-to-front arrives, or for at most 100
                // rounds of 50 ms.
                for (int i = 0; i < 100 && recorder.BringFronts == 0; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                // One more pump lets any queued window-state change take effect before the
                // assertions read it.
                Application.DoEvents();
                // The count must be exactly 1. The reset connection must not count as a request,
                // and the second start must ask only once.
                Assert.Equal(1, recorder.BringFronts);
                Assert.Equal(FormWindowState.Normal, mainForm.WindowState);
            }
        }

        [Fact]
        public void Job03_NewConnection_AsksNameAndShowsDriverNote()
        {
            using (var harness = new Harness())
            {
                // One stored connection makes the start show the dashboard, so the wizard is
                // opened from the New menu item instead. This time Cancel is visible.
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                mainForm.newMenuItem.PerformClick();
                Assert.True(Find<Button>(mainForm.content, "Cancel").Visible);
                // The name is queued before the wizard runs because the name prompt takes its
                // answer from this queue when Done is pressed.
                harness.Names.Enqueue("Second");
                Wizard(mainForm, "Ethernet", "10.0.0.9", "TSP100IV");
                Assert.Equal("TSP100IV-Ethernet:10.0.0.9", harness.DefaultNames.Last());
                Assert.Contains(Resources.String_InstallDriverFromQueue_MCP, harness.Messages);
                Assert.Equal(new[] { "Second", "Shop" }, Stored());
                Assert.Equal("Second", mainForm.connectionList.SelectedItem);
            }
        }

        [Fact]
        public void Job03_NewLabelConnectionWithUnsetMedia_GoesOnToMediaSetting()
        {
            using (var harness = new Harness())
            {
                // The simulated printer reports MediaInitState=Unset. That is what sends a label
                // model from the wizard's Done on to the media setting page.
                harness.Printer("TCP:10.0.0.8", "Model=mC-Label3 MediaInitState=Unset");
                var mainForm = harness.Start();
                harness.Names.Enqueue("Label");
                Wizard(mainForm, "Ethernet", "10.0.0.8", "mC-Label3");
                Assert.NotNull(Find<ComboBox>(mainForm.content, "mediaType"));
            }
        }

        [Fact]
        public void Job04_ChangeConnection_DoneSavesTheChange()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                mainForm.changeButton.PerformClick();
                Assert.Equal("10.0.0.5", Find<TextBox>(mainForm.content, "portName").Text);
                Wizard(mainForm, "Ethernet", "10.0.0.6", "mC-Print3");
                Assert.Contains("Port: 10.0.0.6", mainForm.connectionLabel.Text);
                // The plain address typed in the wizard is stored back with its TCP: prefix.
                Assert.Equal("TCP:10.0.0.6", PrinterConnection.TryGetStoredConnections(mainForm).Single().PortName);
            }
        }

        [Fact]
        public void Job05_SaveConnection_RefusesBadNameThenStoresForNextStart()
        {
            using (var harness = new Harness())
            {
                var mainForm = harness.Start();
                // The backslash name is refused, so nothing is stored and the wizard stays open. A
                // second queued name can then be accepted by clicking Done again.
                harness.Names.Enqueue(@"a\b");
                Wizard(mainForm, "Ethernet", "10.0.0.5", "mC-Print3");
                Assert.Contains(Resources.String_ConnectionName_InvalidCharacter, harness.Messages);
                Assert.Empty(Stored());
                harness.Names.Enqueue("Shop");
                Click(mainForm.content, "Done");
                Assert.Equal(new[] { "Shop" }, Stored());

                // Starting again in the same harness acts as the next program start. The stored
                // connection is selected and its functions are listed.
                var restarted = harness.Start();
                Assert.Equal("Shop", restarted.connectionList.SelectedItem);
                Assert.NotEmpty(FnSelectors(restarted));
            }
        }

        [Fact]
        public void Job06_RenameConnection_ChangesWhatIsStored()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                harness.Names.Enqueue("Store");
                // Renaming changes three things at once: the stored name, the list selection and
                // the last active name.
                mainForm.renameMenuItem.PerformClick();
                Assert.Equal(new[] { "Store" }, Stored());
                Assert.Equal("Store", mainForm.connectionList.SelectedItem);
                Assert.Equal("Store", PrinterConnection.TryGetLastActiveConnectionName());
            }
        }

        [Fact]
        public void Job07_DeleteConnection_AfterYes_LastOneOpensWizard()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                // Only the first delete gets a queued No, which keeps the connection. The second
                // delete removes it, and with no connection left the wizard opens.
                harness.MessageAnswers.Enqueue(DialogResult.No);
                mainForm.deleteMenuItem.PerformClick();
                Assert.Equal(new[] { "Shop" }, Stored());
                mainForm.deleteMenuItem.PerformClick();
                Assert.Empty(Stored());
                Assert.NotNull(Find<ComboBox>(mainForm.content, "interfaceType"));
            }
        }

        [Fact]
        public void Job08_SelectStoredConnection_LoadsItAsLastActive()
        {
            using (var harness = new Harness())
            {
                harness.Store("A", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                harness.Store("B", PrinterModel.TSP100IVSK1, "TCP:10.0.0.6");
                var mainForm = harness.Start();
                // B was stored second, and it is the one selected at start.
                Assert.Equal("B", mainForm.connectionList.SelectedItem);
                // Setting SelectedItem alone loads the connection and records it as last active,
                // with no extra click.
                mainForm.connectionList.SelectedItem = "A";
                Assert.Contains("Model: mC-Print3", mainForm.connectionLabel.Text);
                Assert.Equal("A", PrinterConnection.TryGetLastActiveConnectionName());
            }
        }

        [Fact]
        public void Job09_CheckConnection_ShowsStatusFirmwareWarningsAndPrints()
        {
            using (var harness = new Harness())
            {
                // The firmware folder holds one JSON file per model. The local server answers
                // firmware queries from it at the given address.
                string firmware = Directory.CreateDirectory(Path.Combine(harness.Printers, "firmware")).FullName;
                File.WriteAllText(Path.Combine(firmware, "mC-Label3.json"), "{\"FileInfoList\":[{\"FileName\":\"f.bin\",\"MainVersion\":\"1.2\",\"BootVersion\":\"1.0\"}],\"Result\":\"OK\"}");
                var server = FirmwareInfoServer.Start("http://127.0.0.1:18089/", firmware);
                // The printer's firmware 1.0 is older than the served 1.2, which produces the
                // firmware warning. PaperNearEmpty and the serial number show up as status rows.
                string printer = harness.Printer("TCP:10.0.0.7", "Model=mC-Label3 FirmwareVersion=1.0 SerialNumber=SN42 PaperNearEmpty=true MediaInitState=Set");
                harness.Store("Label", PrinterModel.MCigmaMC310, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                mainForm.checkButton.PerformClick();
                // The server can be closed right after the check because the status rows and the
                // warning have already been recorded.
                server.Close();

                Assert.Equal(Resources.String_NearEmpty, harness.StatusRows.Single(row => row.Title == Resources.String_Paper).Value);
                Assert.Equal("SN42", harness.StatusRows.Single(row => row.Title == Resources.String_ProductSerialNumber).Value);
                string warning = harness.StatusMessages.Single().Text;
                Assert.Contains(Resources.String_FirmwareDependency_Warning, warning);
                Assert.Contains(Resources.String_LatestFirmware + " : 1.2", warning);
                // Whatever is sent to the simulated printer is appended to its ".out" file. The
                // test print text must come last, followed by the shown bytes.
                Assert.EndsWith("Connection check print.\n\n\n\x1b" + "d3", File.ReadAllText(printer + ".out"));
            }
        }

        [Fact]
        public void Job10_Help_ListsProgramAndFunctionsAndOpensHelpFile()
        {
            // PATH is changed for the whole process, so its old value is kept here and restored in
            // the finally block.
            string path = Environment.GetEnvironmentVariable("PATH");
            using (var harness = new Harness())
            {
                // the desktop's opener, recording the file it is handed
                string opener = Path.Combine(harness.Printers, "xdg-open"), opened = opener + ".log";
                File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.log\"\n");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "+x " + opener) { UseShellExecute = false }).WaitForExit();
                // With PATH reduced to the harness folder, this script is the xdg-open that gets
                // run.
                Environment.SetEnvironmentVariable("PATH", harness.Printers);
                try
                {
                    harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                    var mainForm = harness.Start();
                    mainForm.helpMenuItem.PerformClick();
                    var launcher = Application.OpenForms.OfType<HelpLauncher>().Single();
                    var list = launcher.Controls.OfType<ListBox>().Single();
                    var open = launcher.Controls.OfType<Button>().Single();
                    // The first entry is the program with its version. The function entries that
                    // follow have no fixed order, so they are sorted before comparing.
                    Assert.Equal("Printer Utility  1.0.0.0", list.Items[0]);
                    Assert.Equal(new[] { "Logo store  1.0.0.0", "Maintenance  1.0.0.0" }, list.Items.Cast<string>().Skip(1).OrderBy(item => item));
                    open.PerformClick();
                    // The opener runs as a separate process, so the test polls for up to about 10
                    // seconds until its log is non-empty.
                    for (int i = 0; i < 100 && (File.Exists(opened) == false || new FileInfo(opened).Length == 0); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "en", "PrinterUtility", "index.htm"), File.ReadAllText(opened));
                    Assert.Empty(harness.Messages);
                    // With the opener deleted, the launch fails. The user is told the help was not
                    // shown.
                    File.Delete(opener);
                    open.PerformClick();
                    Assert.Equal(new[] { Resources.String_HelpNotShown }, harness.Messages);
                    // The entry at index 1 is a function, and the test expects it to have no help,
                    // which gives HelpNotAvailable.
                    list.SelectedIndex = 1;
                    open.PerformClick();
                    Assert.Equal(Resources.String_HelpNotAvailable, harness.Messages.Last());
                    // The launcher is an open form of its own, so it is disposed here.
                    launcher.Dispose();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }

        [Fact]
        public void Job11_ReturnToDashboard_FromFunctionAndFromWizard()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                // Each function selector holds one LinkLabel. Clicking it opens that function, and
                // Return brings back the dashboard.
                Click(FnSelectors(mainForm)[0].Controls.OfType<LinkLabel>().Single());
                mainForm.returnButton.PerformClick();
                Assert.NotEmpty(FnSelectors(mainForm));
                mainForm.changeButton.PerformClick();
                // The port is edited in the wizard but never confirmed. Returning must discard the
                // edit, so the label still shows 10.0.0.5.
                Find<TextBox>(mainForm.content, "portName").Text = "10.0.0.9";
                mainForm.returnButton.PerformClick();
                Assert.NotEmpty(FnSelectors(mainForm));
                Assert.Contains("Port: 10.0.0.5", mainForm.connectionLabel.Text);
            }
        }

        [Fact]
        public void Job12_TSP650IILogoStoreStyle_SwitchesFunctionsAndIsSaved()
        {
            using (var harness = new Harness())
            {
                harness.Store("Logo", PrinterModel.TSP650II, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                // A TSP650II stored with the default style has no Logo store function. The menu
                // item switches it to Old, shows the function and stores the new style.
                Assert.DoesNotContain("Logo store", FnSelectors(mainForm).Select(fn => fn.Title));
                mainForm.logoStoreMenuItem.PerformClick();
                Assert.Contains("Logo store", FnSelectors(mainForm).Select(fn => fn.Title));
                Assert.Equal(LogoStoreStyle.Old, PrinterConnection.TryGetStoredConnections(mainForm).Single().LogoStoreStyle);
            }
        }

        [Fact]
        public void Job13_RemoteConfigSetting_FailureIsShown()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                Assert.True(mainForm.remoteConfigMenuItem.Available);
                // the test host's folder holds no RemoteConfigSetting.exe
                mainForm.remoteConfigMenuItem.PerformClick();
                // The failed launch is reported in exactly one message.
                Assert.Single(harness.Messages);
            }
        }

        [Fact]
        public void Job14_ChangeMediaType_DoneSetsPrintersMediaInitState()
        {
            using (var harness = new Harness())
            {
                string printer = harness.Printer("TCP:10.0.0.7", "Model=mC-Label3 MediaInitState=Unset MediaSettingResult=Success");
                harness.Store("Label", PrinterModel.MCigmaMC310, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                mainForm.mediaButton.PerformClick();
                // Index 1 of the media types is chosen. Done then writes MediaType=BlackMark and
                // MediaInitState=Set into the simulated printer's file.
                Find<ComboBox>(mainForm.content, "mediaType").SelectedIndex = 1;
                Click(mainForm.content, "Next");
                Click(mainForm.content, "Done");
                string[] lines = File.ReadAllLines(printer);
                Assert.Contains("MediaType=BlackMark", lines);
                Assert.Contains("MediaInitState=Set", lines);
                Assert.NotEmpty(FnSelectors(mainForm));
            }
        }

        [Fact]
        public void Job15_MaintenanceNotice_ClickOpensMaintenanceFunction()
        {
            using (var harness = new Harness())
            {
                // CleaningNotification=true is what makes the maintenance link visible with a text
                // starting "Cleaning".
                harness.Printer("TCP:10.0.0.7", "Model=mC-Label3 CleaningNotification=true");
                harness.Store("Label", PrinterModel.MCigmaMC310, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                Assert.True(mainForm.maintenanceLink.Visible);
                Assert.StartsWith("Cleaning", mainForm.maintenanceLink.Text);
                Click(mainForm.maintenanceLink);
                Assert.Equal("Maintenance", mainForm.titleLabel.Text);
            }
        }

        [Fact]
        public void Job16_UtilityFunctions_ListedAndShownWithTitle()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.TSP100IVSK1, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                var logoStore = FnSelectors(mainForm).Single(fn => fn.Title == "Logo store");
                Click(logoStore.Controls.OfType<LinkLabel>().Single());
                Assert.Equal("Logo store", mainForm.titleLabel.Text);
                // The function's first control shows the connection it works on, written as model,
                // interface and port.
                Assert.Contains("Connection: TSP100IV, Ethernet TCP:10.0.0.5", mainForm.content.Controls[0].Text);
            }
        }

        [Fact]
        public void Job17_WindowsPrinterQueue_AddsThenReusesConnection()
        {
            using (var harness = new Harness())
            {
                // Each line of the queue file lists a queue's fields separated by semicolons. Only
                // "Star TSP100IV" is known here.
                File.WriteAllText(Path.Combine(harness.Printers, "queues.txt"), "Star TSP100IV;Star TSP100IV Raster;USB001\n");
                harness.Names.Enqueue("Queue");
                // The -WindowsPrinterQueue argument offers the queue name as the default name. The
                // connection is stored under the queued answer "Queue", with the printer driver as
                // its interface.
                var mainForm = harness.Start("-WindowsPrinterQueue", "Star TSP100IV");
                Assert.Equal(new[] { "Star TSP100IV" }, harness.DefaultNames);
                Assert.Equal(new[] { "Queue" }, Stored());
                Assert.Contains("Model: TSP100IV", mainForm.connectionLabel.Text);
                Assert.Contains("Interface: Printer driver", mainForm.connectionLabel.Text);

                // Starting again with the same queue reuses the stored connection, so no second
                // default name is asked for.
                harness.Start("-WindowsPrinterQueue", "Star TSP100IV");
                Assert.Single(harness.DefaultNames);
                // An unknown queue establishes no connection, and the user is told that another
                // connection was loaded instead.
                harness.Start("-WindowsPrinterQueue", "Unknown");
                Assert.Equal(new[] { Resources.String_WindowsPrinterQueue_ConnectionNotEstablished_AnotherLoaded }, harness.Messages);
            }
        }
    }
}
