/*
 * Replaces the help viewer named by MONO_HELP_VIEWER with a shell script that records its working
 * directory and its first argument. The test then presses F1 on the main form and checks that the
 * recorded file is GUIhelp.chm, in compiled HTML help format. The old viewer setting is restored
 * in finally.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>F1 reaches the help viewer with the program's compiled help.</summary>
    public class HelpTests
    {
        [Fact]
        public void HelpHandsTheViewerTheCompiledHelpFile()
        {
            string strRecord = Path.Combine(Path.GetTempPath(), "mdc4-help-" + Guid.NewGuid().ToString("N"));
            string strViewer = strRecord + ".sh";
            // The script writes $PWD and then $1, so a relative help path can be joined to the
            // directory it was given in.
            File.WriteAllText(strViewer, "#!/bin/sh\necho \"$PWD\" > \"" + strRecord + "\"\necho \"$1\" >> \"" + strRecord + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + strViewer + "\"").WaitForExit();
            string strOldViewer = Environment.GetEnvironmentVariable("MONO_HELP_VIEWER");
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", strViewer);
            frmGUI fGUI = Gui.Start();
            try
            {
                Gui.Call(fGUI, "OnKeyDown", new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.F1));
                // Both lines are awaited, since the script writes them one after the other.
                Assert.True(Gui.WaitFor(() => File.Exists(strRecord) && File.ReadAllLines(strRecord).Length == 2, 5000));
                string[] astrGiven = File.ReadAllLines(strRecord);
                string strHelp = Path.Combine(astrGiven[0], astrGiven[1]);
                Assert.Equal("GUIhelp.chm", Path.GetFileName(strHelp));
                string strContent = Encoding.ASCII.GetString(File.ReadAllBytes(strHelp));
                // "ITSF" is the signature at the start of a compiled HTML help file.
                Assert.StartsWith("ITSF", strContent);
                Assert.Contains("/Main_Contents.html", strContent);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", strOldViewer);
                Gui.Stop(fGUI);
                File.Delete(strViewer);
                File.Delete(strRecord);
            }
        }
    }
}
