/*
 * Creates the main form, keeps it in Globals.fGUI for other forms to reach, then runs it.
 */
using System;
using System.Windows.Forms;

namespace MDC4_GUI
{
    static class Program
    {
        /// <summary>
        /// Entry point of program
        /// </summary>
        [STAThread]
        static void Main()
        {
            Globals.fGUI = new frmGUI();
            Application.Run(Globals.fGUI);
        }
    }
}
