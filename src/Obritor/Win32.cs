using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Obritor
{
    public class Win32
    {
        /// <summary>
        /// 
        ///   Used to obtain the width (horizontal meter) of the vertical sibe with automatic scroll 
        /// bar. This value can be used to determineif the listbox of a ComboBox will need to
        /// display a vertical scroll bar and then calculate a width that will accomodate the
        /// content without scrolling.
        /// 
        /// System Constants:
        /// 
        ///   SM_XCVSCROLL= 2;    The width of the vertical scroll bar, in pixels.
        /// </summary>
        public const int SM_CXVSCROLL = 2;



        /// <summary>
        /// GetSystemMetrics retrieves the value of the system metric for the specified index.  The
        /// metric is a dimension, an attribute of a system element, or the setting of a system-wide
        /// flag.
        ///
        /// Signature from MSDN:
        /// <verbatim>
        ///     int GetSystemMetrics(
        ///         int nIndex  // Specifies the hexidecimal value for the desired metric
        ///     );
        ///
        ///     Return value: If the function succeeds, the return value is the requested system metric
        ///     value. If the function fails, the return value is 0. GetLastError does not provide extended
        ///     error information.
        /// </verbatim>
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetricsDesktop(int smIndex);

        [DllImport("Coredll.dll", CharSet = CharSet.Auto, EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetricsMobile(int smIndex);



        /// <summary>
        /// Each wrapper picks Coredll.dll on Windows CE and user32/gdi32 on the desktop. Only the
        /// import matching the platform is ever called.
        /// </summary>
        public static int GetSystemMetrics(int smIndex)
        {
            int rv = 0;
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                rv = Win32.GetSystemMetricsMobile(smIndex);
            }
            else
            {
                rv = Win32.GetSystemMetricsDesktop(smIndex);
            }
            return (rv);
        }

        public const int CB_GETDROPPEDSTATE = 0x0157;

        /// <summary>
        /// SendMessage sends the specified message to a window or windows.  The function calls the
        /// window procedure for the specified window and does not return until the window procedure
        /// has processed the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage", SetLastError = true)]
        public static extern int SendMessageDesktop(IntPtr hWnd, uint msg, int wParam, int lParam);
        [DllImport("Coredll.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage", SetLastError = true)]
        public static extern int SendMessageMobile(IntPtr hWnd, uint msg, int wParam, int lParam);


        public static int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam)
        {
            int rv = 0;

            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                rv = Win32.SendMessageMobile(hWnd, msg, wParam, lParam);
            }
            else
            {
                rv = Win32.SendMessageDesktop(hWnd, msg, wParam, lParam);
            }

            return (rv);
        }

        /// <summary>
        /// For example, LoWord 5 and HiWord 2 give 0x00020005 = 131077. LoWord is masked to 16 bits
        /// so a negative value cannot spill into the high word.
        /// </summary>
        public static int MakeLParam(int LoWord, int HiWord)
        {
            return ((HiWord << 16) | (LoWord & 0xffff));
        }



        /// <summary>
        /// sender must be a ComboBox, otherwise the cast throws. CB_GETDROPPEDSTATE returns nonzero
        /// while the list is open.
        /// </summary>
        public static int GetDroppedDown(object sender)
        {
            int rv = 0;

            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                rv = Win32.SendMessageMobile(((System.Windows.Forms.ComboBox)sender).Handle, CB_GETDROPPEDSTATE,0,0);

            }
            else
            {
                rv = Win32.SendMessageDesktop(((System.Windows.Forms.ComboBox)sender).Handle, CB_GETDROPPEDSTATE, 0, 0);
            }
            return (rv);
        }

        public const int TB_GETBUTTONSIZE = 1082;
        public const int TB_SETBUTTONSIZE = 1055;
        public const int TB_AUTOSIZE = 1057;
        public const int TB_SETBITMAPSIZE = 1056;
        public const int TB_SETBUTTONWIDTH = 1083;
        public const int LOGPIXELSY = 90;


        [DllImport("gdi32.dll", CharSet = CharSet.Auto, EntryPoint = "GetDeviceCaps", SetLastError = true)]
        public static extern int GetDeviceCapsDesktop(IntPtr hdc, int nIndex);
        [DllImport("Coredll.dll", CharSet = CharSet.Auto, EntryPoint = "GetDeviceCaps", SetLastError = true)]
        public static extern int GetDeviceCapsMobile(IntPtr hdc, int nIndex);

        public static int GetDeviceCaps(IntPtr hdc, int nIndex)
        {
            int rv = 0;

            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                rv = Win32.GetDeviceCapsMobile(hdc, nIndex);
            }
            else
            {
                rv = Win32.GetDeviceCapsDesktop(hdc, nIndex);
            }

            return rv;
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto, EntryPoint = "GetDC", SetLastError = true)]
        public static extern IntPtr GetDCDesktop(
            IntPtr hWnd
        );
        [DllImport("Coredll.dll", CharSet = CharSet.Auto, EntryPoint = "GetDC", SetLastError = true)]
        public static extern IntPtr GetDCMobile(
            IntPtr hWnd
        );

        public static IntPtr GetDC(IntPtr hWnd)
        {
            IntPtr rv = IntPtr.Zero;

            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                rv = Win32.GetDCMobile(hWnd);
            }
            else
            {
                rv = Win32.GetDCDesktop(hWnd);
            }

            return rv;
        }

        public const int WM_VSCROLL = 277;
        public const int SB_BOTTOM = 7;


        /// <summary>
        /// This always returns 0 whatever the message result.
        /// </summary>
        public static int ScrollToBottom(TextBox txtBox)
        {
            int iResult = 0;
            
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                Win32.SendMessageMobile(txtBox.Handle, WM_VSCROLL, SB_BOTTOM, 0);
            }
            else
            {
                Win32.SendMessageDesktop(txtBox.Handle, WM_VSCROLL, SB_BOTTOM, 0);
            }

            return iResult;
        }

        [DllImport("AdvAPI32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKeyDesktop(UIntPtr hKey);

        [DllImport("AdvAPI32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "RegOpenKeyEx")]
        private static extern int RegOpenKeyExDesktop(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out UIntPtr hkResult);

        [DllImport("AdvAPI32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "RegEnumValue")]
        private static extern uint RegEnumValueDesktop(UIntPtr hKey, uint dwIndex,
                          string lpValueName, ref uint lpcNameLength,
                          IntPtr lpReserved, IntPtr lpType,
                          string lpValue, ref uint lpcValueLength);

        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static int ERROR_SUCCESS = 0;

        /// <summary>
        /// Lists the values under the SERIALCOMM registry key. Each value's data is a port name.
        /// </summary>
        public static string[] GetSerialPorts()
        {
            List<string> oPorts = new List<string>();
            UIntPtr hKey;
            UInt32 i = 0;
            // These strings serve as 301-character buffers that the native call fills in. The
            // sizes passed are 300 so a terminator still fits.
            string strPortName = new string('\0', 301);
            string strPortValue = new string('\0', 301);
            UInt32 lPortNameSize = 300;
            UInt32 lPortValueSize = 300;
            int strValue;


            // Option 0 with access mask 1 opens the key for querying values. If the key cannot be
            // opened, the result is an empty array.
            if (RegOpenKeyExDesktop(Win32.HKEY_LOCAL_MACHINE, "HARDWARE\\DEVICEMAP\\SERIALCOMM", 0, 1, out hKey) == Win32.ERROR_SUCCESS)
            {
              while (RegEnumValueDesktop(hKey, i, strPortName, ref lPortNameSize,
                IntPtr.Zero, IntPtr.Zero, strPortValue, ref lPortValueSize) == Win32.ERROR_SUCCESS)
              {
                if (lPortValueSize > 0)
                {
                  strValue = strPortValue.IndexOf('\0');
                  // The size comes back in bytes. Halving it gives UTF-16 characters, for example
                  // 10 bytes is 5 chars.
                  lPortValueSize = (UInt32)(lPortValueSize / 2);
                  // The name is cut at the first terminator when that comes before the reported
                  // length.
                  if ((strValue > 0) && (strValue < lPortValueSize))
                    lPortValueSize = (UInt32)(strValue);

                  oPorts.Add(strPortValue.Substring(0, (int)(lPortValueSize)));
                }

                i++;
                // The sizes are in/out parameters, so they must be reset before each call or later
                // values would be truncated to the previous length.
                lPortNameSize = 300;
                lPortValueSize = 300;
              }

                RegCloseKeyDesktop(hKey);
            }
            
            return oPorts.ToArray();
        }

    }
}
