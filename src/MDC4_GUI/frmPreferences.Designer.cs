namespace MDC4_GUI
{
    partial class frmPreferences
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuMainPref = new System.Windows.Forms.MainMenu();
            this.mnuOk = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.pnlSerial = new System.Windows.Forms.Panel();
            this.lblSerialPreferences = new System.Windows.Forms.Label();
            this.cmbPorts = new System.Windows.Forms.ComboBox();
            this.lblCOMport = new System.Windows.Forms.Label();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblPreferences = new System.Windows.Forms.Label();
            this.pnlLanguage = new System.Windows.Forms.Panel();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.pnlAutoSave = new System.Windows.Forms.Panel();
            this.chkAutoSave = new System.Windows.Forms.CheckBox();
            this.pnlSerial.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.pnlLanguage.SuspendLayout();
            this.pnlAutoSave.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMainPref
            // 
            this.mnuMainPref.MenuItems.Add(this.mnuOk);
            this.mnuMainPref.MenuItems.Add(this.mnuCancel);
            // 
            // mnuOk
            // 
            this.mnuOk.Text = "Ok";
            this.mnuOk.Click += new System.EventHandler(this.mnuOk_Click);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // pnlSerial
            // 
            this.pnlSerial.Controls.Add(this.lblSerialPreferences);
            this.pnlSerial.Controls.Add(this.cmbPorts);
            this.pnlSerial.Controls.Add(this.lblCOMport);
            this.pnlSerial.Location = new System.Drawing.Point(3, 28);
            this.pnlSerial.Name = "pnlSerial";
            this.pnlSerial.Size = new System.Drawing.Size(234, 53);
            this.pnlSerial.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlSerial_Paint);
            // 
            // lblSerialPreferences
            // 
            this.lblSerialPreferences.Location = new System.Drawing.Point(3, 0);
            this.lblSerialPreferences.Name = "lblSerialPreferences";
            this.lblSerialPreferences.Size = new System.Drawing.Size(180, 16);
            this.lblSerialPreferences.Text = "Serial port settings";
            // 
            // cmbPorts
            // 
            this.cmbPorts.Location = new System.Drawing.Point(110, 22);
            this.cmbPorts.Name = "cmbPorts";
            this.cmbPorts.Size = new System.Drawing.Size(110, 22);
            this.cmbPorts.TabIndex = 0;
            this.cmbPorts.SelectedIndexChanged += new System.EventHandler(this.cmbPorts_SelectedIndexChanged);
            // 
            // lblCOMport
            // 
            this.lblCOMport.Location = new System.Drawing.Point(3, 25);
            this.lblCOMport.Name = "lblCOMport";
            this.lblCOMport.Size = new System.Drawing.Size(100, 16);
            this.lblCOMport.Text = "COM port:";
            // 
            // pnlTitle
            // 
            this.pnlTitle.Controls.Add(this.lblPreferences);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(240, 22);
            this.pnlTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlTitle_Paint);
            // 
            // lblPreferences
            // 
            this.lblPreferences.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblPreferences.Location = new System.Drawing.Point(3, 3);
            this.lblPreferences.Name = "lblPreferences";
            this.lblPreferences.Size = new System.Drawing.Size(200, 16);
            this.lblPreferences.Text = "Preferences for GUI";
            // 
            // pnlLanguage
            // 
            this.pnlLanguage.Controls.Add(this.cmbLanguage);
            this.pnlLanguage.Controls.Add(this.lblLanguage);
            this.pnlLanguage.Location = new System.Drawing.Point(3, 87);
            this.pnlLanguage.Name = "pnlLanguage";
            this.pnlLanguage.Size = new System.Drawing.Size(233, 54);
            this.pnlLanguage.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlLanguage_Paint);
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.Location = new System.Drawing.Point(3, 20);
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Size = new System.Drawing.Size(217, 22);
            this.cmbLanguage.TabIndex = 1;
            this.cmbLanguage.SelectedIndexChanged += new System.EventHandler(this.cmbLanguage_SelectedIndexChanged);
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new System.Drawing.Point(3, 0);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(119, 17);
            this.lblLanguage.Text = "Language";
            // 
            // pnlAutoSave
            // 
            this.pnlAutoSave.Controls.Add(this.chkAutoSave);
            this.pnlAutoSave.Location = new System.Drawing.Point(3, 147);
            this.pnlAutoSave.Name = "pnlAutoSave";
            this.pnlAutoSave.Size = new System.Drawing.Size(232, 55);
            // 
            // chkAutoSave
            // 
            this.chkAutoSave.Location = new System.Drawing.Point(3, 3);
            this.chkAutoSave.Name = "chkAutoSave";
            this.chkAutoSave.Size = new System.Drawing.Size(217, 23);
            this.chkAutoSave.TabIndex = 0;
            this.chkAutoSave.Text = "AutoSave";
            // 
            // frmPreferences
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pnlAutoSave);
            this.Controls.Add(this.pnlLanguage);
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.pnlSerial);
            this.Menu = this.mnuMainPref;
            this.MinimizeBox = false;
            this.Name = "frmPreferences";
            this.Text = "Preferences";
            this.Load += new System.EventHandler(this.frmPreferences_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPreferences_Closing);
            this.pnlSerial.ResumeLayout(false);
            this.pnlTitle.ResumeLayout(false);
            this.pnlLanguage.ResumeLayout(false);
            this.pnlAutoSave.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mnuMainPref;
        private System.Windows.Forms.MenuItem mnuOk;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Panel pnlSerial;
        private System.Windows.Forms.ComboBox cmbPorts;
        private System.Windows.Forms.Label lblCOMport;
        private System.Windows.Forms.Panel pnlTitle;
        private System.Windows.Forms.Label lblPreferences;
        private System.Windows.Forms.Label lblSerialPreferences;
        private System.Windows.Forms.Panel pnlLanguage;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.Panel pnlAutoSave;
        private System.Windows.Forms.CheckBox chkAutoSave;
    }
}
