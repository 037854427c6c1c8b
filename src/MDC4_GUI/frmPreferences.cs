/*
 * Edits the parent frmGUI's serial port, language and auto-save preferences through a working copy
 * filled from frmParent.Preferences in the constructor. Load lists the serial ports and the .lang
 * files beside the executing assembly, preselecting entries equal to the current values, and the
 * combo box handlers copy each new selection into the copy. Only a dialog closed with OK writes
 * values back to the parent in the Closing handler, and a changed language also reloads the texts
 * and returns to the first page. Each of the three panel Paint handlers draws a one-pixel line
 * along its panel's bottom edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;

using Obritor;       //Needed for Win32 functions

namespace MDC4_GUI
{
    public partial class frmPreferences : Form
    {
        private frmGUI frmParent;

        /// <summary>
        /// Cancel discards edits because the parent's preferences are only written in
        /// frmPreferences_Closing when DialogResult is OK.
        /// </summary>
        private clsPreferences prefNew = new clsPreferences();

        /// <summary>
        /// Initialise preferences form
        /// </summary>
        public frmPreferences(frmGUI fParent)
        {
            frmParent = fParent;

            // Fields are assigned one by one into this separate instance, so editing prefNew
            // leaves frmParent.Preferences untouched until OK.
            prefNew.strPort = frmParent.Preferences.strPort;
            prefNew.strLanguage = frmParent.Preferences.strLanguage;
            prefNew.blnAutoSave = frmParent.Preferences.blnAutoSave;

            InitializeComponent();

            // Runs after InitializeComponent so the designer's English texts are replaced by the
            // parent's language texts.
            this.Text = frmParent.GetLanguageText("preferences");
            lblCOMport.Text = frmParent.GetLanguageText("comport");
            lblSerialPreferences.Text = frmParent.GetLanguageText("prefserial");
            lblPreferences.Text = frmParent.GetLanguageText("preferences");
            lblLanguage.Text = frmParent.GetLanguageText("language");
            chkAutoSave.Text = frmParent.GetLanguageText("autosave");
        }

        /// <summary>
        /// Draw upper line under Preferences label
        /// </summary>
        private void pnlTitle_Paint(object sender, PaintEventArgs e)
        {
            Pen penBlack = new Pen(Color.Black, 1);
            // A rectangle one pixel high at Height - 1: for the designer size 234x53 the line lies
            // at y 52 across the full width.
            Rectangle rectLine = new Rectangle(0, pnlTitle.Size.Height - 1, pnlTitle.Size.Width, 1);
            e.Graphics.DrawRectangle(penBlack, rectLine);
            penBlack.Dispose();
            base.OnPaint(e);
        }

        private void mnuOk_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close so frmPreferences_Closing can tell OK from Cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Called before form is shown for the first time
        /// </summary>
        private void frmPreferences_Load(object sender, EventArgs e)
        {
            string[] strPorts;
            string[] strLanguages;
            // The CodeBase URI is turned into a local path and its folder is searched for .lang
            // files.
            string strPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

            //Get available ports
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Windows NT platforms use the Obritor Win32 helper; other platforms use the
                // standard .NET port list.
                strPorts = Win32.GetSerialPorts();          //Win32 function
            }
            else
            {
                strPorts = SerialPort.GetPortNames();       //Standard .NET function
            }

            //Place COM-ports in combobox
            for (int i = 0; i < strPorts.Length; i++)
            {
                cmbPorts.Items.Add(strPorts[i]);
                // Exact, case-sensitive match; selecting raises cmbPorts_SelectedIndexChanged,
                // which stores the same name in prefNew. With no match nothing is selected and
                // prefNew.strPort keeps the parent's value.
                if (strPorts[i] == prefNew.strPort)
                {
                    cmbPorts.SelectedIndex = cmbPorts.Items.Count - 1;
                }
            }

            //Get available languages
            try
            {
                // Any exception from the search lands in the catch below, which leaves
                // strLanguages null.
                strLanguages = Directory.GetFiles(strPath, "*.lang");
                // Full paths are sorted, but since all share one folder the order follows the file
                // names.
                Array.Sort(strLanguages);      //Alphabetical sort

                foreach (string strLangFile in strLanguages)
                {
                    // For example "English.lang" becomes "English"; the match with the current
                    // language ignores case.
                    string strLanguage = Path.GetFileNameWithoutExtension(strLangFile);
                    cmbLanguage.Items.Add(strLanguage);
                    if (strLanguage.Equals(frmParent.Preferences.strLanguage, StringComparison.OrdinalIgnoreCase))
                    {
                        cmbLanguage.SelectedIndex = cmbLanguage.Items.Count - 1;
                    }
                }
            }
            catch
            {
                strLanguages = null;
            }

            // A failed search and an empty folder give the same warning; the dialog still opens
            // with an empty language list.
            if (strLanguages == null || strLanguages.Length == 0)
            {
                MessageBox.Show("No language files found!", frmParent.GetLanguageText("preferences"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }


            // prefNew.blnAutoSave only seeds the check box; on OK the check box state itself goes
            // to the parent.
            chkAutoSave.Checked = prefNew.blnAutoSave;
        }

        /// <summary>
        /// Index to COM-port name in combobox was changed
        /// </summary>
        private void cmbPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Copy new port name from combobox to preferences
            prefNew.strPort = (string)cmbPorts.SelectedItem;
        }
        /// <summary>
        /// Index to language name in combobox was changed
        /// </summary>
        private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Copy new language name from combobox to preferences
            prefNew.strLanguage = (string)cmbLanguage.SelectedItem;
        }

        /// <summary>
        /// Dialog closing: Update preferences when OK was pressed
        /// </summary>
        private void frmPreferences_Closing(object sender, CancelEventArgs e)
        {
            //Only update preferences if OK was pressed
            if (this.DialogResult == DialogResult.OK)
            {
                // An empty port name leaves the parent's port unchanged.
                if (prefNew.strPort != "")
                {
                    frmParent.Preferences.strPort = prefNew.strPort;
                }

                // Reloading the texts and showing the first page happen only on a real change, and
                // the new language is stored before LoadAndApplyLanguage runs.
                if (prefNew.strLanguage != "" && frmParent.Preferences.strLanguage != prefNew.strLanguage)
                {
                    frmParent.Preferences.strLanguage = prefNew.strLanguage;
                    frmParent.LoadAndApplyLanguage();
                    frmParent.ShowFirstPage();
                }

                // Called on every OK, even when the check box was not changed.
                frmParent.SetAutoSavePreference(chkAutoSave.Checked);
            }
        }

        /// <summary>
        /// Draw upper line under Serial port settings label
        /// </summary>
        private void pnlSerial_Paint(object sender, PaintEventArgs e)
        {
            Pen penBlack = new Pen(Color.Black, 1);
            // Same bottom-edge line as in pnlTitle_Paint, for the serial panel.
            Rectangle rectLine = new Rectangle(0, pnlSerial.Size.Height - 1, pnlSerial.Size.Width, 1);
            e.Graphics.DrawRectangle(penBlack, rectLine);
            penBlack.Dispose();
            base.OnPaint(e);

        }

        /// <summary>
        /// Draw upper line under langauge label
        /// </summary>
        private void pnlLanguage_Paint(object sender, PaintEventArgs e)
        {
            Pen penBlack = new Pen(Color.Black, 1);
            // Same bottom-edge line, for the language panel.
            Rectangle rectLine = new Rectangle(0, pnlLanguage.Size.Height - 1, pnlLanguage.Size.Width, 1);
            e.Graphics.DrawRectangle(penBlack, rectLine);
            penBlack.Dispose();
            base.OnPaint(e);
        }

    }
}
