/*
 * Drives the main window and its dialogs with no controller attached, through Gui helpers. These
 * start and stop the form, pump messages, fetch private fields by name and call handlers. The
 * tests cover the menus and the first page built from the settings, switching between the page and
 * terminal panels, the Save As file layout, the preferences dialog saving to the registry on exit,
 * and the login dialog. Tests that need a known registry state call Gui.ClearRegistry before
 * Start, because preferences and login data are kept there. MessageBoxes captures message box
 * texts and FileDialogs answers the save dialog, so no modal window waits for a user.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Obritor;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>The main window without a controller: start, pages, menus and files.</summary>
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsWithLanguageTextsIconsAndFirstBasicPage()
        {
            Gui.ClearRegistry();
            frmGUI fGUI = Gui.Start();
            try
            {
                Menu.MenuItemCollection miMain = fGUI.Menu.MenuItems;
                // The top menu texts come from English.lang, the default language after a cleared
                // registry.
                Assert.Equal(new[] { "File", "Basic", "Advanced" }, miMain.Cast<MenuItem>().Select(m => m.Text));
                Assert.Equal("Open...", miMain[0].MenuItems[0].Text);
                // Basic pages come first, then the fixed items in their order.
                Assert.Equal(new[] { "Door", "Status", "-", "Update firmware", "-", "Service Mode", "Initialise" },
                    miMain[1].MenuItems.Cast<MenuItem>().Select(m => m.Text));
                Assert.Equal(new[] { "Drive" }, miMain[2].MenuItems.Cast<MenuItem>().Select(m => m.Text));
                // The form's image list holds five images once started.
                Assert.Equal(5, Gui.Get<ImageList>(fGUI, "ilImages").Images.Count);
                Assert.NotNull(fGUI.Icon);

                Panel pnlPage = Gui.Get<Panel>(fGUI, "pnlPage");
                Assert.True(pnlPage.Visible);
                Assert.Equal("Door", Gui.Get<Label>(fGUI, "lblTitle").Text);
                // The first Basic page is shown at start and its menu item is checked.
                Assert.True(miMain[1].MenuItems[0].Checked);
                // Numeric parameters appear as NumericTextBox and list parameters as ComboBox,
                // with the unit shown as a separate control.
                Assert.IsType<NumericTextBox>(Gui.Beside(pnlPage, "Open speed"));
                Assert.IsType<ComboBox>(Gui.Beside(pnlPage, "Escape route"));
                Assert.NotNull(Gui.Named(pnlPage, "mm/s"));
                Assert.IsType<CheckBox>(Gui.Named(pnlPage, "Save changes at once"));

                // A wider window moves the boxes to half its width.
                fGUI.Width += 100;
                // Pumping lets the resize events run, then ShowFirstPage rebuilds the page at the
                // new width, so the box's left edge equals half the client width.
                Gui.Pump(50);
                Gui.Call(fGUI, "ShowFirstPage");
                Assert.Equal(fGUI.ClientSize.Width / 2, Gui.Beside(pnlPage, "Open speed").Left);
            }
            finally
            {
                Gui.Stop(fGUI);
            }
        }

        [Fact]
        public void MenusShowAdvancedPageTerminalAndAbout()
        {
            frmGUI fGUI = Gui.Start();
            try
            {
                Panel pnlPage = Gui.Get<Panel>(fGUI, "pnlPage");
                // The old controls are copied first, because building the Drive page replaces the
                // contents of pnlPage.
                Control[] acOld = pnlPage.Controls.Cast<Control>().ToArray();
                MenuItem miDrive = fGUI.Menu.MenuItems[2].MenuItems[0];
                miDrive.PerformClick();
                // Every control of the page left is disposed, none only detached.
                Assert.All(acOld, c => Assert.True(c.IsDisposed, c.Text));
                Assert.Equal("Drive", Gui.Get<Label>(fGUI, "lblTitle").Text);
                Assert.IsType<CheckBox>(Gui.Named(pnlPage, "Radar input"));
                Assert.IsType<Button>(Gui.Named(pnlPage, "Store settings in controller"));

                // The terminal panel takes the page panel's place, and the same title label
                // changes to "Terminal".
                Gui.Get<MenuItem>(fGUI, "mnuTerminal").PerformClick();
                Assert.True(Gui.Get<Panel>(fGUI, "pnlTerminal").Visible);
                Assert.False(Gui.Get<Panel>(fGUI, "pnlPage").Visible);
                Assert.Equal("Terminal", Gui.Get<Label>(fGUI, "lblTitle").Text);

                using (MessageBoxes mb = new MessageBoxes())
                {
                    Gui.Get<MenuItem>(fGUI, "mnuAbout").PerformClick();
                    // The About text carries the language name and version read from the language
                    // file.
                    Assert.Contains("Language 'English' - Version 1.0", mb.All);
                }
            }
            finally
            {
                Gui.Stop(fGUI);
            }
        }

        [Fact]
        public void SaveAsWritesParametersAndValuesSections()
        {
            frmGUI fGUI = Gui.Start();
            string strFile = Path.Combine(Path.GetTempPath(), "mdc4-save-test.scs");
            try
            {
                clsParameterCollection colParameters = Gui.Get<clsParameterCollection>(fGUI, "colParameters");
                colParameters.Find("OpenSpeed").Read("400");
                // Only parameters flagged IsParameter are written between [Parameters] and
                // [Values]. The others, such as CloseSpeed at its value 0, come after [Values].
                colParameters.Find("OpenSpeed").IsParameter = true;
                colParameters.Find("ConfigurationName").Read("\"Hall\"");
                colParameters.Find("ConfigurationName").IsParameter = true;
                File.Delete(strFile);
                // The save dialog is answered with this path, so Save As writes the file without
                // user input.
                FileDialogs.Answer(Gui.Get<SaveFileDialog>(fGUI, "sfdSaveDialog"), strFile);
                Gui.Get<MenuItem>(fGUI, "mnuSaveAs").PerformClick();
                string[] astrLines = File.ReadAllLines(strFile);
                // The fourth line of the file is a header comment naming the language file and its
                // version.
                Assert.Equal("; Language file 'English' version: 1.0", astrLines[3]);
                int iParameters = System.Array.IndexOf(astrLines, "[Parameters]");
                int iValues = System.Array.IndexOf(astrLines, "[Values]");
                Assert.InRange(System.Array.IndexOf(astrLines, "OpenSpeed = 400"), iParameters, iValues);
                Assert.InRange(System.Array.IndexOf(astrLines, "ConfigurationName = \"Hall\""), iParameters, iValues);
                Assert.True(System.Array.IndexOf(astrLines, "CloseSpeed = 0") > iValues);
                // Save is enabled once the settings have been written with Save As.
                Assert.True(Gui.Get<MenuItem>(fGUI, "mnuSave").Enabled);
            }
            finally
            {
                Gui.Stop(fGUI);
                File.Delete(strFile);
            }
        }

        [Fact]
        public void PreferencesListPortsAndLanguagesAndOkKeepsThemOnExit()
        {
            // The registry is cleared first, so the Load below can only find what closing the form
            // writes.
            Gui.ClearRegistry();
            frmGUI fGUI = Gui.Start();
            string[] astrPorts = SerialPort.GetPortNames();
            frmPreferences fPrefs = new frmPreferences(fGUI);
            fPrefs.Show();
            Gui.Pump(50);
            ComboBox cmbPorts = Gui.Get<ComboBox>(fPrefs, "cmbPorts");
            // Ports appear in the order SerialPort.GetPortNames gives. With no ports the list is
            // empty and the expected saved port is "".
            Assert.Equal(astrPorts, cmbPorts.Items.Cast<string>());
            Assert.Equal("English", Gui.Get<ComboBox>(fPrefs, "cmbLanguage").SelectedItem);
            Assert.Equal("COM port:", Gui.Get<Label>(fPrefs, "lblCOMport").Text);
            if (astrPorts.Length > 0) cmbPorts.SelectedIndex = 0;
            Gui.Get<CheckBox>(fPrefs, "chkAutoSave").Checked = false;
            // Calling the OK handler copies the dialog's choices into fGUI.Preferences.
            Gui.Click(fPrefs, "mnuOk_Click");
            Assert.False(fGUI.Preferences.blnAutoSave);
            Assert.Equal(astrPorts.Length > 0 ? astrPorts[0] : "", fGUI.Preferences.strPort);

            // Exit closes the form and stores the preferences, which is why this test has no
            // finally. Pumping gives the close time to finish before a new clsPreferences reads
            // the stored values back.
            Gui.Get<MenuItem>(fGUI, "mnuExit").PerformClick();
            Gui.Pump(200);
            clsPreferences prefSaved = new clsPreferences();
            Assert.True(prefSaved.Load());
            Assert.False(prefSaved.blnAutoSave);
            Assert.Equal("English", prefSaved.strLanguage);
            Assert.Equal(fGUI.Preferences.strPort, prefSaved.strPort);
        }

        [Fact]
        public void LoginAsksTheParentToLogInAndSaveLoginStoresLevelAndPassword()
        {
            Gui.ClearRegistry();
            frmGUI fGUI = Gui.Start();
            try
            {
                frmLogin fLogin = new frmLogin(fGUI);
                fLogin.Show();
                Gui.Pump(50);
                // Index 3 of the level list stands for login level 10.
                Gui.Get<ComboBox>(fLogin, "cmbLoginLevel").SelectedIndex = 3;
                Gui.Get<TextBox>(fLogin, "txtPassword").Text = "secret";
                using (MessageBoxes mb = new MessageBoxes())
                {
                    // Saving the login writes the level and the password to the registry and
                    // reports it in a message box.
                    Gui.Click(fLogin, "cmdSaveLogin_Click");
                    Assert.Contains("Settings saved succesfully", mb.All);
                }
                clsLogin loginSaved = new clsLogin();
                Assert.True(loginSaved.Load());
                Assert.Equal(10, loginSaved.i16LoginLevel);
                Assert.Equal("secret", loginSaved.strPassword);
                // The registry holds the password encrypted, not as its text.
                object objStored = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SliderConfigurator").GetValue("Password");
                Assert.IsType<byte[]>(objStored);
                // The stored password is a byte array that does not contain the text when decoded
                // as UTF-8, yet Load above returned the plain password.
                Assert.DoesNotContain("secret", System.Text.Encoding.UTF8.GetString((byte[])objStored));

                // Logging in copies the chosen level and password into the parent's LoginSettings
                // and sets blnLoginRequest.
                Gui.Click(fLogin, "cmdLogin_Click");
                Assert.True(fGUI.LoginSettings.blnLoginRequest);
                Assert.Equal(10, fGUI.LoginSettings.i16LoginLevel);
                Assert.Equal("secret", fGUI.LoginSettings.strPassword);
            }
            finally
            {
                Gui.Stop(fGUI);
            }
        }
    }
}
