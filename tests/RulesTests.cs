/*
 * Checks the rules and error paths under the jobs. These are connection name checks,
 * PrinterConnection change tracking and rollback, and cancelling the wizard. They also cover which
 * status rows each model gets, the test print bytes for each emulation, failure messages from the
 * check and media setting, and the function collector's exclude list. Each test uses the same
 * harness pattern as the job tests: seed it, start the form, act, then compare what the harness
 * recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MivaDex.PrinterUtility;
using MivaDex.PrinterUtility.PrinterUtilityFn;
using Xunit;
using static PrinterUtility.Tests.Harness;
using Resources = MivaDex.PrinterUtility.Properties.Resources;

namespace PrinterUtility.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RulesTests
    {
        [Fact]
        public void ConnectionName_BackslashEmptyReservedOrTakenInAnyCase_IsRefused()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                harness.Store("Other", PrinterModel.MCPrint3, "TCP:10.0.0.6");
                var mainForm = harness.Start();
                // Each name is tried by renaming. The empty name and the unnamed-connection text
                // are both reserved. "SHOP" counts as taken because an existing name differs from
                // it only in case.
                foreach (string name in new[] { @"a\b", "", Resources.String_UnnamedConnection, "SHOP" })
                {
                    harness.Names.Enqueue(name);
                    mainForm.renameMenuItem.PerformClick();
                }
                Assert.Equal(new[] { Resources.String_ConnectionName_InvalidCharacter, Resources.String_ConnectionName_IsReserved,
                    Resources.String_ConnectionName_IsReserved, Resources.String_ConnectionName_IsTaken }, harness.Messages);
                // None of the four renames changed what is stored.
                Assert.Equal(new[] { "Other", "Shop" }, Stored());
            }
        }

        [Fact]
        public void PrinterConnection_RealChangesAreTrackedAndRolledBack_HandlerCalledOnce()
        {
            using (var harness = new Harness())
            {
                var connection = new PrinterConnection();
                int calls = 0;
                PrinterConnectionChangedEventHandler handler = changed => calls++;
                // The same handler is subscribed twice but runs only once for each change.
                connection.SubscribePrinterConnectionChangedEvent(handler);
                connection.SubscribePrinterConnectionChangedEvent(handler);
                connection.SetRollbackPoint();
                // Eight properties are set, but the last one repeats the same PortName and raises
                // nothing. That gives 7 calls.
                connection.PrinterModel = PrinterModel.MCigmaMC310;
                connection.PrinterEmulation = PrinterEmulation.StarLineMode;
                connection.InterfaceType = InterfaceType.USB;
                connection.PortName = "USBPRN:1";
                connection.PortSettings = "x";
                connection.LogoStoreStyle = LogoStoreStyle.Old;
                connection.MediaSettingResult = MediaSettingResult.NotEnoughRoom;
                connection.PortName = "USBPRN:1";
                Assert.Equal(7, calls);
                Assert.True(connection.IsChanged);

                // Rollback returns every field to its value at the rollback point, which matches a
                // new PrinterConnection. Rastar and Init are those starting values.
                connection.Rollback();
                Assert.False(connection.IsChanged);
                Assert.True(PrinterConnection.PrinterConnectionCompare(connection, new PrinterConnection()));
                Assert.Equal(LogoStoreStyle.Rastar, connection.LogoStoreStyle);
                Assert.Equal(MediaSettingResult.Init, connection.MediaSettingResult);

                connection.PortName = "TCP:1";
                // Saving a changed connection clears IsChanged just as Rollback does.
                connection.Save("Saved");
                Assert.False(connection.IsChanged);
            }
        }

        [Fact]
        public void ConnectionWizard_CancelOrEscape_RollsEveryFieldBack()
        {
            using (var harness = new Harness())
            {
                harness.Store("Shop", PrinterModel.MCPrint3, "TCP:10.0.0.5");
                var mainForm = harness.Start();
                string shown = mainForm.connectionLabel.Text;
                // The loop runs twice: the first pass leaves through Cancel, the second through
                // Escape.
                foreach (bool escape in new[] { false, true })
                {
                    mainForm.changeButton.PerformClick();
                    Find<ComboBox>(mainForm.content, "interfaceType").SelectedItem = "USB";
                    Find<TextBox>(mainForm.content, "portName").Text = "123";
                    Find<ComboBox>(mainForm.content, "printerModel").SelectedItem = "TSP650II";
                    Find<ComboBox>(mainForm.content, "printerEmulation").SelectedItem = "Star Line Mode";
                    if (escape)
                    {
                        // Escape is delivered by invoking the protected Control.OnKeyDown on the
                        // main form through reflection.
                        typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(mainForm, new object[] { new KeyEventArgs(Keys.Escape) });
                    }
                    else
                    {
                        Click(mainForm.content, "Cancel");
                    }
                    // After leaving the wizard, every edited field is rolled back, so the label
                    // matches its text from before. The stored port is unchanged too.
                    Assert.Equal(shown, mainForm.connectionLabel.Text);
                    Assert.NotEmpty(FnSelectors(mainForm));
                }
                Assert.Equal("TCP:10.0.0.5", PrinterConnection.TryGetStoredConnections(mainForm).Single().PortName);
            }
        }

        static string[] CheckedRowTitles(Harness harness, PrinterModel model, string printerLines)
        {
            // Seeds a printer with model x, firmware 1.0 and the given lines, and stores it under
            // the given model. It then runs a check on a newly started form and returns each
            // status row as "Title=Value".
            harness.Printer("TCP:10.0.0.7", "Model=x FirmwareVersion=1.0 " + printerLines);
            harness.Store("Checked", model, "TCP:10.0.0.7");
            harness.Start().checkButton.PerformClick();
            return harness.StatusRows.Select(row => row.Title + "=" + row.Value).ToArray();
        }

        [Fact]
        public void StatusRows_FollowTheModel()
        {
            using (var harness = new Harness())
            {
                var printer = CheckedRowTitles(harness, PrinterModel.TSP650II, "CoverOpen=true");
                Assert.Contains(Resources.String_Cover + "=" + Resources.String_Open, printer);
                Assert.Contains(Resources.String_Paper + "=" + Resources.String_Ready, printer);
                // A TSP650II gets no paper width row and no cash drawer row.
                Assert.DoesNotContain(printer, row => row.StartsWith(Resources.String_DetectedPaperWidth) || row.StartsWith(Resources.String_CashDrawerPortTitle));

                var label = CheckedRowTitles(harness, PrinterModel.MCigmaMC310, "DetectedPaperWidth=2 RollPositionError=true");
                // The detected width value 2 is shown as 40mm.
                Assert.Contains(Resources.String_DetectedPaperWidth + "=40mm", label);
                Assert.Contains(Resources.String_RollPositionError + "=" + Resources.String_Occurs, label);

                var drawer = CheckedRowTitles(harness, PrinterModel.BSC20, "ExternalDevice12Ready=true StarConfiguration={\"configurations\":[{\"printerControl\":{\"extDeviceChannelAssign\":\"standard\"}}]}");
                // The BSC20 gets no paper row. It shows the device power row and the drive signal
                // allocation row instead.
                Assert.DoesNotContain(drawer, row => row.StartsWith(Resources.String_Paper));
                Assert.Contains(Resources.String_DevicePowerStatus + "=" + Resources.String_DrivableReady, drawer);
                Assert.Contains(Resources.String_DriveSignalAllocationSettings + "=" + Resources.String_Disabled, drawer);
                // With allocation "standard", the channel rows come in the order 1, 2, 3, 4. With
                // "assigned", they come as 1, 3, 2, 4.
                Assert.Equal(new[] { 1, 2, 3, 4 }, Channels(drawer));

                var assigned = CheckedRowTitles(harness, PrinterModel.BSC20, "StarConfiguration={\"configurations\":[{\"printerControl\":{\"extDeviceChannelAssign\":\"assigned\"}}]}");
                Assert.Contains(Resources.String_DriveSignalAllocationSettings + "=" + Resources.String_Enabled, assigned);
                Assert.Equal(new[] { 1, 3, 2, 4 }, Channels(assigned));
            }
        }

        static int[] Channels(string[] rows)
        {
            // Reads the character after "Channel ", at index 8, as one digit. For example,
            // "Channel 3=..." gives 3.
            return rows.Where(row => row.StartsWith("Channel ")).Select(row => row[8] - '0').ToArray();
        }

        /// <summary>
        /// Each row gives a model, an emulation and the bytes that must end the printer's output.
        /// For the BSC20 row, the output ends with a query instead of a print.
        /// </summary>
        [Theory]
        [InlineData(PrinterModel.TSP650II, PrinterEmulation.StarPRNT, "\nConnection check print.\n\x1b" + "d3")]
        [InlineData(PrinterModel.TSP650II, PrinterEmulation.StarPRNT_PriceLabel, "\n\n\n\nStar Micronics Printer Utility\nConnection check print.\n\x1d" + "VB\0")]
        [InlineData(PrinterModel.TSP650II, PrinterEmulation.StarLineMode, "\x1b" + "RC01;Connection check print.\n\0\x1b" + "I\n\0")]
        [InlineData(PrinterModel.BSC20, PrinterEmulation.StarPRNT, "?StarConfiguration\n")]
        public void TestPrint_BytesFollowTheEmulation(PrinterModel model, PrinterEmulation emulation, string printedLast)
        {
            using (var harness = new Harness())
            {
                string printer = harness.Printer("TCP:10.0.0.7", "Model=x FirmwareVersion=1.0 StarConfiguration={}");
                harness.Store("Checked", model, "TCP:10.0.0.7", emulation);
                harness.Start().checkButton.PerformClick();
                Assert.EndsWith(printedLast, File.ReadAllText(printer + ".out"));
            }
        }

        [Fact]
        public void CheckConnection_NoPrinterOrPaperEmpty_SaysWhatFailed()
        {
            using (var harness = new Harness())
            {
                // No simulated printer exists at this address. The check fails with the device
                // status message and records no status rows.
                harness.Store("Checked", PrinterModel.MCPrint3, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                mainForm.checkButton.PerformClick();
                Assert.Equal(new[] { Resources.String_CouldNotGetDeviceStatus }, harness.Messages);
                Assert.Null(harness.StatusRows);

                // Once a printer with PaperEmpty=true appears, it is shown as offline. Printing
                // fails, and the test print text never reaches the output.
                string printer = harness.Printer("TCP:10.0.0.7", "Model=x FirmwareVersion=1.0 PaperEmpty=true");
                mainForm.checkButton.PerformClick();
                Assert.Equal(Resources.String_OfflineStatus, harness.StatusRows.Single(row => row.Title == Resources.String_Online_Title).Value);
                Assert.Equal(Resources.String_CouldNotPrint, harness.Messages.Last());
                Assert.DoesNotContain("Connection check print", File.ReadAllText(printer + ".out"));
            }
        }

        [Fact]
        public void MediaSetting_ErrorAnswer_ShowsAdjustPaperPositionWizard()
        {
            using (var harness = new Harness())
            {
                harness.Printer("TCP:10.0.0.7", "Model=mC-Label3 MediaInitState=Set MediaSettingResult=NotEnoughRoom");
                harness.Store("Label", PrinterModel.MCigmaMC310, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                mainForm.mediaButton.PerformClick();
                Click(mainForm.content, "Next");
                // The prompt is the only Label in the same container as the mediaType box. Its
                // text starts with the message matching the printer's NotEnoughRoom answer.
                var prompts = mainForm.content.Controls.Find("mediaType", true).Single().Parent.Controls.OfType<Label>();
                Assert.StartsWith(Resources.String_MediaSettingResult_NotEnoughRoom, prompts.Single().Text);
            }
        }

        [Fact]
        public void MediaSetting_PrinterUnreachableWhenDone_OffersRetry()
        {
            using (var harness = new Harness())
            {
                string printer = harness.Printer("TCP:10.0.0.7", "Model=mC-Label3 MediaInitState=Set MediaSettingResult=Success");
                harness.Store("Label", PrinterModel.MCigmaMC310, "TCP:10.0.0.7");
                var mainForm = harness.Start();
                mainForm.mediaButton.PerformClick();
                Click(mainForm.content, "Next");
                // Deleting the printer file after Next makes the printer unreachable at Done.
                File.Delete(printer);
                harness.MessageAnswers.Enqueue(DialogResult.Retry);
                Click(mainForm.content, "Done");
                // The queued Retry answer causes a second attempt, which fails again, so the retry
                // message appears twice.
                Assert.Equal(new[] { Resources.String_MediaInitStateNotSet_Retry, Resources.String_MediaInitStateNotSet_Retry }, harness.Messages);
            }
        }

        [Fact]
        public void FnCollector_ExcludedFileNameInAnyCase_IsNotLoaded()
        {
            using (var harness = new Harness())
            {
                // The exclude list is given in upper case and still removes the Maintenance
                // library. Only Logo store is loaded.
                var fns = new PrinterUtilityFnCollector().GetPrinterUtilityFns(AppDomain.CurrentDomain.BaseDirectory, new PrinterConnection(), new[] { "MIVADEX.PRINTERUTILITY.MAINTENANCEFN.DLL" });
                Assert.Equal(new[] { "Logo store" }, fns.Select(fn => fn.Title));
            }
        }
    }
}
