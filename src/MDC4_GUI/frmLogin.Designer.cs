namespace MDC4_GUI
{
    partial class frmLogin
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
            this.components = new System.ComponentModel.Container();
            this.timTimer = new System.Windows.Forms.Timer(this.components);
            this.cmbLoginLevel = new System.Windows.Forms.ComboBox();
            this.lblLoginLevel = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.cmdLogin = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdSaveLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // timTimer
            // 
            this.timTimer.Interval = 20;
            // 
            // cmbLoginLevel
            // 
            this.cmbLoginLevel.FormattingEnabled = true;
            this.cmbLoginLevel.Location = new System.Drawing.Point(76, 12);
            this.cmbLoginLevel.Name = "cmbLoginLevel";
            this.cmbLoginLevel.Size = new System.Drawing.Size(152, 21);
            this.cmbLoginLevel.TabIndex = 0;
            this.cmbLoginLevel.SelectedIndexChanged += new System.EventHandler(this.cmbLoginLevel_SelectedIndexChanged);
            // 
            // lblLoginLevel
            // 
            this.lblLoginLevel.AutoSize = true;
            this.lblLoginLevel.Location = new System.Drawing.Point(12, 15);
            this.lblLoginLevel.Name = "lblLoginLevel";
            this.lblLoginLevel.Size = new System.Drawing.Size(65, 13);
            this.lblLoginLevel.TabIndex = 1;
            this.lblLoginLevel.Text = "Login Level:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(76, 40);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(152, 20);
            this.txtPassword.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 43);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password:";
            // 
            // cmdLogin
            // 
            this.cmdLogin.Location = new System.Drawing.Point(76, 100);
            this.cmdLogin.Name = "cmdLogin";
            this.cmdLogin.Size = new System.Drawing.Size(152, 28);
            this.cmdLogin.TabIndex = 4;
            this.cmdLogin.Text = "Login";
            this.cmdLogin.UseVisualStyleBackColor = true;
            this.cmdLogin.Click += new System.EventHandler(this.cmdLogin_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(155, 66);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(73, 28);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdSaveLogin
            // 
            this.cmdSaveLogin.Location = new System.Drawing.Point(76, 66);
            this.cmdSaveLogin.Name = "cmdSaveLogin";
            this.cmdSaveLogin.Size = new System.Drawing.Size(73, 28);
            this.cmdSaveLogin.TabIndex = 6;
            this.cmdSaveLogin.Text = "Save login";
            this.cmdSaveLogin.UseVisualStyleBackColor = true;
            this.cmdSaveLogin.Click += new System.EventHandler(this.cmdSaveLogin_Click);
            // 
            // frmLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 137);
            this.ControlBox = false;
            this.Controls.Add(this.cmdSaveLogin);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdLogin);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblLoginLevel);
            this.Controls.Add(this.cmbLoginLevel);
            this.Name = "frmLogin";
            this.Text = "Login";
            this.Load += new System.EventHandler(this.frmLogin_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmLogin_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cmbLoginLevel;
        private System.Windows.Forms.Label lblLoginLevel;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Button cmdLogin;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdSaveLogin;
        public System.Windows.Forms.Timer timTimer;
    }
}
