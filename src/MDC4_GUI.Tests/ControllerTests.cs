using System.IO;
using System.Windows.Forms;
using Obritor;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>The program's own serial code against the controller stand-in.</summary>
    public class ControllerTests
    {
        /// <summary>
        /// Tests read the found parameter's Number to see the value the form last took from the
        /// controller.
        /// </summary>
        static clsParameter Parameter(frmGUI fGUI, string strName)
        {
            return Gui.Get<clsParameterCollection>(fGUI, "colParameters").Find(strName);
        }

        /// <summary>
        /// Every entry of the named menu whose text matches is clicked, and then pnlPage is
        /// returned, the one panel the form fills with the current page; if no entry matches, the
        /// page already shown comes back.
        /// </summary>
        static Panel Page(frmGUI fGUI, string strMenu, string strPage)
        {
            foreach (MenuItem mi in Gui.Get<MenuItem>(fGUI, strMenu).MenuItems)
                if (mi.Text == strPage) mi.PerformClick();
            return Gui.Get<Panel>(fGUI, "pnlPage");
        }

        /// <summary>Opens a settings file through File > Open and its dialog.</summary>
        static void Open(frmGUI fGUI, string strFile)
        {
            // The answering thread is started before the click, because it polls until the
            // dialog's form is visible and then fills it in from outside the click.
            FileDialogs.Answer(Gui.Get<OpenFileDialog>(fGUI, "ofdOpenDialog"), strFile);
            Gui.Get<MenuItem>(fGUI, "mnuOpen").PerformClick();
        }

        /// <summary>Runs a test with a settings file of the given text, deleted afterwards.</summary>
        static void WithSettingsFile(string strName, string strText, System.Action<string> aTest)
        {
            string strFile = Path.Combine(Path.GetTempPath(), strName);
            File.WriteAllText(strFile, strText);
            try
            {
                aTest(strFile);
            }
            finally
            {
                // Deleting in finally removes the file even when the test body throws.
                File.Delete(strFile);
            }
        }

        /// <summary>
        /// The whole terminal text is returned even when the 5 second wait runs out, so the
        /// caller's Assert.Contains reports whatever did arrive.
        /// </summary>
        static string Terminal(frmGUI fGUI, string strCommand, string strExpected)
        {
            Gui.Get<MenuItem>(fGUI, "mnuTerminal").PerformClick();
            Gui.Get<TextBox>(fGUI, "txtCommand").Text = strCommand;
            Gui.Get<Button>(fGUI, "cmdTransmit").PerformClick();
            TextBox txtTerminal = Gui.Get<TextBox>(fGUI, "txtTerminal");
            Gui.WaitFor(() => txtTerminal.Text.Contains(strExpected), 5000);
            return txtTerminal.Text;
        }

        [Fact]
        public void ConnectAndLogInFillThePageAndDisconnectLogsOut()
        {
            // This test connects by hand rather than through Controller.Run, so that it can check
            // the connect menu and log in through frmLogin itself.
            using (Controller ctl = new Controller())
            using (MessageBoxes mb = new MessageBoxes())
            {
                frmGUI fGUI = Gui.Start();
                try
                {
                    fGUI.Preferences.strPort = ctl.Port;
                    Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                    Assert.True(fGUI.spSerial.IsOpen);
                    Assert.True(Gui.Get<MenuItem>(fGUI, "mnuConnect").Checked);

                    frmLogin fLogin = new frmLogin(fGUI);
                    fLogin.Show();
                    Gui.Pump(50);
                    // Index 3 with the password "service" is the login that ends in AccessLevel
                    // 10, as asserted below.
                    Gui.Get<ComboBox>(fLogin, "cmbLoginLevel").SelectedIndex = 3;
                    Gui.Get<TextBox>(fLogin, "txtPassword").Text = "service";
                    // Gui.Click strips "_Click" and passes the cmdLogin field as the sender, as
                    // the button's own event would.
                    Gui.Click(fLogin, "cmdLogin_Click");
                    // Listed pumps for up to 20 seconds until the form reaches eReadSingle; the
                    // page values below are only filled after that.
                    Assert.True(Controller.Listed(fGUI));
                    Assert.True(fGUI.LoginSettings.blnLoggedIn);
                    Assert.Equal(10, Parameter(fGUI, "AccessLevel").Number);

                    Panel pnlPage = Gui.Get<Panel>(fGUI, "pnlPage");
                    Assert.Equal("500", Gui.Beside(pnlPage, "Open speed").Text);
                    Assert.Equal("300", Gui.Beside(pnlPage, "Close speed").Text);
                    Assert.Equal("Open", Gui.Beside(pnlPage, "Escape route").Text);
                    Assert.True(((CheckBox)Gui.Named(pnlPage, "Save changes at once")).Checked);
                    pnlPage = Page(fGUI, "mnuBasic", "Status");
                    Assert.Equal("Closed", Gui.Beside(pnlPage, "Door").Text);
                    Assert.Equal("v1.02.0003", Gui.Beside(pnlPage, "Firmware").Text);
                    Assert.Equal("Default", Gui.Beside(pnlPage, "Configuration").Text);
                    Assert.Empty(mb.Shown);

                    // Disconnecting logs out: after connecting again the controller refuses.
                    Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                    Assert.False(fGUI.spSerial.IsOpen);
                    Assert.False(fGUI.LoginSettings.blnLoggedIn);
                    Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                    Assert.Contains("ERROR (0x810C): OPENSPEED Access denied", Terminal(fGUI, "OpenSpeed", "OPENSPEED Access"));
                }
                finally
                {
                    Gui.Stop(fGUI);
                }
            }
        }

        [Fact]
        public void AWrongPasswordSaysSo()
        {
            using (Controller ctl = new Controller())
            using (MessageBoxes mb = new MessageBoxes())
            {
                frmGUI fGUI = ctl.Connect("wrong");
                try
                {
                    // After the first box, another second of pumping lets any later boxes be
                    // recorded before the checks.
                    Assert.True(Gui.WaitFor(() => mb.Shown.Count > 0));
                    Gui.Pump(1000);
                    Assert.Contains("Error: Invalid Password", mb.Shown);
                    Assert.False(fGUI.LoginSettings.blnLoggedIn);
                    // The request flag is cleared too, so the failed attempt leaves no login
                    // pending.
                    Assert.False(fGUI.LoginSettings.blnLoginRequest);
                }
                finally
                {
                    Gui.Stop(fGUI);
                }
            }
        }

        [Fact]
        public void NumericEditGoesOutAndTheControllersReadBackOrErrorShows()
        {
            Controller.Run(DialogResult.OK, (fGUI, mb) =>
            {
                // Beside returns the first non-label control within 10 pixels of the label's row.
                NumericTextBox numSpeed = (NumericTextBox)Gui.Beside(Gui.Get<Panel>(fGUI, "pnlPage"), "Open speed");
                numSpeed.Text = "650";
                // The handler is called directly, as focus leaving the box would call it; this is
                // what sends the edit.
                Gui.Call(fGUI, "TextBox_Validation", numSpeed, new System.ComponentModel.CancelEventArgs());
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "OpenSpeed").Number == 650));
                Assert.Equal("650", numSpeed.Text);

                numSpeed.Text = "5000";
                Gui.Call(fGUI, "TextBox_Validation", numSpeed, new System.ComponentModel.CancelEventArgs());
                Assert.True(Gui.WaitFor(() => numSpeed.Text == "650"));
                Assert.Contains("Error: Error 0x8101: Value out of range\nOPENSPEED Out of range", mb.Shown);
            });
        }

        [Fact]
        public void CheckboxBitAndComboChoicesReachTheController()
        {
            // Yes confirms the question asked before the escape route is cleared.
            Controller.Run(DialogResult.Yes, (fGUI, mb) =>
            {
                ComboBox cmbEscape = (ComboBox)Gui.Beside(Gui.Get<Panel>(fGUI, "pnlPage"), "Escape route");
                cmbEscape.SelectedIndex = 2;
                // On failure, the message gives the number last read back.
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "EscapeRoute").Number == 2), "escape " + Parameter(fGUI, "EscapeRoute").Number);
                // Clearing asks first, then writes the clearing value in place of 0.
                cmbEscape.SelectedIndex = 0;
                // On failure, the message lists every box recorded so far.
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "EscapeRoute").Number == 0), "cleared " + mb.All);
                Assert.Contains("Escape route: Clear the escape route?", mb.Shown);

                Panel pnlPage = Page(fGUI, "mnuAdvanced", "Drive");
                CheckBox chkRadar = (CheckBox)Gui.Named(pnlPage, "Radar input");
                Assert.True(chkRadar.Checked);
                Assert.True(((CheckBox)Gui.Named(pnlPage, "Push button input")).Checked);
                // A click sets CheckState, which raises CheckStateChanged under Mono too.
                chkRadar.CheckState = CheckState.Unchecked;
                // With Radar input unchecked and Push button input still checked, the Inputs bit
                // field reads 2.
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "Inputs").Number == 2), "inputs " + Parameter(fGUI, "Inputs").Number);
                ((CheckBox)Gui.Named(pnlPage, "Invert motor")).CheckState = CheckState.Checked;
                // Invert motor is a separate parameter, written as 1 when checked.
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "InvertMotor").Number == 1));
            });
        }

        [Fact]
        public void TerminalServiceModeAndCommandButtonsReachTheController()
        {
            Controller.Run(DialogResult.Yes, (fGUI, mb) =>
            {
                MenuItem mnuServiceMode = Gui.Get<MenuItem>(fGUI, "mnuServiceMode");
                ToolBarButton tbbService = Gui.Get<ToolBarButton>(fGUI, "tbbService");
                // The menu is only checked, and the toolbar image switched from 2 to 3, once the
                // controller has answered.
                mnuServiceMode.PerformClick();
                Assert.True(Gui.WaitFor(() => mnuServiceMode.Checked));
                Assert.Equal(3, tbbService.ImageIndex);
                // The toolbar handler is called directly with the service button; it asks before
                // leaving, and that question is answered Yes.
                Gui.Call(fGUI, "tbToolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(tbbService));
                Assert.True(Gui.WaitFor(() => !mnuServiceMode.Checked));
                Assert.Equal(2, tbbService.ImageIndex);
                Assert.Contains("Service Mode: Leave service mode?", mb.Shown);

                Panel pnlPage = Page(fGUI, "mnuBasic", "Status");
                ((Button)Gui.Named(pnlPage, "0")).PerformClick();
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "Cycles").Number == 0));
                Gui.Call(fGUI, "tbToolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(Gui.Get<ToolBarButton>(fGUI, "tbbPorter")));
                Assert.True(Gui.WaitFor(() => Parameter(fGUI, "Cycles").Number == 1));

                Assert.Contains("OK: OPENSPEED = 900", Terminal(fGUI, "OpenSpeed = 900", "OPENSPEED = 900"));
                // After Initialise, OpenSpeed is back at its default of 500, overriding the 900
                // written just before.
                Gui.Get<MenuItem>(fGUI, "mnuInitialise").PerformClick();
                Assert.Contains("OPENSPEED = 500", Terminal(fGUI, "OpenSpeed", "\nOPENSPEED = 500"));

                pnlPage = Page(fGUI, "mnuAdvanced", "Drive");
                ((Button)Gui.Named(pnlPage, "Store settings in controller")).PerformClick();
                Assert.True(Gui.WaitFor(() => mb.Shown.Contains(": Settings stored in the controller.")));
            });
        }

        [Fact]
        public void ASettingsFileDownloadsAndTheControllerHoldsIt()
        {
            // The file's name without its extension becomes ConfigurationName, as checked below.
            WithSettingsFile("dl-test.scs", "; test\r\n[Parameters]\r\nOpenSpeed = 700\r\nCloseSpeed = 310\r\nEscapeRoute = 2\r\nServiceMode = 1\r\n\r\n[Values]\r\nCycles = 5\r\n", strFile => Controller.Run(DialogResult.Yes, (fGUI, mb) =>
            {
                fGUI.Preferences.blnAutoSave = false;
                Open(fGUI, strFile);
                // Straight after the open, the form is already in the download's eClearEscapeRoute
                // step.
                Assert.Equal(frmGUI.teSettingState.eClearEscapeRoute, fGUI.ssSettingState);
                // A poll still being answered: its reply comes in while the download runs.
                fGUI.spSerial.Write("OpenSpeed\r\n");
                // The whole download, including verification and storing, gets up to 30 seconds.
                Assert.True(Gui.WaitFor(() => mb.Shown.Contains("Download successful: All settings were downloaded and verified."), 30000), mb.All);
                Assert.Contains("Download: Download the settings file to the controller now?", mb.Shown);
                Assert.Contains(": Settings stored in the controller.", mb.Shown);
                // Reading starts over with ShowParameters and runs through the listings again.
                Assert.True(Controller.Listed(fGUI));

                Assert.Contains("OPENSPEED = 700", Terminal(fGUI, "OpenSpeed", "OPENSPEED = 700"));
                Assert.Contains("CLOSESPEED = 310", Terminal(fGUI, "CloseSpeed", "CLOSESPEED = 310"));
                Assert.Contains("ESCAPEROUTE = 2", Terminal(fGUI, "EscapeRoute", "ESCAPEROUTE = 2"));
                Assert.Contains("CONFIGURATIONNAME = \"dl-test\"", Terminal(fGUI, "ConfigurationName", "CONFIGURATIONNAME = \"dl"));
                // Cycles reads 1234 afterwards, not the 5 given under [Values].
                Assert.Contains("CYCLES = 1234", Terminal(fGUI, "Cycles", "CYCLES = 1234"));

                // Connecting again reads the controller; the download is not offered twice.
                Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                // Disconnecting ends the login, so a new request is set before reconnecting.
                fGUI.LoginSettings.blnLoginRequest = true;
                Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                Assert.True(Controller.Listed(fGUI));
                // Single checks that the download question was asked exactly once over both
                // connections.
                Assert.Single(mb.Shown, "Download: Download the settings file to the controller now?");
            }));
        }

        [Fact]
        public void ARefusedValueFailsVerificationAndALostPortEndsTheDownloadOnce()
        {
            WithSettingsFile("refused.scs", "[Parameters]\r\nOpenSpeed = 5000\r\n", strFile => Controller.Run(DialogResult.Yes, (fGUI, mb) =>
            {
                Open(fGUI, strFile);
                Assert.True(Gui.WaitFor(() => mb.All.Contains("OpenSpeed - should be 5000 but is 500"), 30000), mb.All);
                Assert.True(Controller.Listed(fGUI));

                // The port closing in the middle of a download ends it with one message.
                Open(fGUI, strFile);
                // A download state above 0 means a download is under way, so closing the port here
                // interrupts it.
                Assert.True(Gui.WaitFor(() => Gui.Get<int>(fGUI, "iDownloadState") > 0));
                fGUI.spSerial.Close();
                Assert.True(Gui.WaitFor(() => fGUI.ssSettingState == frmGUI.teSettingState.eDisconnected), mb.All);
                // Pumping longer gives a second message time to appear before Single checks that
                // there was only one.
                Gui.Pump(500);
                Assert.Single(mb.Shown, "Software error: Internal software error");
                // The download state is back at 0 once the download has ended.
                Assert.Equal(0, Gui.Get<int>(fGUI, "iDownloadState"));
            }));
        }
    }
}
