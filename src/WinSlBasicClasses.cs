/*
 * Persists user preferences (port, language, auto-save) and login settings in the current user's
 * registry under one shared key. Load only takes values that have the expected registry kind and
 * keeps the constructor defaults otherwise; it reports false if the key is missing or any read
 * throws. Save creates the key if needed and writes every persisted field.
 */
using System;
using System.Windows.Forms;

public class clsPreferences {
    public string strPort;
    public string strLanguage;
    public bool blnAutoSave;

    public clsPreferences() {
        strPort = "";
        strLanguage = "English";
        blnAutoSave = true;
    }

    public bool Load() {
        bool blnResult = false;
        // OpenSubKey opens the key read-only and returns null when it doesn't exist, so on a first
        // run Load returns false and the defaults stay.
        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SliderConfigurator");
        if (rk != null) {
            blnResult = true;
            try {
                // GetValueKind throws when the value is absent; the catch turns that into a false
                // result without stopping the remaining reads.
                if (rk.GetValueKind("Port") == Microsoft.Win32.RegistryValueKind.String) {
                    strPort = (string)rk.GetValue("Port");
                }
            }
            catch { 
                blnResult = false;
            }

            try {
                if (rk.GetValueKind("Language") == Microsoft.Win32.RegistryValueKind.String) {
                    strLanguage = (string)rk.GetValue("Language");
                }
            }
            catch {
                blnResult = false;
            }

            try {
                if (rk.GetValueKind("AutoSave") == Microsoft.Win32.RegistryValueKind.DWord) {
                    // Stored as a DWORD where any nonzero value means true; Save writes 1 or 0.
                    blnAutoSave = ((int)rk.GetValue("AutoSave", 1)) != 0;
                }
            }
            catch {
                blnResult = false;
            }
            rk.Close();
        }
        return blnResult;
    }

    public bool Save() {
        bool blnResult = false;
        // CreateSubKey opens the key for writing and creates it when it doesn't exist.
        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SliderConfigurator");
        if (rk != null) {
            rk.SetValue("Port", strPort, Microsoft.Win32.RegistryValueKind.String);
            rk.SetValue("Language", strLanguage, Microsoft.Win32.RegistryValueKind.String);
            rk.SetValue("AutoSave", (blnAutoSave ? 1 : 0), Microsoft.Win32.RegistryValueKind.DWord);
            rk.Close();
            blnResult = true;
        }

        return blnResult;
    }
}

public class clsLogin {
    public string strPassword;
    public Int16 i16LoginLevel;
    /// <summary>
    /// The login request and logged-in flags are not read or written by Load or Save.
    /// </summary>
    public bool blnLoginRequest;
    public bool blnLoggedIn;
    public bool blnSuperUserAllowed;

    public clsLogin() {
        strPassword = "";
        i16LoginLevel = 1;
        blnLoginRequest = false;
        blnLoggedIn = false;
        blnSuperUserAllowed = false;
    }


    public bool Load() {
        bool blnResult = false;
        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SliderConfigurator");
        if (rk != null) {
            blnResult = true;
            try {
                if (rk.GetValueKind("LoginLevel") == Microsoft.Win32.RegistryValueKind.DWord) {
                    // Convert.ToInt16 throws for a stored DWORD outside the Int16 range; the
                    // previous level then stays and Load returns false.
                    i16LoginLevel = Convert.ToInt16(rk.GetValue("LoginLevel"));
                }
            }
            catch {
                blnResult = false;
            }

            try {
                // The password is kept encrypted for the current Windows user (DPAPI).
                if (rk.GetValueKind("Password") == Microsoft.Win32.RegistryValueKind.Binary) {
                    // Unprotecting only works for the same Windows user who saved the value; a
                    // failure keeps the current password and makes Load return false.
                    strPassword = System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect((byte[])rk.GetValue("Password"), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                }
            }
            catch {
                blnResult = false;
            }

            try {
                if (rk.GetValueKind("SuperAllowed") == Microsoft.Win32.RegistryValueKind.DWord) {
                    // Any nonzero DWORD counts as allowed.
                    blnSuperUserAllowed =Convert.ToBoolean(rk.GetValue("SuperAllowed"));
                }
            }
            catch {
                blnResult = false;
            }

            rk.Close();
        }
        return blnResult;
    }

    public bool Save() {
        bool blnResult = false;
        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SliderConfigurator");
        if (rk != null) {
            // The Int16 level is written as a DWORD, the kind Load expects.
            rk.SetValue("LoginLevel", i16LoginLevel, Microsoft.Win32.RegistryValueKind.DWord);
            // The password is UTF-8 encoded, protected for the current user without extra entropy
            // and stored as binary, which is the reverse of the steps in Load.
            rk.SetValue("Password", System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(strPassword), null, System.Security.Cryptography.DataProtectionScope.CurrentUser), Microsoft.Win32.RegistryValueKind.Binary);
            rk.SetValue("SuperAllowed", (blnSuperUserAllowed?1:0), Microsoft.Win32.RegistryValueKind.DWord);
            rk.Close();
            blnResult = true;
        }

        return blnResult;
    }
}
