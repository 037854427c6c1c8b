using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>
    /// Test helpers: the main form built as Program.Main builds it,
    /// private members reached by reflection, and message boxes answered by a timer.
    /// </summary>
    static class Gui
    {
        public static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(frmGUI).Assembly.CodeBase).LocalPath);

        public static void ClearRegistry()
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\SliderConfigurator", false);
        }

        /// <summary>Builds and shows the main form as Program.Main does.</summary>
        public static frmGUI Start()
        {
            Globals.fGUI = new frmGUI();
            Globals.fGUI.Show();
            Pump(100);
            return Globals.fGUI;
        }

        /// <summary>
        /// Closes the form and lets Mono finish the close, which would otherwise reach the next
        /// form the tests build.
        /// </summary>
        public static void Stop(Form fForm)
        {
            fForm.Close();
            Pump(200);
        }

        /// <summary>Runs the message loop for the given time, so timers tick.</summary>
        public static void Pump(int iMilliseconds)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iMilliseconds);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            } while (DateTime.Now < dtEnd);
        }

        /// <summary>Pumps until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> fCondition, int iMilliseconds = 10000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iMilliseconds);
            while (!fCondition())
            {
                if (DateTime.Now > dtEnd) return false;
                Pump(10);
            }
            return true;
        }

        /// <summary>A field of the object's class or of a base class, private ones too.</summary>
        static FieldInfo Field(object obj, string strName)
        {
            FieldInfo fi = null;
            for (Type t = obj.GetType(); fi == null; t = t.BaseType)
                fi = t.GetField(strName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return fi;
        }

        public static T Get<T>(object obj, string strName)
        {
            return (T)Field(obj, strName).GetValue(obj);
        }

        public static void Set(object obj, string strName, object value)
        {
            Field(obj, strName).SetValue(obj, value);
        }

        public static object Call(object obj, string strName, params object[] args)
        {
            MethodInfo mi = obj.GetType().GetMethod(strName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return mi.Invoke(obj, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static void Click(object obj, string strMenu)
        {
            Call(obj, strMenu, Get<object>(obj, strMenu.Replace("_Click", "")), EventArgs.Empty);
        }

        /// <summary>Finds the page control showing the given label text's box, by the label's row.</summary>
        public static Control Beside(Control cPanel, string strLabel)
        {
            Control cLabel = null;
            foreach (Control c in cPanel.Controls)
                if (c is Label && c.Text == strLabel) cLabel = c;
            foreach (Control c in cPanel.Controls)
                if (!(c is Label) && cLabel != null && Math.Abs(c.Top - cLabel.Top) < 10) return c;
            return null;
        }

        public static Control Named(Control cPanel, string strText)
        {
            foreach (Control c in cPanel.Controls)
                if (c.Text == strText) return c;
            return null;
        }
    }

    /// <summary>
    /// The controller stand-in (stubs/controller) as a child process on a path of the test's own.
    /// </summary>
    sealed class Controller : IDisposable
    {
        public readonly string Port = Path.Combine(Path.GetTempPath(), "mdc4-ctl-" + Guid.NewGuid().ToString("N"));
        private readonly System.Diagnostics.Process prcController;

        public Controller()
        {
            string strRoot = Gui.Dir;
            while (!File.Exists(Path.Combine(strRoot, "stubs", "controller", "controller.py"))) strRoot = Path.GetDirectoryName(strRoot);
            prcController = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3",
                "\"" + Path.Combine(strRoot, "stubs", "controller", "controller.py") + "\" \"" + Port + "\"") { UseShellExecute = false });
            Assert.True(Gui.WaitFor(() => File.Exists(Port), 5000), "controller stand-in did not start");
        }

        /// <summary>Starts the main form, connects to the stand-in and logs in at service level.</summary>
        public frmGUI Connect(string strPassword = "service")
        {
            frmGUI fGUI = Gui.Start();
            fGUI.Preferences.strPort = Port;
            fGUI.LoginSettings.i16LoginLevel = 10;
            fGUI.LoginSettings.strPassword = strPassword;
            fGUI.LoginSettings.blnLoginRequest = true;
            Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
            return fGUI;
        }

        public static bool Listed(frmGUI fGUI)
        {
            return Gui.WaitFor(() => fGUI.ssSettingState == frmGUI.teSettingState.eReadSingle, 20000);
        }

        /// <summary>
        /// Runs a test on the main form once it is logged in to a stand-in of its own and has
        /// read the listings, with message boxes answered as given.
        /// </summary>
        public static void Run(DialogResult drAnswer, Action<frmGUI, MessageBoxes> aTest)
        {
            using (Controller ctl = new Controller())
            using (MessageBoxes mb = new MessageBoxes(drAnswer))
            {
                frmGUI fGUI = ctl.Connect();
                try
                {
                    Assert.True(Listed(fGUI));
                    aTest(fGUI, mb);
                }
                finally
                {
                    Gui.Stop(fGUI);
                }
            }
        }

        public void Dispose()
        {
            if (!prcController.HasExited) prcController.Kill();
            prcController.WaitForExit();
            if (File.Exists(Port)) File.Delete(Port);
        }
    }

    /// <summary>Fills in and confirms a file dialog that the program shows from its own thread.</summary>
    static class FileDialogs
    {
        public static void Answer(FileDialog fdDialog, string strFile)
        {
            System.Threading.Thread thrAnswer = new System.Threading.Thread(() =>
            {
                Form fForm = null;
                while (fForm == null || !fForm.Visible)
                {
                    System.Threading.Thread.Sleep(50);
                    fForm = Gui.Get<Form>(fdDialog, "form");
                }
                System.Threading.Thread.Sleep(200);
                fForm.Invoke((MethodInvoker)delegate
                {
                    Gui.Get<ComboBox>(fdDialog, "fileNameComboBox").Text = strFile;
                    Gui.Get<Button>(fdDialog, "openSaveButton").PerformClick();
                });
            });
            thrAnswer.IsBackground = true;
            thrAnswer.Start();
        }
    }

    /// <summary>
    /// Answers every message box shown while it lives: records its text and closes it with the
    /// answer given, which a test may change between steps. A firmware update dialog is closed
    /// with Ok once it has ended, and its status recorded.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        public DialogResult Answer;
        private readonly Timer timCloser = new Timer();

        public MessageBoxes(DialogResult drAnswer = DialogResult.OK)
        {
            Answer = drAnswer;
            timCloser.Interval = 20;
            timCloser.Tick += delegate
            {
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (f.GetType().Name.Contains("MessageBox") && f.Visible)
                    {
                        FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        Shown.Add(f.Text + ": " + (fi == null ? "" : (string)fi.GetValue(f)));
                        f.DialogResult = Answer;
                    }
                    else if (f is frmFirmwareUpdate && f.Visible && Gui.Get<MenuItem>(f, "mnuOk").Enabled)
                    {
                        // The firmware update has ended: its status is recorded and Ok closes it.
                        Shown.Add(f.Text + ": " + Gui.Get<TextBox>(f, "txtStatus").Text);
                        Gui.Get<MenuItem>(f, "mnuOk").PerformClick();
                    }
                }
            };
            timCloser.Start();
        }

        public string All { get { return string.Join("\n", Shown); } }

        public void Dispose()
        {
            timCloser.Dispose();
        }
    }
}
