namespace MDC4_GUI
{
    public class Globals
    {
        /// <summary>
        /// Set once in Main before the message loop; null before that.
        /// </summary>
        public static frmGUI fGUI;      //Necessary for forms for example saving ProgressBar
    }
}
