using System;
using System.Windows.Forms;

namespace MDC4_GUI
{
    /// <summary>
    /// Login form
    /// </summary>
    public partial class frmLogin : Form
    {
        private frmGUI frmParent;
        /// <summary>
        /// This holds the edits. The parent's LoginSettings change only when the form closes with
        /// OK.
        /// </summary>
        private clsLogin LoginNew = new clsLogin();

        /// <summary>
        /// Initialize form
        /// </summary>
        /// <param name="fParent">Parent form</param>
        public frmLogin(frmGUI fParent)
        {
            frmParent = fParent;                //Make reference to calling program           

            InitializeComponent();
        }

        /// <summary>
        /// Login button pressed
        /// </summary>
        private void cmdLogin_Click(object sender, EventArgs e)
        {
            LoginNew.blnLoginRequest = true;    //Indicate that user wants to login
            this.DialogResult = DialogResult.OK;
            // DialogResult is set before Close so that frmLogin_FormClosing sees OK and copies the
            // data.
            Close();
        }

        /// <summary>
        /// Form closing
        /// </summary>
        private void frmLogin_FormClosing(object sender, FormClosingEventArgs e)
        {

            //Only save if user presses OK button
            if (this.DialogResult == DialogResult.OK)
            {
                LoginNew.strPassword = txtPassword.Text;

                // The login request is copied on every OK, even when level and password are
                // unchanged.
                frmParent.LoginSettings.blnLoginRequest = LoginNew.blnLoginRequest;

                //Copy some login data to frmParent if changed
                if (LoginNew.strPassword != frmParent.LoginSettings.strPassword)
                {
                    frmParent.LoginSettings.strPassword = LoginNew.strPassword;
                }

                if (LoginNew.i16LoginLevel != frmParent.LoginSettings.i16LoginLevel)
                {
                    frmParent.LoginSettings.i16LoginLevel = LoginNew.i16LoginLevel;
                }
            }
        }

        /// <summary>
        /// All but ok and save: restore old login
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // With Cancel, FormClosing skips the copy, so the parent's LoginSettings stay as they
            // were.
            this.DialogResult = DialogResult.Cancel;
            LoginNew.blnLoginRequest = false;   //Indicate that user does not want to login

            Close();
        }

        /// <summary>
        /// Called before form is shown for the first time
        /// </summary>
        private void frmLogin_Load(object sender, EventArgs e)
        {
            short sIndex = 1;       //Default: log in


            // Load must run before the list is filled, because blnSuperUserAllowed decides whether
            // "Super" is added.
            LoginNew.Load();

            //Initialize login listbox
            cmbLoginLevel.Items.Add("Log in");
            cmbLoginLevel.Items.Add("Read-only");
            cmbLoginLevel.Items.Add("Customer");
            cmbLoginLevel.Items.Add("Service");
            cmbLoginLevel.Items.Add("Factory");
            if (LoginNew.blnSuperUserAllowed)
            {
                cmbLoginLevel.Items.Add("Super");
            }

            //Select current login level
            switch (LoginNew.i16LoginLevel)
            {
                // Maps a stored level to a list index. It must mirror the switch in
                // cmbLoginLevel_SelectedIndexChanged. An unknown level selects "Log in".
                case (short)LoginLevel.LOG_IN: sIndex = 0; break;              //Log in
                case (short)LoginLevel.READ_ONLY: sIndex = 1; break;              //Read only
                case (short)LoginLevel.CUSTOMER: sIndex = 2; break;              //Customer
                case (short)LoginLevel.SERVICE: sIndex = 3; break;             //Service
                case (short)LoginLevel.FACTORY: sIndex = 4; break;             //Factory
                case (short)LoginLevel.SUPER: sIndex = 5; break;             //Super
                default: sIndex = 0; break;             //Not defined: assume log in
            }

            // Without the "Super" entry the list holds indexes 0 to 4 only. Level 31 then falls
            // back to Factory instead of selecting past the end.
            if (!LoginNew.blnSuperUserAllowed && sIndex >= 5)
            {
                sIndex = 4;
            }

            // This fires cmbLoginLevel_SelectedIndexChanged, which writes the level back. Example:
            // 31 becomes 15 when super is not allowed, and 7 becomes 0.
            cmbLoginLevel.SelectedIndex = sIndex;

            txtPassword.Text = LoginNew.strPassword;

        }


        /// <summary>
        /// Save login level and password
        /// </summary>
        private void cmdSaveLogin_Click(object sender, EventArgs e)
        {
            //Get password
            LoginNew.strPassword = txtPassword.Text;

            //Save Login settings
            if (LoginNew.Save())
            {
                MessageBox.Show("Settings saved succesfully", "Settings Saved", MessageBoxButtons.OK);
            }
            else
            {
                MessageBox.Show("Saving settings failed", "Saving failed", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// User selected new login level: Update LoginNew structure
        /// </summary>
        private void cmbLoginLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps a list index back to a level; it is the inverse of the switch in frmLogin_Load.
            // Index -1 (nothing selected) gives 1.
            switch (cmbLoginLevel.SelectedIndex)
            {
                case 0: LoginNew.i16LoginLevel = (short)LoginLevel.LOG_IN; break;      //Log in
                case 1: LoginNew.i16LoginLevel = (short)LoginLevel.READ_ONLY; break;      //Read only
                case 2: LoginNew.i16LoginLevel = (short)LoginLevel.CUSTOMER; break;      //Customer
                case 3: LoginNew.i16LoginLevel = (short)LoginLevel.SERVICE; break;     //Service
                case 4: LoginNew.i16LoginLevel = (short)LoginLevel.FACTORY; break;     //Factory
                case 5: LoginNew.i16LoginLevel = (short)LoginLevel.SUPER; break;     //Super
                default: LoginNew.i16LoginLevel = (short)LoginLevel.READ_ONLY; break;     //Not defined: assume read only
            }
        }
    }
}
