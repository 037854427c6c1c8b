/*
 * Runs the main window of the controller setup tool: it loads a language XML file into texts,
 * parameters, named lists and pages, and builds a page's controls when its menu item is chosen.
 * Serial input is queued in csCommands by spSerial_DataReceived, and a 10 ms timer runs
 * timTimer_Tick, a state machine that pulls lines through ProcessLines into ProcessResults, which
 * updates the shared clsParameter objects and their controls. Edits go out through SetParameter,
 * which follows each assignment with a query so the reply refreshes the screen. Settings files are
 * read by mnuOpen and downloaded in the eDownloading steps, and firmware S-record files are cut
 * into 256-byte blocks for frmFirmwareUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Obritor;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace MDC4_GUI
{
    /// <summary>
    /// Main form of the controller configuration program
    /// </summary>
    public class frmGUI : Form
    {
        #region Local declarations

        /// <summary>
        /// Request passed to DoConnectDisconnect. eToggle closes an open port or opens a closed
        /// one, and eTryConnect acts like eConnect except that an IOException while opening is not
        /// reported to the user.
        /// </summary>
        public enum teConnectDisconnect { eDisconnect, eConnect, eToggle, eTryConnect }
        /// <summary>
        /// States of the polling state machine in timTimer_Tick. A field of this type starts at
        /// eDisconnected, value 0. eDisconnecting, eFirmwareUpdate and ePaused have no case in the
        /// tick handler, so in those states a tick only counts mintCommTimeOut down;
        /// eFirmwareUpdate also makes spSerial_DataReceived leave incoming bytes unread.
        /// </summary>
        public enum teSettingState
        {
            eDisconnected = 0, eGettingParameters = 1, eCheckAutoSave = 2, eGettingValue = 3,
            eClearEscapeRoute = 4, eDownloading = 5, eSetEscapeRoute = 6,
            eReadSingle = 7, eDisconnecting = 8, eFirmwareUpdate = 9, ePaused = 10
        }
        /// <summary>
        /// Tells ProcessResults how to flag incoming name = value lines: after an OK:
        /// SHOWPARAMETERS reply they are marked as parameters, after OK: SHOWVALUES as values, and
        /// in eGetIndividual the existing IsParameter flag is left as it is. That flag decides the
        /// section SaveToFile writes an entry to and whether VerifyLoaded checks it.
        /// </summary>
        public enum teParameterState { eGetParameters, eGetValue, eGetIndividual };
        /// <summary>
        /// Outcome of ProcessLines: NoLine when csCommands holds no complete line, EmptyLine when a
        /// blank line was taken, which the states treat as the end of a ShowParameters or
        /// ShowValues listing, and Processed when the last line taken had text.
        /// </summary>
        public enum eLineProcessResult { NoLine = 0, EmptyLine = 1, Processed = 2 };

        /// <summary>
        /// Preferences supplies the port name, the language file name and the autosave choice; both
        /// objects are loaded in the constructor, and Preferences is saved again in frmGUI_Closing.
        /// </summary>
        public clsPreferences Preferences = new clsPreferences();
        public clsLogin LoginSettings = new clsLogin();
        /// <summary>
        /// Receive buffer used from two threads: spSerial_DataReceived appends raw text from the
        /// serial port's event thread, and ProcessLines takes complete lines out on the UI thread.
        /// LoadXMLsettings replaces it with a new instance on every language load.
        /// </summary>
        private clsCommandString csCommands = new clsCommandString();
        /// <summary>
        /// All known controller parameters, first from the language file and later extended with
        /// names seen in replies or settings files. Controls and pages refer to these same objects,
        /// so a value read into one is seen everywhere; the loaded download set holds copies.
        /// </summary>
        private clsParameterCollection colParameters = new clsParameterCollection();
        private clsNamedListCollection colNamedLists = new clsNamedListCollection();
        private clsPages colPages = new clsPages();
        /// <summary>
        /// Parameters shown on the current page, plus ServiceMode. ShowPage rebuilds it, and the
        /// eReadSingle state polls these entries more often than the rest.
        /// </summary>
        private clsPageParameters colPageParameters = new clsPageParameters();
        /// <summary>
        /// Last filename opened
        /// </summary>
        private string mstrFileOpened = "";
        /// <summary>
        /// Used as a tick count for mintCommTimeOut, as a Thread.Sleep time in milliseconds on
        /// disconnect, and as a DownloadTimer start value.
        /// </summary>
        private const int COMMUNICATION_TIMEOUT = 100;
        /// <summary>
        /// Counts down by one per tick and is set back to COMMUNICATION_TIMEOUT by every processed
        /// line. When it reaches zero in a reading state, the tick handler starts over with
        /// ShowParameters.
        /// </summary>
        private volatile int mintCommTimeOut = COMMUNICATION_TIMEOUT;
        /// <summary>
        /// Written by ProcessResults when a listing reply arrives and set to eGetIndividual before
        /// single queries; volatile like the other flags shared with the handlers.
        /// </summary>
        private volatile teParameterState meParameterState = teParameterState.eGetIndividual;
        /// <summary>
        /// While true, the control event handlers neither mark boxes dirty nor send values, so the
        /// program can fill controls without echoing them back to the controller. It is true during
        /// construction, while a page is built and while ProcessResults writes received values into
        /// controls.
        /// </summary>
        public volatile bool gfUpdating;
        public teSettingState ssSettingState;
        /// <summary>
        /// Ticks to wait once the port is found open before the first request is sent; held at 20
        /// while the port is closed.
        /// </summary>
        private long lngCommDelay;
        public int gintScrollSize = 25;
        /// <summary>
        /// Index into colParameters for the round-robin poll in eReadSingle, and into
        /// mcolLoadedParameter for the sending step of a download.
        /// </summary>
        private int miRequestParameter;
        /// <summary>
        /// Number of page parameters still to poll before the next entry of colParameters is
        /// requested; ShowPage sets it back to 0.
        /// </summary>
        private int miRequestPageParam;
        /// <summary>
        /// Firmware update dialog; non-null only while mnuUpdateFirmware_Click runs it.
        /// </summary>
        private frmFirmwareUpdate fFirmware;
        /// <summary>
        /// Current page on screen
        /// </summary>
        private clsPage mpCurrentPage;
        /// <summary>
        /// Set once a settings file has been read; the eDisconnected state then offers to download
        /// it after the next connect. Cleared when its download has finished.
        /// </summary>
        private bool mblnParameterSetLoaded;
        /// <summary>
        /// Parameters loaded from file, but not downloaded yet
        /// </summary>
        private clsParameterCollection mcolLoadedParameter;
        /// <summary>
        /// Base name of the help file; the helpfile attribute of the language file's guiitems
        /// element can replace it.
        /// </summary>
        protected string strHelpFile = "GUIhelp";
        /// <summary>
        /// strLanguage and strXMLversion come from the language file and are shown in the About box
        /// and written into saved settings files.
        /// </summary>
        protected string strLanguage = "None";
        private string strXMLversion = "";
        /// <summary>
        /// Language texts keyed by lower-cased name. GetLanguageText looks keys up exactly as
        /// given, so callers must pass lower-case keys.
        /// </summary>
        private Dictionary<string, string> colLanguage = new Dictionary<string, string>();
        /// <summary>
        /// Handshake with ThreadGarbageCollector: mblnQuit asks the thread to stop, and mblnQuited
        /// is set by the thread as its last act and polled while closing.
        /// </summary>
        public volatile bool mblnQuit = false;
        public volatile bool mblnQuited = false;
        /// <summary>
        /// Signalled to wake the collector thread early; any wake-up ends its loop.
        /// </summary>
        public ManualResetEvent whGCThread = new ManualResetEvent(false);
        /// <summary>
        /// Vertical screen resolution in dots per inch, read from the screen device context and
        /// read again on each resize; Scale uses it against a 96 dpi base.
        /// </summary>
        public int miDPI = Win32.GetDeviceCaps(Win32.GetDC(System.IntPtr.Zero), Win32.LOGPIXELSY);
        /// <summary>
        /// Number of 256-byte blocks created while reading a firmware file; set to 0 before each
        /// read and handed to frmFirmwareUpdate.
        /// </summary>
        protected uint uiBlockCount = 0;
        /// <summary>
        /// Result of the last dialog shown by ShowOpenDialog or ShowSaveDialog. The dialog runs on
        /// its own thread, and the caller reads this field after that thread has stopped.
        /// </summary>
        public DialogResult mdrFileResult = DialogResult.Cancel;
        public Thread thrGarbageCollector;
        public Font mfBold;
        public Font mfComment;
        /// <summary>
        /// Report built by VerifyLoaded, listing entries whose read-back did not match the file.
        /// </summary>
        public string strParametersFailed = "";
        /// <summary>
        /// Step of the download sequence inside eDownloading; timTimer_Tick describes the meaning
        /// of each value.
        /// </summary>
        private int iDownloadState;
        /// <summary>
        /// Retry or wait counter for the current download step; most steps give up after 10.
        /// </summary>
        private int iRetry;
        /// <summary>
        /// EscapeRoute value read from the controller before a download and written back at step
        /// 30.
        /// </summary>
        private long iEscapeRoute;
        private bool blnSetEscapeFailed;
        /// <summary>
        /// Ticks left before the next single-parameter query in eReadSingle; set to 2 after each
        /// poll.
        /// </summary>
        protected uint miDelayCounter;
        /// <summary>
        /// Re-entry guard for timTimer_Tick. Message boxes shown inside a tick run a modal message
        /// loop in which further timer ticks can arrive; while this flag is set, those ticks only
        /// count mintCommTimeOut down.
        /// </summary>
        protected bool mbTimerBusy;
        /// <summary>
        /// Timeout helper for the waits between download steps; started with StartTimer and checked
        /// with IsTimeOut.
        /// </summary>
        private MyTimer DownloadTimer = new MyTimer();
        #region Designer variables
        private MainMenu mnuMain;
        private MenuItem mnuFile;
        private MenuItem mnuOpen;
        private MenuItem mnuSave;
        private MenuItem mnuSaveAs;
        private MenuItem mnuSepConnect;
        private MenuItem mnuPreferences;
        private MenuItem mnuExit;
        private MenuItem mnuAdvanced;
        private MenuItem mnuConnect;
        private MenuItem mnuSepAbout;
        private MenuItem mnuSepTop;
        private ToolBar tbToolBar;
        private ImageList ilImages;
        private ToolBarButton tbbConnect;
        private Panel pnlTitle;
        private Label lblTitle;
        private OpenFileDialog ofdOpenDialog;
        private System.Windows.Forms.Timer timTimer;
        private Panel pnlTerminal;
        private TextBox txtTerminal;
        private Button cmdTransmit;
        private TextBox txtCommand;
        private MenuItem mnuTerminal;
        private SaveFileDialog sfdSaveDialog;
        private MenuItem mnuUpdateFirmware;
        private MenuItem mnuSepService;
        public SerialPort spSerial;
        private Panel pnlUpdateFirmware;
        private Label lblLoadingFile;
        private TextBox txtFileNameWait;
        private MenuItem mnuInitialise;
        private Label lblPleaseWait;
        private ToolBarButton tbbPorter;
        private ToolBarButton tbbService;
        private MenuItem mnuServiceMode;
        private Panel pnlPage;
        private IContainer components;
        private MenuItem mnuAbout;
        private PictureBox picHelp;
        private MenuItem mnuBasic;
        private MenuItem mnuLogin;
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the form and its helpers in a fixed order: metrics and fonts first, then the
        /// designer controls that LoadToolbarIcons and the serial encoding need, then preferences
        /// and login settings, because LoadAndApplyLanguage takes the language name from
        /// Preferences. The collector thread starts last. gfUpdating stays true until construction
        /// ends, so change handlers stay silent during it.
        /// </summary>
        public frmGUI()
        {
            // The vertical scroll bar width; ShowPage keeps this width free on the right of labels,
            // and it is added to the start width of the window.
            gintScrollSize = Win32.GetSystemMetrics(Win32.SM_CXVSCROLL);
            gfUpdating = true;
            fFirmware = null;
            mfComment = new Font("Tahoma", 8f, FontStyle.Regular);
            mfBold = new Font("Tahoma", 9f, FontStyle.Bold);
            this.InitializeComponent();
            LoadToolbarIcons();
            // Text written to and read from the port is encoded as UTF-8.
            this.spSerial.Encoding = System.Text.Encoding.UTF8;
            // On desktop Windows the window starts 240 pixels plus the metric wide and 400 pixels
            // high.
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                //Set size and position
                this.Size = new System.Drawing.Size(240 + gintScrollSize, 400);
            }
            //Load preferences file
            Preferences.Load();
            LoginSettings.Load();
            this.LoadAndApplyLanguage();
            // The collector thread runs at below-normal priority until shutdown;
            // ThreadGarbageCollector describes its loop.
            thrGarbageCollector = new Thread(new ThreadStart(ThreadGarbageCollector));
            thrGarbageCollector.Priority = ThreadPriority.BelowNormal;
            thrGarbageCollector.Start();
            // Caps the process-wide thread pool at three worker threads and three completion-port
            // threads.
            ThreadPool.SetMaxThreads(3, 3);
            gfUpdating = false;
        }
        /// <summary>
        /// Updates toolbar icons if dpi is different from base icon dimensions
        /// </summary>
        private void LoadToolbarIcons()
        {
            // Rebuilds the image list at Scale(16) pixels square from icons embedded in the
            // assembly. The order of the Add calls fixes the image indexes used elsewhere: 0 and 1
            // for the connected and disconnected states of tbbConnect, 2 and 3 for service mode
            // off and on, 4 for the porter button. At 144 dpi Scale(16) is 24, so 24 by 24 icons
            // are loaded.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            int iSize = Scale(16);
            this.ilImages.ImageSize = new Size(iSize, iSize);
            this.ilImages.Images.Clear();
            //0
            this.ilImages.Images.Add(new Icon(myAssembly.GetManifestResourceStream("MDC4_GUI.Resources.icoConnect.ico"), iSize, iSize));
            //1
            this.ilImages.Images.Add(new Icon(myAssembly.GetManifestResourceStream("MDC4_GUI.Resources.icoDisconnect.ico"), iSize, iSize));
            //2
            this.ilImages.Images.Add(new Icon(myAssembly.GetManifestResourceStream("MDC4_GUI.Resources.icoServiceOff.ico"), iSize, iSize));
            //3
            this.ilImages.Images.Add(new Icon(myAssembly.GetManifestResourceStream("MDC4_GUI.Resources.icoServiceOn.ico"), iSize, iSize));
            //4
            this.ilImages.Images.Add(new Icon(myAssembly.GetManifestResourceStream("MDC4_GUI.Resources.icoPorter.ico"), iSize, iSize));
            this.tbToolBar.ImageList = this.ilImages;
        }
        #endregion

        #region Firmware file reading
        /// <summary>
        /// Checks the checksum of an S-record line
        /// </summary>
        private static bool ValidateLine(string strLine)
        {
            // Sums the hex pairs from position 2 up to the last pair, which are the count, address
            // and data bytes, in a byte that wraps at 256, inverts the sum and compares it with
            // the final pair. Lines shorter than 8 characters fail. For S1030000FC the pairs 03,
            // 00 and 00 sum to 03, whose inversion is FC, so the line is valid.
            bool blnValid = false;
            byte bChecksum = 0;
            int intPos = 2;
            if (strLine.Length >= 8)
            {
                for (; intPos < strLine.Length - 2; intPos += 2)
                {
                    byte bValue = (byte)FastConvert.GetHexNumber(ref strLine, intPos, 2u);
                    bChecksum += bValue;
                }
                bChecksum = (byte)~bChecksum;
                blnValid = bChecksum == FastConvert.GetHexNumber(ref strLine, intPos, 2u);
            }
            return blnValid;
        }
        /// <summary>
        /// Reads an S-record file into a table of 65536 slots, one per block index from
        /// GetBlockIndex; slots without data stay null. Header, count and termination records are
        /// skipped, and S1, S2 and S3 data records are copied by ProcessDataLine, which also raises
        /// the uiBlockCount field. Reading stops at the first line that fails ValidateLine or has
        /// another record type, keeping what was stored before it; if the file can't be opened, the
        /// table comes back all null.
        /// </summary>
        private clsDataBlock[] GetFirmwareData(string strFileName)
        {
            clsDataBlock[] dbData = new clsDataBlock[65536];
            StreamReader srReader = null;
            string strLine;
            bool blnOk = true;
            // A file that can't be opened leaves srReader null, and the loop below is skipped.
            try
            {
                srReader = File.OpenText(strFileName);
            }
            catch
            {
                srReader = null;
            }
            if (srReader != null)
            {
                strLine = srReader.ReadLine();
                while (strLine != null)
                {
                    if (!ValidateLine(strLine))
                    {
                        blnOk = false;
                    }
                    if (blnOk)
                    {
                        // Only the first two characters pick the record type; ValidateLine has
                        // already made sure the line is at least 8 characters long.
                        switch (strLine.Substring(0, 2).ToUpper())
                        {
                            case "S0":
                            case "S5":
                            case "S7":
                            case "S8":
                            case "S9":
                                break;
                            case "S1":
                            case "S2":
                            case "S3":
                                ProcessDataLine(ref strLine, ref dbData, ref uiBlockCount);
                                break;
                            default:
                                blnOk = false;
                                break;
                        }
                    }
                    if (blnOk)
                    {
                        strLine = srReader.ReadLine();
                    }
                    else
                    {
                        strLine = null;
                    }
                }
                srReader.Close();
            }
            return dbData;
        }
        /// <summary>
        /// Maps an address to a table slot from bits 8 to 23, so neither the low byte, the offset
        /// inside a block, nor the top byte takes part. 0x012345 gives slot 0x0123, and 0xFFFA0000
        /// gives slot 0xFA00.
        /// </summary>
        private static uint GetBlockIndex(uint iBlockAddress)
        {
            return (iBlockAddress & 0x00FFFF00u) >> 8;
        }
        /// <summary>
        /// Creates a 256-byte block at a block-aligned address with every byte preset to 0xFF, so
        /// bytes the file never writes read as 0xFF.
        /// </summary>
        private static clsDataBlock NewDataBlock(uint uiAddress)
        {
            clsDataBlock dBlock = new clsDataBlock();
            dBlock.Address = uiAddress;
            dBlock.Data = new byte[256];
            for (int i = 0; i < dBlock.Data.Length; i++)
            {
                dBlock.Data[i] = 0xFF;
            }
            return dBlock;
        }
        /// <summary>
        /// Copies the data bytes of one S1, S2 or S3 record into 256-byte blocks. The digit after S
        /// gives the address width: 4, 6 or 8 hex digits from position 4, after the byte count. The
        /// data starts right after the address and ends before the checksum pair. Data that runs
        /// past the end of a block goes on at offset 0 of the next block, which is created when
        /// missing, and each new block raises uiBlockCount. Always returns 0.
        /// </summary>
        private static int ProcessDataLine(ref string strLine, ref clsDataBlock[] dbData, ref uint uiBlockCount)
        {
            // Any other digit leaves the address at 0 and the data starting at position 0;
            // GetFirmwareData only passes types 1 to 3.
            int intType = FastConvert.GetInt32(strLine[1].ToString(), 0);
            uint uiAddress = 0u;
            uint uiBlockAddress = 0u;
            int intPos = 0;
            uint uiOffset = 0u;
            switch (intType)
            {
                case 1:
                    uiAddress = (uint)FastConvert.GetHexNumber(ref strLine, 4, 4u);
                    intPos = 8;
                    break;
                case 2:
                    uiAddress = (uint)FastConvert.GetHexNumber(ref strLine, 4, 6u);
                    intPos = 10;
                    break;
                case 3:
                    uiAddress = (uint)FastConvert.GetHexNumber(ref strLine, 4, 8u);
                    intPos = 12;
                    break;
            }
            // For an S2 address 0x0123FE the block address is 0x012300 and the offset 0xFE; two
            // data bytes land at offsets 0xFE and 0xFF, and a third goes to offset 0 of the block
            // at 0x012400.
            uiBlockAddress = uiAddress & 0xFFFFFF00u;
            clsDataBlock dBlock = dbData[GetBlockIndex(uiBlockAddress)];
            if (dBlock == null)
            {
                dBlock = NewDataBlock(uiBlockAddress);
                dbData[GetBlockIndex(uiBlockAddress)] = dBlock;
                uiBlockCount = uiBlockCount + 1u;
            }
            uiOffset = uiAddress - uiBlockAddress;
            for (; intPos < strLine.Length - 2; intPos += 2)
            {
                if (uiOffset >= 256u)
                {
                    uiBlockAddress += 256u;
                    dBlock = dbData[GetBlockIndex(uiBlockAddress)];
                    if (dBlock == null)
                    {
                        dBlock = NewDataBlock(uiBlockAddress);
                        dbData[GetBlockIndex(uiBlockAddress)] = dBlock;
                        uiBlockCount = uiBlockCount + 1u;
                    }
                    uiOffset = 0u;
                }
                dBlock.Data[(int)uiOffset] = (byte)FastConvert.GetHexNumber(ref strLine, intPos, 2u);
                uiAddress++;
                uiOffset++;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Load a language file and apply to controls
        /// </summary>
        public void LoadAndApplyLanguage()
        {
            // Reloads the language file and sets the fixed texts, then rebuilds the page menus:
            // pages with menu Advanced replace the Advanced menu's items, and Basic pages are
            // placed in front of the fixed Basic items. Pages with any other menu value get no
            // menu entry. Finally the toolbar gets two sizing messages based on Scale(16).
            int pagecount = 0;
            #region Load and apply language
            this.LoadXMLlanguage();
            this.ApplyLanguageToForm();
            #endregion
            // Page items from an earlier load sit in front of mnuSepTop, so removing items until
            // it comes first leaves only the fixed ones.
            while (this.mnuBasic.MenuItems[0] != mnuSepTop)
            {
                mnuBasic.MenuItems.RemoveAt(0);
            }
            #region DynamicCreation of pages
            this.mnuAdvanced.MenuItems.Clear();
            // pagecount holds the number of fixed items, not the number of pages.
            pagecount = mnuBasic.MenuItems.Count;
            foreach (clsPage pCurPage in colPages)
            {
                MenuItem mnuCurPage = new MenuItem();
                if (pCurPage.Menu == "Advanced")
                {
                    mnuCurPage.Text = pCurPage.Name;
                    mnuCurPage.Click += new EventHandler(ShowPage);
                    pCurPage.MenuControl = mnuCurPage;
                    mnuAdvanced.MenuItems.Add(mnuCurPage);
                }
                else if (pCurPage.Menu == "Basic")
                {
                    mnuCurPage.Text = pCurPage.Name;
                    mnuCurPage.Click += new EventHandler(ShowPage);
                    pCurPage.MenuControl = mnuCurPage;
                    mnuBasic.MenuItems.Add(mnuCurPage);
                }
            }
            #region Rearrange basic menu
            // Moving the fixed items one by one to the end puts the new pages first. With fixed
            // items Sep, Update, -, Service, Init and pages P1 and P2 added after them, five moves
            // give P1, P2, Sep, Update, -, Service, Init.
            for (int i = 0; i < pagecount; i++)
            {
                MenuItem mnuTemp = mnuBasic.MenuItems[0];
                mnuBasic.MenuItems.RemoveAt(0);
                mnuBasic.MenuItems.Add(mnuTemp);
            }
            #endregion
            #endregion

            #region Resize toolbar icons
            // The button size message carries Scale(16) as both width and height, packed by
            // MakeLParam.
            Win32.SendMessage(tbToolBar.Handle, Win32.TB_AUTOSIZE, 0, 0);
            Win32.SendMessage(tbToolBar.Handle, Win32.TB_SETBUTTONSIZE, 0, Win32.MakeLParam(Scale(16), Scale(16)));
            #endregion
        }

        /// <summary>
        /// Stores the autosave choice and writes AutoSave to the controller as 1 or 0, followed by
        /// a read-back query; with the port closed only the preference changes.
        /// </summary>
        public void SetAutoSavePreference(bool blnAutoSave)
        {
            Preferences.blnAutoSave = blnAutoSave;
            if (blnAutoSave)
            {
                SetParameter("AutoSave", "1");
            }
            else
            {
                SetParameter("AutoSave", "0");
            }
        }
        /// <summary>
        /// Convert string in eTriState (0 = off, 1= on, anything else = undefined)
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public eTriState GetXMLbool(string strValue)
        {
            // Maps text from the language file to a tri-state, ignoring case and surrounding
            // blanks: 0, false and off give eOff; 1, true and on give eOn; anything else, empty
            // text included, gives eUndefined. " ON " gives eOn.
            eTriState eResult = eTriState.eUndefined;
            strValue = strValue.ToLower().Trim();
            switch (strValue)
            {
                case "0":
                case "false":
                case "off":
                    eResult = eTriState.eOff;
                    break;
                case "1":
                case "true":
                case "on":
					eResult = eTriState.eOn;
                    break;
                default:
                    eResult = eTriState.eUndefined;
                    break;
            }
            return eResult;
        }
        public int LoadXMLlanguage()
        {
            // Tries language files in the program's directory in turn: the one named in
            // Preferences, then English.lang, then every *.lang file there, stopping at the first
            // that loads without a read error, code -1. Other negative codes from LoadXMLsettings
            // end the search and are shown with their cause. Returns the last code: 1 when a whole
            // file was read.
            int intRes = 0;
            string strCause = "";
            #region Load Xml languages
            // CodeBase gives a file URI; Uri.LocalPath turns it into a local path before the
            // directory is taken.
            string strDir = System.IO.Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            string strFile = System.IO.Path.Combine(strDir, this.Preferences.strLanguage + ".lang");

            // try to load preference language
            intRes = LoadXMLsettings(strFile, ref strCause);
            // load English, if preference fails
            if (intRes == -1)
            {
                strFile = System.IO.Path.Combine(strDir, "English.lang");
                intRes = LoadXMLsettings(strFile, ref strCause);
            }
            // try all other languages if still fails
            if (intRes == -1)
            {
                foreach (string strFiles in System.IO.Directory.GetFiles(strDir, "*.lang"))
                {
                    if (intRes == -1)
                    {
                        intRes = LoadXMLsettings(strFiles, ref strCause);
                    }
                }
            }
            // Show a message if no language can be loaded
            if (intRes == -1)
            {
                MessageBox.Show("No language file found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            else if (intRes < 0)
            {
                MessageBox.Show("Error loading language (code = " + intRes.ToString() + ") \n\r" + strCause, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            #endregion
            return intRes;
        }
        /// <summary>
        /// Parses one language file with a forward-only XmlTextReader and builds the page,
        /// parameter, named-list and command collections from scratch. Returns 1 when the whole
        /// file was read, -1 on a read error, and -2, -3, -5 or -6 for content errors, with
        /// strCause naming the problem and its line. Element order matters: named lists before the
        /// parameters that use them, and parameters before the page controls that name them.
        /// </summary>
        public int LoadXMLsettings(string strFile, ref string strCause)
        {
            int intRes = 0;
            XmlTextReader xtrXmlReader = null;
            clsParameter pPar = null;
            clsNamedList lstNamedList = null;
            clsComboItem pItem = null;
            bool blnEmptyElement = false;
            clsPage pCurPage = null;
            clsVisual vControl = null;
            string strName = "";
            string strText = "";

            //Clear before loading to prevent duplicate key errors on reload of language
            colPages = new clsPages();
            colParameters = new clsParameterCollection();
            colNamedLists = new clsNamedListCollection();
            csCommands = new clsCommandString();
            colPageParameters = new clsPageParameters();

            xtrXmlReader = new XmlTextReader(strFile);
            // With no resolver, external DTDs or entities named in the file are not fetched.
            xtrXmlReader.XmlResolver = null;
            // Loops while intRes is 0. The end of the file sets 1, and any error sets a negative
            // code and strCause, which ends the loop after the current node. An error in one
            // attribute doesn't stop the remaining attributes of that element from being read.
            while (intRes == 0)
            {
                #region Read next item
                // Read next item
                try
                {
                    if (xtrXmlReader.Read() == false)
                    {
                        intRes = 1;
                    }
                }
                catch
                {
                    strCause = "File read error";
                    intRes = -1;
                }
                #endregion
                switch (xtrXmlReader.NodeType)
                {
                    #region XmlNodeType.Element
                    case XmlNodeType.Element:
                        // Self-closing elements produce no end element, so this flag is used below
                        // to drop the open named list or parameter at once.
                        blnEmptyElement = xtrXmlReader.IsEmptyElement;
                        switch (xtrXmlReader.Name.ToLower())
                        {
                            #region GUIitems
                            case "guiitems":
                                #region Read attributes of GUIitems
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "version":
                                            strXMLversion = xtrXmlReader.Value;
                                            break;
                                        case "helpfile":
                                            strHelpFile = xtrXmlReader.Value;
                                            break;
                                    }
                                }
                                #endregion
                                break;
                            #endregion
                            #region Language
                            // A language element empties the text table, so texts read before it
                            // are lost.
                            case "language":
                                colLanguage.Clear();
                                #region Read attributes of GUIitems
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "name":
                                            strLanguage = xtrXmlReader.Value;
                                            break;
                                    }
                                }
                                #endregion
                                break;
                            #endregion
                            #region Language items
                            case "lang":
                                strName = "";
                                strText = "";
                                #region Read attributes of Language items
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "text":
                                            strText = xtrXmlReader.Value;
                                            break;
                                        case "name":
                                            strName = xtrXmlReader.Value;
                                            break;
                                    }
                                }
                                #endregion
                                // Both attributes must be present and non-empty, otherwise -6. A
                                // name already used, compared in lower case, gives -5. An entry
                                // named Open is stored under open.
                                if (strName != null && strName != "" && strText != null && strText != "")
                                {
                                    #region Add to collection of language items
                                    try
                                    {
                                        colLanguage.Add(strName.ToLower(), strText);
                                    }
                                    catch
                                    {
                                        intRes = -5;
                                        strCause = "Duplicate/error language entry '" + strName + "' on line " + xtrXmlReader.LineNumber;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    intRes = -6;
                                    strCause = "Blank language entry '" + strName + "' on line " + xtrXmlReader.LineNumber;
                                }
                                break;
                            #endregion
                            #region NamedLists
                            case "namedlists":
                                // Starts a fresh collection; named lists must come before the
                                // parameters that refer to them through their list attribute.
                                colNamedLists = new clsNamedListCollection();
                                break;
                            case "namedlist":
                                // List items that follow go to this list until its end element, or
                                // to no list at all when the element is self-closing.
                                lstNamedList = new clsNamedList();
                                #region Read attributes of Named list
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "name":
                                            lstNamedList.Name = xtrXmlReader.Value;
                                            break;
                                    }
                                }
                                #endregion
                                colNamedLists.AddOrSet(lstNamedList);
                                #region Reset if empty element
                                if (blnEmptyElement == true)
                                    lstNamedList = null;
                                #endregion
                                break;
                            #endregion
                            #region Parameters
                            case "parameters":
                                // A parameters element discards every parameter read so far,
                                // including those created on the fly.
                                colParameters = new clsParameterCollection();
                                break;
                            case "parameter":
                                // Attributes are applied in file order to a new parameter, which
                                // is added to colParameters once all of them are read. An unknown
                                // type gives -2 and an unknown attribute name -3.
                                pPar = new clsParameter();
                                #region Read attributes of Parameter
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "name":
                                            pPar.Name = xtrXmlReader.Value;
                                            break;
                                        case "readonly":
                                            // Anything but an off value, an undefined one
                                            // included, makes the parameter read-only.
                                            pPar.ReadOnly = GetXMLbool(xtrXmlReader.Value) != eTriState.eOff;
                                            break;
                                        case "type":
                                            switch (xtrXmlReader.Value.ToLower())
                                            {
                                                case "numeric":
                                                    pPar.Type = eParameterTypes.Numeric;
                                                    break;
                                                case "boolean":
                                                    pPar.Type = eParameterTypes.Boolean;
                                                    break;
                                                case "list":
                                                    pPar.Type = eParameterTypes.List;
                                                    break;
                                                case "string":
                                                    pPar.Type = eParameterTypes.String;
                                                    break;
                                                default:
                                                    intRes = -2;
                                                    strCause = "Unknown type '" + xtrXmlReader.Value + "' on line " + xtrXmlReader.LineNumber;
                                                    break;
                                            }
                                            break;
                                        case "minvalue":
                                            // Unparsable bounds fall back to the widest values
                                            // passed to FastConvert: Int32.MinValue for the
                                            // minimum and UInt32.MaxValue for the maximum.
                                            pPar.MinValue = FastConvert.GetInt32(xtrXmlReader.Value, Int32.MinValue);
                                            break;
                                        case "maxvalue":
                                            pPar.MaxValue = FastConvert.GetUInt32(xtrXmlReader.Value, UInt32.MaxValue);
                                            break;
                                        case "units":
                                            pPar.Units = xtrXmlReader.Value;
                                            break;
                                        case "list":
                                            // Shares an existing named list by reference; a name
                                            // not yet defined only shows a message and leaves the
                                            // parameter without a list.
                                            clsNamedList temp = colNamedLists.Find(xtrXmlReader.Value);
                                            if (temp != null)
                                            {
                                                pPar.NamedList = temp;
                                            }
                                            else
                                            {
                                                MessageBox.Show("Missing named list");
                                            }
                                            break;
                                        default:
                                            intRes = -3;
                                            strCause = "Unknown attribute '" + xtrXmlReader.Name + "' on line " + xtrXmlReader.LineNumber;
                                            break;
                                    }
                                }
                                #endregion
                                colParameters.Add(pPar);
                                #region Reset if empty element
                                if (blnEmptyElement == true)
                                    pPar = null;
                                #endregion
                                break;
                            case "listitem":
                                // An item belongs to the open named list if there is one,
                                // otherwise to the open parameter. A parameter that already uses a
                                // named list can't take items of its own, and an item outside both
                                // gives -3.
                                if (pPar != null || lstNamedList != null)
                                {
                                    pItem = new clsComboItem();
                                    #region Read attributes of List item
                                    while (xtrXmlReader.MoveToNextAttribute())
                                    {
                                        switch (xtrXmlReader.Name.ToLower())
                                        {
                                            case "text":
                                                pItem.Description = xtrXmlReader.Value;
                                                break;
                                            case "value":
                                                pItem.Value = FastConvert.GetInt64(xtrXmlReader.Value, 0);
                                                break;
                                            case "multivalue":
                                                pItem.MultiValue = xtrXmlReader.Value;
                                                break;
                                            default:
                                                intRes = -2;
                                                strCause = "Unknown attribute '" + xtrXmlReader.Name + "' on line " + xtrXmlReader.LineNumber;
                                                break;
                                        }
                                    }
                                    if (lstNamedList != null)
                                    {
                                        lstNamedList.AddItem(pItem);
                                    }
                                    else if (pPar != null)
                                    {
                                        if (pPar.NamedList != null)
                                        {
                                            MessageBox.Show("List items on parameter with named list");
                                        }
                                        else
                                        {
                                            pPar.AddItem(pItem);
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("List item error");
                                    }
                                    pItem = null;
                                    #endregion
                                }
                                else
                                {
                                    intRes = -3;
                                    strCause = "No parameter defined on line " + xtrXmlReader.LineNumber;
                                }
                                break;
                            #endregion
                            #region Page
                            case "page":
                                pCurPage = null;
                                #region Read attributes of Page
                                while (xtrXmlReader.MoveToNextAttribute())
                                {
                                    switch (xtrXmlReader.Name.ToLower())
                                    {
                                        case "name":
                                            // AddOrGetPage returns the existing page for a
                                            // repeated name, so several page elements with one
                                            // name add to the same page. The menu attribute only
                                            // counts once a name has been seen earlier in
                                            // attribute order.
                                            pCurPage = colPages.AddOrGetPage(xtrXmlReader.Value);
                                            break;
                                        case "menu":
                                            if (pCurPage != null)
                                            {
                                                switch (xtrXmlReader.Value)
                                                {
                                                    case "Advanced":
                                                        pCurPage.Menu = "Advanced";
                                                        break;
                                                    case "Basic":
                                                        pCurPage.Menu = "Basic";
                                                        break;
                                                    default:
                                                        intRes = -3;
                                                        strCause = "Unknown menu '" + xtrXmlReader.Value + "' on line " + xtrXmlReader.LineNumber;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                intRes = -2;
                                                strCause = "No page defined on line " + xtrXmlReader.LineNumber;
                                            }
                                            break;
                                        default:
                                            intRes = -2;
                                            strCause = "Unknown attribute '" + xtrXmlReader.Name + "' on line " + xtrXmlReader.LineNumber;
                                            break;
                                    }
                                }
                                #endregion
                                break;
                            case "control":
                                // Controls belong to the most recent open page element; outside
                                // one they give -2.
                                if (pCurPage != null)
                                {
                                    blnEmptyElement = xtrXmlReader.IsEmptyElement;

                                    vControl = new clsVisual();

                                    #region Read attributes of control
                                    while (xtrXmlReader.MoveToNextAttribute())
                                    {
                                        switch (xtrXmlReader.Name.ToLower())
                                        {
                                            case "name":
                                                vControl.Name = xtrXmlReader.Value;
                                                break;
                                            case "text":
                                                vControl.Description = xtrXmlReader.Value;
                                                break;
                                            case "command":
                                                vControl.Command = xtrXmlReader.Value;
                                                break;
                                            case "type":
                                                switch (xtrXmlReader.Value.ToLower())
                                                {
                                                    case "numeric":
                                                        vControl.Type = eControlTypes.NumericTextBox;
                                                        break;
                                                    case "textbox":
                                                        vControl.Type = eControlTypes.TextBox;
                                                        break;
                                                    case "checkbox":
                                                        vControl.Type = eControlTypes.CheckBox;
                                                        break;
                                                    case "combobox":
                                                        vControl.Type = eControlTypes.ComboBox;
                                                        break;
                                                    case "seperator":
                                                        vControl.Type = eControlTypes.Seperator;
                                                        break;
                                                    case "header":
                                                        vControl.Type = eControlTypes.Header;
                                                        break;
                                                    case "command":
                                                        vControl.Type = eControlTypes.Command;
                                                        break;
                                                    case "numberclear":
                                                        vControl.Type = eControlTypes.NumberClear;
                                                        break;
                                                    case "comment":
                                                        vControl.Type = eControlTypes.Comment;
                                                        break;
                                                    default:
                                                        // Unknown control types are built as plain text
                                                        // boxes.
                                                        vControl.Type = eControlTypes.TextBox;
                                                        break;
                                                }
                                                break;
                                            case "bit":
                                                vControl.Bit = FastConvert.GetInt32(xtrXmlReader.Value, 0);
                                                break;
                                            case "readonly":
                                                vControl.ReadOnly = GetXMLbool(xtrXmlReader.Value) != eTriState.eOff;
                                                break;
                                            case "column":
                                                // Column and maxlength fall back to 1 and 6 through
                                                // FastConvert.
                                                vControl.Column = FastConvert.GetInt32(xtrXmlReader.Value, 1);
                                                break;
                                            case "newline":
                                                vControl.NewLine = GetXMLbool(xtrXmlReader.Value) != eTriState.eOff;
                                                break;
                                            case "maxlength":
                                                vControl.MaxLength = FastConvert.GetInt32(xtrXmlReader.Value, 6);
                                                break;
                                            case "parameter":
                                                // The named parameter must already be declared in
                                                // the file; an unknown name gives -3.
                                                if ((pPar = colParameters.Find(xtrXmlReader.Value)) != null)
                                                {
                                                    vControl.Parameter = pPar;
                                                }
                                                else
                                                {
                                                    intRes = -3;
                                                    strCause = "Unknown parameter '" + xtrXmlReader.Value + "' on line " + xtrXmlReader.LineNumber;
                                                }
                                                break;
                                        }
                                    }
                                    #endregion
                                    // The control is added even when some of its attributes
                                    // failed.
                                    pCurPage.List.Add(vControl);
                                }
                                else
                                {
                                    intRes = -2;
                                    strCause = "No page defined on line " + xtrXmlReader.LineNumber;
                                }
                                break;
                            #endregion
                            default:
                                break;
                        }
                        break;
                    #endregion
                    case XmlNodeType.EndElement:
                        switch (xtrXmlReader.Name.ToLower())
                        {
                            // Closing tags end the scope opened by the matching start element, so
                            // later items don't attach to it; closing the parameters element also
                            // sorts the collection.
                            case "parameter":
                                pPar = null;
                                break;
                            case "page":
                                pCurPage = null;
                                break;
                            case "parameters":
                                colParameters.SortParameters();
                                break;
                            case "namedlist":
                                lstNamedList = null;
                                break;
                        }
                        break;
                    case XmlNodeType.Text:
                        break;
                }
            }
            // Sorting again keeps the collection sorted even when loading stopped before the
            // parameters end element.
            if (xtrXmlReader != null) xtrXmlReader.Close();
            colParameters.SortParameters();
            return intRes;
        }

        /// <summary>
        /// Gets language text in specified key
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public string GetLanguageText(string strKey)
        {
            // A missing key yields "?" followed by the key, and a stored null yields the key
            // followed by "?", so missing translations show up on screen: a missing "file" text
            // makes the menu read ?file.
            string strLang = "?";
            try
            {
                strLang = colLanguage[strKey];
            }
            catch
            {
                strLang = "?" + strKey;
            }
            if (strLang == null)
                strLang = strKey + "?";
            return strLang;
        }
        /// <summary>
        /// Apply loaded language file to controls
        /// </summary>
        public void ApplyLanguageToForm()
        {
            #region mnuMain
            // Sets the fixed menu and toolbar texts from the loaded table. Page menu entries are
            // named in LoadAndApplyLanguage instead, and DoConnectDisconnect overwrites
            // tbbConnect's tooltip on each change of connection.
            mnuFile.Text = GetLanguageText("file");
            mnuOpen.Text = GetLanguageText("open");
            mnuSave.Text = GetLanguageText("save");
            mnuSaveAs.Text = GetLanguageText("saveas");
            mnuConnect.Text = GetLanguageText("connect");
            mnuTerminal.Text = GetLanguageText("terminal");
            mnuPreferences.Text = GetLanguageText("preferences");
            mnuExit.Text = GetLanguageText("exit");
            mnuAbout.Text = GetLanguageText("about");
            mnuBasic.Text = GetLanguageText("mnubasic");
            mnuAdvanced.Text = GetLanguageText("mnuadvanced");

            //Basic Menu Items
            mnuInitialise.Text = GetLanguageText("initialise");
            mnuUpdateFirmware.Text = GetLanguageText("updatefirmware");
            mnuServiceMode.Text = GetLanguageText("servicemode");
            #endregion
            #region tbToolBar
            tbbConnect.ToolTipText = GetLanguageText("connect");
            tbbPorter.ToolTipText = GetLanguageText("porter");
            tbbService.ToolTipText = GetLanguageText("servicemode");
            #endregion
        }
        private void mnuExit_Click(object sender, EventArgs e)
        {
            // Closing runs frmGUI_Closing, which disconnects and saves the preferences.
            this.Close();
        }

        #region Connect Disconnect

        /// <summary>
        /// Opens or closes spSerial and makes the connect button, the menu check and the firmware
        /// and initialise items match. Opening only prepares the port; timTimer_Tick sends the
        /// first requests once it sees the port open while ssSettingState is still eDisconnected.
        /// Every failure to open is reported through a language text, except an IOException during
        /// eTryConnect.
        /// </summary>
        public void DoConnectDisconnect(teConnectDisconnect eConRequest)
        {
            // Disconnects when asked directly or when toggling an open port. The state is changed
            // to eDisconnecting first, which has no case in the tick handler, so no polling
            // happens while the port closes.
            if (eConRequest == teConnectDisconnect.eDisconnect || spSerial.IsOpen && eConRequest == teConnectDisconnect.eToggle)
            {
                //disconnect
                ssSettingState = teSettingState.eDisconnecting;
                // Logs out before closing: the logged-in flag is cleared, Logout is sent, and
                // after a 100 ms pause whatever has arrived is read and dropped.
                if (spSerial.IsOpen)
                {
                    try
                    {
                        this.LoginSettings.blnLoggedIn = false;
                        spSerial.WriteLine("Logout");
                        System.Threading.Thread.Sleep(COMMUNICATION_TIMEOUT);
						// Mono's ReadExisting waits for data when none is there, so it is only called when some is.
						if (spSerial.BytesToRead > 0) spSerial.ReadExisting();
                        spSerial.Close();
                        System.Threading.Thread.Sleep(10);
                        spSerial.DiscardInBuffer();
                        spSerial.DiscardOutBuffer();
                    }
                    catch { }
                }
                // Errors while closing are ignored; the screen is set to disconnected either way.
                this.tbbConnect.ImageIndex = 1;
                this.tbbConnect.ToolTipText = GetLanguageText("connect");
                this.mnuConnect.Checked = false;
                ssSettingState = teSettingState.eDisconnected;
                mnuUpdateFirmware.Enabled = false;
                mnuInitialise.Enabled = false;
            }
            else
            {
                //Connect
                if (eConRequest == teConnectDisconnect.eConnect || eConRequest == teConnectDisconnect.eTryConnect || (!spSerial.IsOpen && eConRequest == teConnectDisconnect.eToggle))
                {
                    // With no port chosen yet, the preferences dialog opens instead of a connect
                    // attempt.
                    if (Preferences.strPort != "")
                    {
                        spSerial.PortName = Preferences.strPort;
                        try
                        {
                            spSerial.Open();
                            // RTS and DTR are raised once the port is open.
                            spSerial.RtsEnable = true;
                            spSerial.DtrEnable = true;
                            this.tbbConnect.ToolTipText = GetLanguageText("disconnect");
                            this.tbbConnect.ImageIndex = 0;
                            this.mnuConnect.Checked = true;
                            mnuUpdateFirmware.Enabled = true;
                            mnuInitialise.Enabled = true;
                        }
                        catch (System.InvalidOperationException)
                        {
                            MessageBox.Show(string.Format(GetLanguageText("comportopen"), spSerial.PortName), GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        catch (System.ArgumentException)
                        {
                            MessageBox.Show(string.Format(GetLanguageText("cominvalidport"), spSerial.PortName), GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        catch (System.IO.IOException)
                        {
                            // Only eTryConnect stays silent on this error.
                            if (eConRequest != teConnectDisconnect.eTryConnect)
                            {
                                string strMsg;
                                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                                    strMsg = string.Format(GetLanguageText("comunableopence"), spSerial.PortName);
                                else
                                    strMsg = string.Format(GetLanguageText("comunableopen32"), spSerial.PortName);
                                MessageBox.Show(strMsg, GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                        catch (System.UnauthorizedAccessException)
                        {
                            MessageBox.Show(string.Format(GetLanguageText("comunauthorized"), spSerial.PortName), GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(string.Format(GetLanguageText("comunknownerr"), spSerial.PortName), GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        this.mnuPreferences_Click(mnuPreferences, new EventArgs());
                    }
                }
            }
        }

        private void tbToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Buttons are told apart by the Tag strings set in InitializeComponent; Connect is
            // compared with case, the other two without.
            if (((string)e.Button.Tag).Equals("Connect"))
            {
                DoConnectDisconnect(teConnectDisconnect.eToggle);
            }
            if (((string)e.Button.Tag).Equals("Porter", StringComparison.OrdinalIgnoreCase))
            {
                // Writes TriggerPorter = 1 directly, without a read-back query.
                SendSerial("TriggerPorter = 1\r\n");
            }
            if (((string)e.Button.Tag).Equals("Service", StringComparison.OrdinalIgnoreCase))
            {
                mnuServiceMode_Click(e.Button, new EventArgs());
            }
        }
        private void RepaintToolBar()
        {
            // Marks an area 16 pixels per button wide and 16 high, converted to screen position,
            // for repainting after icon or button changes.
            Rectangle toolrect = Rectangle.FromLTRB(0, 0, 16 * this.tbToolBar.Buttons.Count, 16);
            Rectangle screenrect = this.tbToolBar.RectangleToScreen(toolrect);
            this.Invalidate(screenrect);
        }

        private void mnuConnect_Click(object sender, EventArgs e)
        {
            // The toolbar button is disabled while connecting or disconnecting, which can block
            // for a while, and enabled again afterwards.
            tbbConnect.Enabled = false;
            DoConnectDisconnect(teConnectDisconnect.eToggle);
            tbbConnect.Enabled = true;
            RepaintToolBar();
        }
        #endregion
        public void ShowFirstPage()
        {
            // After LoadAndApplyLanguage the first Basic menu item is the first Basic page. With
            // no such page it is the separator; ShowPage finds no page by that text and leaves no
            // page selected.
            this.ShowPage(mnuBasic.MenuItems[0], new EventArgs());
        }
        private void frmGUI_Load(object sender, EventArgs e)
        {
            #region Set icon
            // The icon is assigned twice; the later assignment, from the project resources, is the
            // one that stays.
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGUI));
            #region Set main applications
            Icon = (System.Drawing.Icon)(resources.GetObject("icoMain"));
            Icon = global::MDC4_GUI.Properties.Resources.icoMain;
            #endregion
            #endregion
            ShowFirstPage();
        }

        #region Data processing
        private void HidePage()
        {
            // Empties the page panel before another panel takes its place: the page's menu check
            // is cleared, each clsVisual is unlinked from its control so ProcessResults no longer
            // writes to it, the controls are disposed, and the page parameter list is cleared.
            pnlPage.Visible = false;
            if (mpCurrentPage != null)
            {
                mpCurrentPage.MenuControl.Checked = false;
            }
            if (mpCurrentPage != null)
            {
                foreach (clsVisual vControl in mpCurrentPage.List)
                {
                    vControl.Control = null;
                }
            }
            foreach (Control C in new ArrayList(pnlPage.Controls))
            {
                C.Dispose();
            }
            colPageParameters.Clear();
            pnlPage.Controls.Clear();
            mpCurrentPage = null;
        }
        /// <summary>
        /// Builds the controls of the page whose name equals the clicked menu item's text, top to
        /// bottom in the page's list order, with positions and sizes from Dimensions. Each input
        /// control carries its clsVisual in Tag and is stored back in clsVisual.Control, and its
        /// parameter joins colPageParameters so eReadSingle polls it often. The timer is off and
        /// gfUpdating true while building, so neither ticks nor change handlers act on half-built
        /// controls.
        /// </summary>
        private void ShowPage(object Sender, EventArgs e)
        {
            int intTop = Dimensions.StartTop;
            int intTemp = 0;
            Label lblUnit = null;
            Label lblLabel = null;
            TextBox txtTextBox = null;
            NumericTextBox numBox = null;
            Button btnButton = null;
            int intExtraHeight = 0;
            clsParameter parTab;
            Cursor.Current = Cursors.WaitCursor;
            timTimer.Enabled = false;
            gfUpdating = true;
            pnlTerminal.Visible = false;
            pnlTerminal.Enabled = false;
            mnuTerminal.Checked = false;
            pnlUpdateFirmware.Visible = false;
            pnlUpdateFirmware.Enabled = false;
            pnlPage.Visible = false;
            // The page fills the client area below the title panel; intExtraHeight is always 0
            // here.
            pnlPage.Size = new Size(ClientSize.Width, ClientSize.Height - pnlTitle.Height - pnlTitle.Top - intExtraHeight);
            pnlPage.Location = new Point(0, pnlTitle.Height + pnlTitle.Top);
            // With the counter at 0, the next poll in eReadSingle asks for a general parameter
            // first.
            miRequestPageParam = 0;
            if (mpCurrentPage != null)
            {
                mpCurrentPage.MenuControl.Checked = false;
                foreach (clsVisual vOldControl in mpCurrentPage.List)
                {
                    vOldControl.Control = null;
                }
            }
            colPageParameters.Clear();
            // ServiceMode is put in the page list on every page, so the service icon set in
            // ProcessResults follows it closely.
            parTab = colParameters.Find("ServiceMode");
            if (parTab != null)
            {
                colPageParameters.AddOrSet(parTab);
            }
            // The old controls are disposed by hand, because clearing the collection only detaches
            // them.
            foreach (Control C in new ArrayList(pnlPage.Controls))
            {
                C.Dispose();
            }
            pnlPage.Controls.Clear();

            clsPage pCurPage;

            // Menu texts are the page names set in LoadAndApplyLanguage, so the page is found by
            // its display name.
            pCurPage = colPages.Find(((MenuItem)Sender).Text);
            if (pCurPage != null)
            {
                mpCurrentPage = pCurPage;
                mpCurrentPage.MenuControl.Checked = true;
                lblTitle.Text = pCurPage.Name;

                foreach (clsVisual vCon in pCurPage.List)
                {
                    switch (vCon.Type)
                    {
                        #region Header
                        // Headers and comments are plain labels across the panel width less a
                        // margin and the scroll bar metric; pnlPage_Paint draws the header's rule
                        // line at the matching height.
                        case eControlTypes.Header:
                            {
                                Label lblHeader = new Label();
                                lblHeader.Font = mfBold;
                                lblHeader.Text = vCon.Description;
                                lblHeader.Size = new Size(pnlPage.ClientSize.Width - 6 - gintScrollSize, Dimensions.HeaderHeight);
                                lblHeader.Location = new Point(Dimensions.HeaderLeft, intTop + Dimensions.HeaderTop);
                                lblHeader.Name = vCon.Name;
                                pnlPage.Controls.Add(lblHeader);
                                intTop += Dimensions.HeaderVSpace;
                                vCon.Control = lblHeader;
                                break;
                            }
                        #endregion
                        #region Comment
                        case eControlTypes.Comment:
                            {
                                Label lblHeader = new Label();
                                lblHeader.Font = mfComment;
								lblHeader.ForeColor = Color.DarkGray;
                                lblHeader.Text = vCon.Description;
                                lblHeader.Size = new Size(pnlPage.ClientSize.Width - 6 - gintScrollSize, Dimensions.CommentHeight);
                                lblHeader.Location = new Point(Dimensions.HeaderLeft, intTop + Dimensions.HeaderTop);
                                lblHeader.Name = vCon.Name;
                                pnlPage.Controls.Add(lblHeader);
                                intTop += Dimensions.CommentVSpace;
                                vCon.Control = lblHeader;
                                break;
                            }
                        #endregion
                        #region Seperator
                        // Separators create no control; they only add vertical space, and
                        // pnlPage_Paint draws their line.
                        case eControlTypes.Seperator:
                            {
                                intTop += Dimensions.SeperatorVSpace;
                                break;
                            }
                        #endregion
                        #region NumericTextBox
                        // When the parameter has units, the box narrows to BoxUnitWidth and a unit
                        // label sits to its right at UnitsLeft.
                        case eControlTypes.NumericTextBox:
                            {
                                numBox = new NumericTextBox();
                                if (vCon.Parameter.Units == "")
                                {
                                    numBox.Size = new Size(Dimensions.BoxNoUnitWidth, Dimensions.BoxHeight);
                                }
                                else
                                {
                                    numBox.Size = new Size(Dimensions.BoxUnitWidth, Dimensions.BoxHeight);
                                    lblUnit = new Label();
                                    lblUnit.Size = new Size(Dimensions.UnitsWidth, Dimensions.LabelHeight);
                                    lblUnit.Location = new Point(Dimensions.UnitsLeft, intTop + Dimensions.LabelTop);
                                    lblUnit.Text = vCon.Parameter.Units;
                                    pnlPage.Controls.Add(lblUnit);
                                }
                                numBox.Location = new Point(Dimensions.BoxLeft, intTop);
                                numBox.Tag = vCon;
                                // The box is read-only when either the parameter or the control
                                // says so, but the change handlers are attached whenever the
                                // parameter itself is writable.
                                numBox.ReadOnly = vCon.Parameter.ReadOnly || vCon.ReadOnly;
                                numBox.Name = vCon.Name;
                                numBox.MaxLength = vCon.MaxLength;
                                numBox.TabIndex = intTemp; intTemp++;
                                numBox.Text = vCon.Parameter.Present();
                                pnlPage.Controls.Add(numBox);
                                if (!vCon.Parameter.ReadOnly)
                                {
                                    numBox.TextChanged += new EventHandler(TextBox_TextChanged);
                                    numBox.Validating += new CancelEventHandler(TextBox_Validation);
                                }
                                lblLabel = new Label();
                                lblLabel.Size = new Size(Dimensions.BoxLeft, Dimensions.LabelHeight);
                                lblLabel.Location = new Point(0, intTop + Dimensions.LabelTop);
                                lblLabel.Text = vCon.Description;
                                pnlPage.Controls.Add(lblLabel);
                                intTop += Dimensions.BoxVSpace;
                                colPageParameters.AddOrSet(vCon.Parameter);
                                vCon.Control = numBox;
                                break;
                            }
                        #endregion
                        #region NumberClear
                        // A read-only number with a button labelled 0 overlapping its right edge
                        // by one scaled pixel; the button sends the control's Command through
                        // Button_Click. On Windows CE at the base scale the button is a full
                        // box-height square, elsewhere one scaled pixel shorter.
                        case eControlTypes.NumberClear:
                            {
                                numBox = new NumericTextBox();
                                numBox.Size = new Size(Dimensions.NumberClearWidth, Dimensions.BoxHeight);
                                numBox.Location = new Point(Dimensions.BoxLeft, intTop);
                                numBox.Tag = vCon;
                                numBox.ReadOnly = true;
                                numBox.Name = vCon.Name;
                                numBox.TabIndex = intTemp; intTemp++;
                                numBox.Text = vCon.Parameter.Present();
                                pnlPage.Controls.Add(numBox);
                                lblLabel = new Label();
                                lblLabel.Size = new Size(Dimensions.BoxLeft, Dimensions.LabelHeight);
                                lblLabel.Location = new Point(0, intTop + Dimensions.LabelTop);
                                lblLabel.Text = vCon.Description;
                                pnlPage.Controls.Add(lblLabel);
                                btnButton = new Button();
                                btnButton.Text = "0";
                                if (Environment.OSVersion.Platform == PlatformID.WinCE && Dimensions.ScaleDPI(1) == 1)
                                {
                                    btnButton.Size = new Size(Dimensions.BoxHeight, Dimensions.BoxHeight);
                                }
                                else
                                {
                                    btnButton.Size = new Size(Dimensions.BoxHeight, Dimensions.BoxHeight - Dimensions.ScaleDPI(1));
                                }
                                btnButton.Location = new Point(numBox.Left + numBox.Width - Dimensions.ScaleDPI(1), intTop);
                                btnButton.Tag = vCon;
                                btnButton.Name = "Clear" + vCon.Name;
                                btnButton.TabIndex = intTemp; intTemp++;
                                btnButton.Click += new System.EventHandler(Button_Click);
                                pnlPage.Controls.Add(btnButton);
                                colPageParameters.AddOrSet(vCon.Parameter);
                                intTop += Dimensions.BoxVSpace;
                                vCon.Control = numBox;
                                break;
                            }
                        #endregion
                        #region Command
                        case eControlTypes.Command:
                            {
                                btnButton = new Button();
                                // Column picks width and left edge: columns 1 and 3 start at
                                // Button1Left, column 2 at BoxLeft, and other values keep the
                                // default button size and place. Without NewLine the next control
                                // starts on the same row, so buttons can sit side by side.
                                switch (vCon.Column)
                                {
                                    case 1:
                                        btnButton.Size = new Size(Dimensions.Button1Width, Dimensions.ButtonHeight);
                                        btnButton.Location = new Point(Dimensions.Button1Left, intTop);
                                        break;
                                    case 2:
                                        btnButton.Size = new Size(Dimensions.Button2Width, Dimensions.ButtonHeight);
                                        btnButton.Location = new Point(Dimensions.BoxLeft, intTop);
                                        break;
                                    case 3:
                                        btnButton.Size = new Size(Dimensions.Button3Width, Dimensions.ButtonHeight);
                                        btnButton.Location = new Point(Dimensions.Button1Left, intTop);
                                        break;
                                }
                                btnButton.Tag = vCon;
                                btnButton.Name = vCon.Name;
                                btnButton.TabIndex = intTemp; intTemp++;
                                btnButton.Text = vCon.Description;
                                btnButton.Click += new System.EventHandler(Button_Click);
                                pnlPage.Controls.Add(btnButton);
                                if (vCon.NewLine)
                                    intTop += Dimensions.ButtonVSpace;
                                vCon.Control = btnButton;
                                break;
                            }
                        #endregion
                        #region TextBox
                        case eControlTypes.TextBox:
                            {
                                txtTextBox = new TextBox();
                                if (vCon.Parameter.Units == "")
                                {
                                    txtTextBox.Size = new Size(Dimensions.BoxNoUnitWidth, Dimensions.BoxHeight);
                                }
                                else
                                {
                                    txtTextBox.Size = new Size(Dimensions.BoxUnitWidth, Dimensions.BoxHeight);
                                    lblUnit = new Label();
                                    lblUnit.Size = new Size(Dimensions.UnitsWidth, Dimensions.LabelHeight);
                                    lblUnit.Location = new Point(Dimensions.UnitsLeft, intTop + Dimensions.LabelTop);
                                    lblUnit.Text = vCon.Parameter.Units;
                                    pnlPage.Controls.Add(lblUnit);
                                }
                                txtTextBox.Location = new Point(Dimensions.BoxLeft, intTop);
                                txtTextBox.Tag = vCon;
                                txtTextBox.ReadOnly = vCon.Parameter.ReadOnly || vCon.ReadOnly;
                                txtTextBox.Name = vCon.Name;
                                txtTextBox.MaxLength = vCon.MaxLength;
                                txtTextBox.TabIndex = intTemp; intTemp++;
                                // Read-only list parameters show the text of the matching list
                                // entry instead of the number.
                                if (vCon.Parameter.Type == eParameterTypes.List && vCon.Parameter.ReadOnly)
                                {
                                    txtTextBox.Text = vCon.Parameter.ListText;
                                }
                                else
                                {
                                    txtTextBox.Text = vCon.Parameter.Present();
                                }
                                pnlPage.Controls.Add(txtTextBox);
                                if (!vCon.Parameter.ReadOnly)
                                {
                                    txtTextBox.Validating += new CancelEventHandler(TextBox_Validation);
                                    txtTextBox.TextChanged += new EventHandler(TextBox_TextChanged);
                                }
                                lblLabel = new Label();
                                lblLabel.Size = new Size(Dimensions.BoxLeft, Dimensions.LabelHeight);
                                lblLabel.Location = new Point(0, intTop + Dimensions.LabelTop);
                                lblLabel.Text = vCon.Description;
                                pnlPage.Controls.Add(lblLabel);
                                intTop += Dimensions.BoxVSpace;
                                colPageParameters.AddOrSet(vCon.Parameter);
                                vCon.Control = txtTextBox;
                                break;
                            }
                        #endregion
                        #region Combobox
                        case eControlTypes.ComboBox:
                            {
                                // The combo shows each clsComboItem's Description and returns its
                                // Value. It binds to a copy of the parameter's item list under its
                                // own BindingContext, so its current position is not shared with
                                // other bound controls.
                                ComboBox cmbComboBox = new ComboBox();
                                cmbComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                lblLabel = new Label();
                                if (vCon.Column == 3)
                                {
                                    cmbComboBox.Size = new Size(Dimensions.ComboLargeWidth, Dimensions.ComboHeight);
                                    cmbComboBox.Location = new Point(Dimensions.HeaderLeft, intTop + Dimensions.ComboLargeTop);
                                    lblLabel.Size = new Size(Dimensions.BoxLeft, Dimensions.LabelHeight);
                                    lblLabel.Location = new Point(0, intTop + Dimensions.LabelTop);
                                }
                                else
                                {
                                    cmbComboBox.Size = new Size(Dimensions.BoxNoUnitWidth, Dimensions.ComboHeight);
                                    cmbComboBox.Location = new Point(Dimensions.BoxLeft, intTop);
                                    lblLabel.Size = new Size(Dimensions.BoxLeft, Dimensions.LabelHeight);
                                    lblLabel.Location = new Point(0, intTop + Dimensions.LabelTop);
                                }
                                cmbComboBox.Name = vCon.Name;
                                cmbComboBox.TabIndex = intTemp; intTemp++;
                                cmbComboBox.Tag = vCon;
                                cmbComboBox.BindingContext = new BindingContext();
                                cmbComboBox.DisplayMember = "Description";
                                cmbComboBox.ValueMember = "Value";
                                cmbComboBox.DataSource = (ArrayList)(vCon.Parameter.ComboItems.Clone());
                                pnlPage.Controls.Add(cmbComboBox);
                                // The selection is cleared first and then set to the item whose
                                // Value equals the parameter's Number; with no match the box stays
                                // empty.
                                cmbComboBox.SelectedValue = "";
                                cmbComboBox.SelectedIndex = -1;
                                foreach (clsComboItem c in vCon.Parameter.ComboItems)
                                {
                                    if (c.Value == vCon.Parameter.Number)
                                    {
                                        cmbComboBox.SelectedItem = c;
                                    }
                                }
                                // EscapeRoute gets its own handler, which asks before clearing and
                                // never sends 0.
                                if (vCon.Parameter.Name.Equals("EscapeRoute", StringComparison.OrdinalIgnoreCase))
                                {
                                    cmbComboBox.SelectedValueChanged += new EventHandler(this.EscapeRoute_SelectedIndexChanged);
                                }
                                else
                                {
                                    cmbComboBox.SelectedIndexChanged += new EventHandler(this.ComboBox_SelectedIndexChanged);
                                }
                                lblLabel.Text = vCon.Description;
                                pnlPage.Controls.Add(lblLabel);
                                if (vCon.Column == 3)
                                {
                                    intTop += Dimensions.ComboLargeVSpace;
                                }
                                else
                                {
                                    intTop += Dimensions.ComboVSpace;
                                }
                                colPageParameters.AddOrSet(vCon.Parameter);
                                vCon.Control = cmbComboBox;
                                break;
                            }
                        #endregion
                        #region Checkbox
                        case eControlTypes.CheckBox:
                            {
                                // Column sets the layout: 1 a box with its text up to BoxLeft, 2 a
                                // box starting at BoxLeft, 4 a bare square, 5 a box starting at
                                // Check5Left, anything else the full header width. Only columns 2,
                                // 3 and 5 move down afterwards, so boxes in columns 1 and 4 share
                                // their row with the next control.
                                CheckBox TelvilinCheckBox = new CheckBox();
                                if (vCon.Column == 1)
                                {
                                    TelvilinCheckBox.Size = new Size(Dimensions.BoxLeft - Dimensions.HeaderLeft, Dimensions.CheckHeight);
                                }
                                else if (vCon.Column == 2)
                                {
                                    TelvilinCheckBox.Size = new Size(Dimensions.BoxNoUnitWidth, Dimensions.CheckHeight);
                                }
                                else if (vCon.Column == 4)
                                {
                                    TelvilinCheckBox.Size = new Size(Dimensions.CheckHeight, Dimensions.CheckHeight);
                                }
                                else if (vCon.Column == 5)
                                {
                                    TelvilinCheckBox.Size = new Size(Dimensions.HeaderWidth - Dimensions.Check5Left, Dimensions.CheckHeight);
                                }
                                else
                                {
                                    TelvilinCheckBox.Size = new Size(Dimensions.HeaderWidth, Dimensions.CheckHeight);
                                }
                                if (vCon.Column == 2)
                                {
                                    TelvilinCheckBox.Location = new Point(Dimensions.BoxLeft, intTop);
                                }
                                else if (vCon.Column == 4)
                                {
                                    TelvilinCheckBox.Location = new Point(Dimensions.HeaderLeft, intTop);
                                }
                                else if (vCon.Column == 5)
                                {
                                    TelvilinCheckBox.Location = new Point(Dimensions.Check5Left, intTop);
                                }
                                else
                                {
                                    TelvilinCheckBox.Location = new Point(Dimensions.HeaderLeft, intTop);
                                }
                                TelvilinCheckBox.Text = vCon.Description;
                                TelvilinCheckBox.Tag = vCon;
                                TelvilinCheckBox.TabIndex = intTemp;
                                intTemp++;
                                TelvilinCheckBox.Name = vCon.Name;
                                // A Boolean parameter maps to the box directly, a Numeric one
                                // through a single bit: with Number 6 and Bit 1, 6 AND 2 is not 0,
                                // so the box is checked.
                                if (vCon.Parameter.Type == eParameterTypes.Boolean)
                                {
                                    if (vCon.Parameter.BoolValue)
                                    {
                                        TelvilinCheckBox.Checked = true;
                                    }
                                }
                                else if (vCon.Parameter.Type == eParameterTypes.Numeric)
                                {
                                    if ((vCon.Parameter.Number & (1L << vCon.Bit)) != 0)
                                    {
                                        TelvilinCheckBox.Checked = true;
                                    }
                                }
                                pnlPage.Controls.Add(TelvilinCheckBox);
                                if (vCon.Column == 2 || vCon.Column == 3 || vCon.Column == 5)
                                    intTop += Dimensions.CheckVSpace;
                                // Read-only boxes get AutoCheck off so clicks don't toggle them;
                                // writable ones send changes through CheckBox_CheckStateChanged.
                                if (!vCon.Parameter.ReadOnly && !vCon.ReadOnly)
                                {
                                    TelvilinCheckBox.CheckStateChanged += new EventHandler(CheckBox_CheckStateChanged);
                                }
                                else
                                {
                                    TelvilinCheckBox.AutoCheck = false;
                                }
                                colPageParameters.AddOrSet(vCon.Parameter);
                                vCon.Control = TelvilinCheckBox;
                                break;
                            }
                        #endregion
                        default:
                            {
                                break;
                            }
                    }
                }
                pnlPage.Visible = true;
            }
            else
            {
                // An unknown page name leaves the panel hidden and no page selected.
                mpCurrentPage = null;
            }
            pnlPage.Invalidate();
            gfUpdating = false;
            timTimer.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        private void ShowTerminalPanel(object sender, EventArgs e)
        {
            // Swaps the page panel for the terminal: HidePage tears the page down, and the
            // terminal panel is enabled and mnuTerminal checked. ProcessLines echoes received
            // lines while the menu is checked, and eReadSingle stops polling while the panel is
            // enabled.
            int intExtraHeight = 0;
            this.HidePage();
            pnlTerminal.Enabled = true;
            pnlTerminal.Size = new Size(ClientSize.Width, ClientSize.Height - pnlTitle.Height - pnlTitle.Top - intExtraHeight);
            pnlTerminal.Location = new Point(0, pnlTitle.Height + pnlTitle.Top);
            pnlTerminal.Visible = true;
            mnuTerminal.Checked = true;
            lblTitle.Text = GetLanguageText("terminal");
            // Calling the resize handler sizes the text area and puts focus in the command box.
            pnlTerminal_Resize(pnlTerminal, new EventArgs());
        }
        private void ShowFirmwareLoadPanel()
        {
            // Shows the file-loading panel in place of the page while a firmware file is read.
            int intExtraHeight = 0;
            this.HidePage();
            pnlUpdateFirmware.Enabled = true;
            pnlUpdateFirmware.Size = new Size(ClientSize.Width, ClientSize.Height - pnlTitle.Height - pnlTitle.Top - intExtraHeight);
            pnlUpdateFirmware.Location = new Point(0, pnlTitle.Height + pnlTitle.Top);
            pnlUpdateFirmware.Visible = true;
            lblTitle.Text = GetLanguageText("updatefirmware");
        }
        #endregion
        #region Exit, Disconnect (Stop pollThread)
        private void frmGUI_Closing(object sender, CancelEventArgs e)
        {
            // Shuts down in order: the collector thread is woken with mblnQuit set, the port is
            // disconnected, the timer stopped and the state parked at ePaused, preferences saved,
            // dialogs and timer freed, and then the code waits for mblnQuited. cntr limits the
            // wait to 200 rounds of 10 ms, about 2 seconds, signalling the thread each round.
            uint cntr = 200;
            thrGarbageCollector.Priority = ThreadPriority.Normal;
            mblnQuit = true;
            whGCThread.Set(); 
            Thread.Sleep(10);
            DoConnectDisconnect(teConnectDisconnect.eDisconnect);
            timTimer.Enabled = false;
            ssSettingState = teSettingState.ePaused;
            Preferences.Save();
            ofdOpenDialog.Dispose();
            sfdSaveDialog.Dispose();
            timTimer.Dispose();
            Thread.Sleep(10);
            while (!mblnQuited && cntr>0)
            {
                whGCThread.Set();
                cntr--;
                Thread.Sleep(10);
            }
        }
        #endregion
        private void mnuPreferences_Click(object sender, EventArgs e)
        {
            frmPreferences frmPreferences = new frmPreferences(this);
            frmPreferences.ShowDialog();
        }
        /// <summary>
        /// Runs on the serial port's event thread, not the UI thread. During a firmware update the
        /// bytes stay in the port for the update dialog; otherwise all waiting text is appended to
        /// csCommands for ProcessLines.
        /// </summary>
        private void spSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string strResult;

            if (ssSettingState != teSettingState.eFirmwareUpdate)
            {
                if (spSerial.BytesToRead > 0)
                {
                    strResult = spSerial.ReadExisting();
                    csCommands.AddBuffer(strResult);
                }
            }
        }
        /// <summary>
        /// Interprets one received line. Lines starting with ERROR are turned into a code and a
        /// language message, and ACCESSLEVEL lines confirm a login. Any line of the form name =
        /// value other than an OK: reply updates or creates the matching parameter and refreshes
        /// all of its controls that aren't being edited. OK: SHOWPARAMETERS and OK: SHOWVALUES
        /// switch how later name = value lines are flagged, and OK: SAVE shows a confirmation.
        /// </summary>
        protected void ProcessResults(string strLine)
        {
            string strValue = "";
            string strPar = "";
            string strSet = "";
            int eqpos;
            clsParameter paramCurrent;
            long intValue = 0;
			ulong ulResult = 0;
            bool blnShowErrorText = true;
            bool blExists = false;
            clsComboItem cmbTemp;
            //process buffer;
            if (strLine.StartsWith("ERROR ", StringComparison.OrdinalIgnoreCase))
            {
                string strErrorTxt = "";
                string strLineComplete = "";
                // The code is the hex text from two characters after the opening parenthesis up to
                // the closing one, and strCode is the text after the colon and one more character.
                // For a line such as ERROR (0x8101): Speed ..., the parentheses at 6 and 13 give
                // four digits from position 9, 8101, and strPar becomes SPEED.
                string strCode = strLine.Substring(strLine.IndexOf(':') + 2);
                ulResult = FastConvert.GetHexNumber(ref strLine, strLine.IndexOf('(') + 3, (uint)(strLine.IndexOf(')') - strLine.IndexOf('(') - 3));
                strPar = strCode.Substring(0, strCode.IndexOf(' ')).ToUpper();
                paramCurrent = colParameters.Find(strPar);
                if (paramCurrent != null)
                {
                    strPar = paramCurrent.Name; // lower/upper case naam goed zetten. Niet wezenlijk dus mag mis gaan.
                }
                // Codes are taken relative to 0x8100, so 0x8101 is offset 1 and gives the
                // out-of-range text. Offset 8 is never shown, and offset 12 marks the user as
                // logged out without a message box.
                switch (ulResult - 0x8100)
                {
                    #region Errors from controller
                    case 0: strErrorTxt = GetLanguageText("generalerror"); break;
                    case 1: strErrorTxt = GetLanguageText("erroroutofrange"); break;
                    case 2: strErrorTxt = GetLanguageText("internalerror"); break;
                    case 3: strErrorTxt = GetLanguageText("errorparreadonly"); break;
                    case 4: strErrorTxt = GetLanguageText("invalidvalue"); break;
                    case 5: strErrorTxt = GetLanguageText("saverror"); break;
                    case 6: strErrorTxt = GetLanguageText("assignmenterror"); break;
                    case 7: strErrorTxt = GetLanguageText("safetyasserror"); break;
                    case 8: strErrorTxt = GetLanguageText("unknowncommand"); blnShowErrorText = false; break;
                    case 9: strErrorTxt = GetLanguageText("oldfirmwareem"); break;
                    case 10: strErrorTxt = GetLanguageText("servicemodereq"); break;
                    case 11: strErrorTxt = GetLanguageText("oldfirmwareps"); break;
                    case 12: strErrorTxt = "Access denied"; this.LoginSettings.blnLoggedIn = false; blnShowErrorText = false; break;
                    case 0x30: strErrorTxt = GetLanguageText("i2tdrivelimited"); break;
                    case 0x31: strErrorTxt = GetLanguageText("notindigitalmode"); break;
                    default: strErrorTxt = GetLanguageText("unknownerror"); break;
                    #endregion
                }
                // Code 0x8107 is shown on its own: for EscapeRoute as a fixed warning, for other
                // parameters with the description of the parameter's first control, or with its
                // name when it has no controls.
                if (strCode.StartsWith("EscapeRoute ", StringComparison.OrdinalIgnoreCase) && ulResult == 0x8107)
                {
                    MessageBox.Show(GetLanguageText("escapesetupwarn"), GetLanguageText("escaperoute"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                else if (ulResult == 0x8107)
                {
                    if (paramCurrent != null && paramCurrent.Controls.Count >= 1)
                    {
                        strSet = ((clsVisual)paramCurrent.Controls[0]).Description;
                    }
                    if (strSet.Equals(""))
                    {
                        strSet = strPar;
                    }
                    MessageBox.Show(strErrorTxt + " (" + strSet + ")", GetLanguageText("escaperoute"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                else if (ulResult == 0x8104 && strCode.StartsWith("LOGIN", StringComparison.OrdinalIgnoreCase))
                {
                    // Code 0x8104 in reply to a LOGIN command is reported as a wrong password, and
                    // the request ends so that LOGIN is not sent again.
                    this.LoginSettings.blnLoginRequest = false;
                    try
                    {
                        strLineComplete = String.Format("Invalid Password");
                    }
                    catch
                    {
                        strLineComplete = "GUI internal error in processing error message of controller ('?errormessage')";
                    }
                    MessageBox.Show(strLineComplete, GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                }
                else if (blnShowErrorText)
                {
                    // The errormessage text is a format string taking the code in hex, the message
                    // and the original text; a format that doesn't fit falls back to a fixed
                    // message.
                    try
                    {
                        strLineComplete = String.Format(GetLanguageText("errormessage"), ulResult.ToString("X"), strErrorTxt, strCode);
                    }
                    catch
                    {
                        strLineComplete = "GUI internal error in processing error message of controller ('?errormessage')";
                    }
                    MessageBox.Show(strLineComplete, GetLanguageText("error"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                }
            }
            else if (strLine.StartsWith("ACCESSLEVEL", StringComparison.OrdinalIgnoreCase))
            {
                // Login counts as done only when the reported level equals the one asked for; an
                // unparsable value becomes Int64.MaxValue and doesn't match.
                eqpos = strLine.IndexOf('=');
                if (eqpos > 0) strValue = strLine.Substring(eqpos + 1).Trim();
                if (strValue != "")
                {
                    intValue = FastConvert.GetInt64(strValue, Int64.MaxValue);
                    if (intValue == this.LoginSettings.i16LoginLevel)
                    {
                        this.LoginSettings.blnLoggedIn = true;
                        this.LoginSettings.blnLoginRequest = false;
                    }
                }
            }
            // Any line of more than three characters that is not an OK: reply and starts with a
            // letter or an underscore is tried as name = value; both parts are trimmed and must be
            // non-empty.
            if (!strLine.StartsWith("OK:", StringComparison.OrdinalIgnoreCase) && (strLine.Length > 3))
            {
                if ((strLine.ToUpper()[0] >= 'A' && strLine.ToUpper()[0] <= 'Z') || strLine.ToUpper()[0] == '_')
                {
                    eqpos = strLine.IndexOf('=');
                    if (eqpos > 0)
                    {
                        strPar = strLine.Substring(0, eqpos).Trim();
                        strValue = strLine.Substring(eqpos + 1).Trim();
                    }
                    if (strPar != "" && strValue != "")
                    {
                        paramCurrent = colParameters.Find(strPar);
                        // Names not yet known are added on the fly, as String when the value
                        // starts with a double quote and Numeric otherwise, and the collection is
                        // sorted again.
                        if (paramCurrent == null)
                        {
                            eParameterTypes eParamType = eParameterTypes.Numeric;
                            //Create new parameter on the fly
                            if (strValue[0] == '"')
                            {
                                eParamType = eParameterTypes.String;
                            }
                            paramCurrent = colParameters.Add(strPar, eParamType, strValue);
                            colParameters.SortParameters();
                        }
                        // IsParameter follows meParameterState; single queries leave it as it is.
                        if (meParameterState == teParameterState.eGetParameters)
                        {
                            paramCurrent.IsParameter = true;
                        }
                        else if (meParameterState == teParameterState.eGetValue)
                        {
                            paramCurrent.IsParameter = false;
                        }
                        //To understand DIL switches etc
                        switch (strPar)
                        {
                            // The switch compares names with case, so these conversions only apply
                            // to names sent in upper case. Lock voltages of 0xFFFF and 0xFFFE are
                            // shown as Gnd and the float text, software versions go through
                            // frmFirmwareUpdate.GetVersionText, and ServiceMode sets the toolbar
                            // icon and menu check: 0 off, 1 or more on, unparsable left unchanged.
                            case "LOCKMAINVOLTAGE":
                            case "LOCKAUXVOLTAGE":
                                intValue = FastConvert.GetInt64(strValue, 0);
                                if (intValue == 0xFFFF)
                                {
                                    strValue = "Gnd";
                                }
                                else if (intValue == 0xFFFE)
                                {
                                    strValue = GetLanguageText("float");
                                }
                                break;
                            case "SOFTWAREVERSIONEM":
                                intValue = FastConvert.GetInt64(strValue, 0);
                                strValue = frmFirmwareUpdate.GetVersionText((UInt32)intValue);
                                break;
                            case "SOFTWAREVERSIONPS":
                                intValue = FastConvert.GetInt64(strValue, 0);
                                strValue = frmFirmwareUpdate.GetVersionText((UInt32)intValue);
                                break;
                            case "SERVICEMODE":
                                intValue = FastConvert.GetInt64(strValue, -1);
                                if (intValue == 0)
                                {
                                    tbbService.ImageIndex = 2;
                                    mnuServiceMode.Checked = false;
                                }
                                else if (intValue >= 1)
                                {
                                    tbbService.ImageIndex = 3;
                                    mnuServiceMode.Checked = true;
                                }
                                RepaintToolBar();
                                break;
                            default:
                                break;
                        }
                        // The value is stored first and then pushed into every linked control;
                        // gfUpdating is set meanwhile so the controls' change handlers don't send
                        // it back.
                        paramCurrent.Read(strValue);
                        gfUpdating = true;
                        if (paramCurrent.Controls != null)
                        {
                            foreach (clsVisual vControl in paramCurrent.Controls)
                            {
                                // Controls with Dirty set hold an edit not yet validated and are
                                // left alone, as are controls that are no longer on screen.
                                if (vControl.Control != null && vControl.Dirty == false)
                                {
                                    switch (vControl.Type)
                                    {
                                        case eControlTypes.NumericTextBox:
                                        case eControlTypes.NumberClear:
                                            ((NumericTextBox)(vControl.Control)).Text = paramCurrent.Present();
                                            break;
                                        case eControlTypes.TextBox:
                                            if (vControl.Parameter.Type == eParameterTypes.List && (vControl.ReadOnly || vControl.Parameter.ReadOnly))
                                            {
                                                ((TextBox)(vControl.Control)).Text = vControl.Parameter.ListText;
                                            }
                                            else
                                            {
                                                ((TextBox)(vControl.Control)).Text = paramCurrent.Present();
                                            }
                                            break;
                                        case eControlTypes.ComboBox:
                                            // An open drop-down list is skipped, so a choice in
                                            // progress isn't overwritten.
                                            if (Win32.GetDroppedDown(((ComboBox)(vControl.Control))) != 0)
                                                continue;
                                            blExists = false;
                                            foreach (clsComboItem temp in vControl.Parameter.ComboItems)
                                            {
                                                if (temp.Value == paramCurrent.Number)
                                                {
                                                    if (((ComboBox)(vControl.Control)).SelectedItem != temp)
                                                    {
                                                        ((ComboBox)(vControl.Control)).SelectedItem = temp;
                                                    }
                                                    blExists = true;
                                                }
                                            }
                                            // A value missing from the list is added to the
                                            // parameter's items as "# " plus the number, for
                                            // example "# 7", and assigned as the selected item.
                                            if (!blExists)
                                            {
                                                cmbTemp = new clsComboItem("# " + paramCurrent.Number.ToString(), paramCurrent.Number);
                                                vControl.Parameter.ComboItems.Add(cmbTemp);
                                                ((ComboBox)(vControl.Control)).SelectedItem = cmbTemp;
                                            }
                                            break;
                                        case eControlTypes.CheckBox:
                                            if (vControl.Parameter.Type == eParameterTypes.Boolean)
                                            {
                                                ((CheckBox)(vControl.Control)).Checked = vControl.Parameter.BoolValue;
                                            }
                                            else if (vControl.Parameter.Type == eParameterTypes.Numeric)
                                            {
                                                ((CheckBox)(vControl.Control)).Checked = (vControl.Parameter.Number & (1L << vControl.Bit)) != 0;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        gfUpdating = false;
                    }
                }
            }
            // These replies mark the start of a listing; the tick handler sends ShowParameters or
            // ShowValues and waits for the blank line at its end.
            if (strLine.StartsWith("OK: SHOWPARAMETERS", StringComparison.OrdinalIgnoreCase))
            {
                meParameterState = teParameterState.eGetParameters;
            }
            else if (strLine.StartsWith("OK: SHOWVALUES", StringComparison.OrdinalIgnoreCase))
            {
                meParameterState = teParameterState.eGetValue;
            }
            else if (strLine.Equals("OK: SAVE", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(GetLanguageText("storedsuccess"));
            }
        }
        /// <summary>
        /// Drives all routine serial traffic from the UI timer. Each tick counts mintCommTimeOut
        /// down and then, unless an earlier tick is still busy, runs the step for ssSettingState:
        /// connecting, an optional download of a loaded settings file, reading all parameters and
        /// values, then polling single parameters without end. The reading states fall back to
        /// ShowParameters when no line has arrived for COMMUNICATION_TIMEOUT ticks.
        /// </summary>
        private void timTimer_Tick(object sender, EventArgs e)
        {
            clsParameter parAutoSaveTest = null;
            clsParameter parEscapeRouteTest = null;
            clsParameter parAccessLevel = null;
            clsParameter parService = null;
            clsParameter parTab = null;
            long intCount = 5;
            // Mono never raises SerialPort.DataReceived (mono/mono#14118), so the tick reads the
            // port itself.
            if (spSerial.IsOpen) spSerial_DataReceived(spSerial, null);
            if (mintCommTimeOut > 0)
            {
                mintCommTimeOut--;
            }
            if (!mbTimerBusy)
            {
                mbTimerBusy = true;
                switch (ssSettingState)
                {
                    #region Disconnected
                    case teSettingState.eDisconnected:
                        // Once the port is found open, 20 ticks pass before the first request;
                        // while it is closed the delay stays at 20.
                        if (spSerial.IsOpen)
                        {
                            if (lngCommDelay == 0)
                            {
                                if (mblnParameterSetLoaded)
                                {
                                    // With a settings file loaded the user chooses: Yes starts the
                                    // download at eClearEscapeRoute, No skips it and reads the
                                    // controller as usual, Cancel disconnects.
                                    ssSettingState = teSettingState.ePaused;
                                    DialogResult dr = MessageBox.Show(GetLanguageText("downloadsettings"), GetLanguageText("download"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                    if (dr == DialogResult.Cancel)
                                    {
                                        DoConnectDisconnect(teConnectDisconnect.eDisconnect);
                                    }
                                    else if (dr == DialogResult.No)
                                    {
                                        SetAutoSavePreference(Preferences.blnAutoSave);
                                        ssSettingState = teSettingState.eGettingParameters;
                                        SendSerial("ShowParameters\r\n");
                                    }
                                    else
                                    {
                                        ssSettingState = teSettingState.eClearEscapeRoute;
                                        miRequestParameter = 0;
                                    }
                                }
                                else
                                {
                                    SetAutoSavePreference(Preferences.blnAutoSave);
                                    ssSettingState = teSettingState.eGettingParameters;
                                    SendSerial("ShowParameters\r\n");
                                }
                                mintCommTimeOut = COMMUNICATION_TIMEOUT;
                            }
                            else
                            {
                                lngCommDelay--;
                            }
                        }
                        else
                        {
                            lngCommDelay = 20;
                        }
                        break;
                    #endregion
                    // Prepares the controller for a download: AutoSave off and ServiceMode on, and
                    // when the file contains EscapeRoute, the controller's value is replaced by
                    // the fixed value 0x4E6F4552, which the EscapeRoute handler also writes in
                    // place of 0.
                    case teSettingState.eClearEscapeRoute:
                        {
                            SetParameter("AutoSave", "0");
                            SetParameter("ServiceMode", "1");
                            clsParameter pEsc = mcolLoadedParameter.Find("EscapeRoute");
                            if (pEsc != null)
                            {
                                SetParameter("EscapeRoute", (0x4E6F4552).ToString());
                            }
                            ssSettingState = teSettingState.eDownloading;
                            break;
                        }
                    // Download sequence, one step per tick, kept in iDownloadState. Steps 0 to 4
                    // check the error list and make sure access level, AutoSave and ServiceMode
                    // took effect; 10 to 13 clear EscapeRoute when the access level is 9 or more;
                    // 21 sends the loaded values; 30 to 32 restore EscapeRoute, set
                    // ConfigurationName and send Save; 33 moves on to eSetEscapeRoute. A closed
                    // port jumps to 110, which only the default branch handles: after its message
                    // the download ends disconnected, and the loaded set waits for the next connect.
                    case teSettingState.eDownloading:
                        #region Write to board 1
                        if (!spSerial.IsOpen)
                            iDownloadState = 110;
                        switch (iDownloadState)
                        {
                            // ErrorList1 as last read decides: 0x004C and 0x005E stop the download
                            // with a message, anything else goes on.
                            case 0:
                                blnSetEscapeFailed = false;
                                // Check error list for memory errors
                                clsParameter pEL1 = colParameters.Find("ErrorList1");
                                int iErrorsFound = 0;
                                if (pEL1 != null)
                                {
                                    iErrorsFound = (int)pEL1.Number;
                                }
                                switch (iErrorsFound)
                                {
                                    case (int)eDoorErrors.MemoryError:  // Memory error found
                                        iDownloadState = 111;
                                        break;
                                    case (int)eDoorErrors.UntestedUnit:  // Untested Unit
                                        iDownloadState = 112;
                                        break;
                                    default:
                                        iDownloadState++;
                                        SetParameter("AutoSave", "0");
                                        break;
                                }
                                break;
                            case 1:
                                SendSerial("AccessLevel\r\n");
                                iRetry = 0;
                                DownloadTimer.StartTimer(300);
                                iDownloadState++;
                                break;
                            // After the timer expires, AccessLevel is asked again, up to 10 times,
                            // while it reads 1 or less. After 10 tries the sequence goes back to
                            // step 1, which starts counting anew.
                            case 2:
                                if (DownloadTimer.IsTimeOut && iRetry < 10)
                                {
                                    parAccessLevel = colParameters.Find("AccessLevel");
                                    if (parAccessLevel.Number <= (int)eAccessLevel.ReadOnly)
                                    {
                                        iRetry++;
                                        SendSerial("AccessLevel\r\n");
                                        DownloadTimer.StartTimer(300);
                                    }
                                    else
                                    {
                                        SetParameter("AutoSave", "0");
                                        iRetry = 0;
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                        iDownloadState++;
                                    }
                                }
                                else if (iRetry >= 10)
                                {
                                    iDownloadState = 1;
                                }
                                break;
                            // Repeats AutoSave = 0 until the read-back shows 0, with the same
                            // limit of 10 tries and restart at step 1.
                            case 3:
                                if (DownloadTimer.IsTimeOut && iRetry < 10)
                                {
                                    parAutoSaveTest = colParameters.Find("AutoSave");
                                    if (parAutoSaveTest.Number == 0)
                                    {
                                        SetParameter("ServiceMode", "1");
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                        iDownloadState++;
                                    }
                                    else
                                    {
                                        SetParameter("AutoSave", "0");
                                        iRetry++;
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                    }
                                }
                                else if (iRetry >= 10)
                                {
                                    iDownloadState = 1;
                                }
                                break;
                            // Once ServiceMode reads 1, an access level of 9 or more goes through
                            // the EscapeRoute steps from 10, and lower levels go straight to
                            // sending at 20.
                            case 4:
                                if (DownloadTimer.IsTimeOut && iRetry < 10)
                                {
                                    parService = colParameters.Find("ServiceMode");
                                    if (parService.Number == 1)
                                    {
                                        parAccessLevel = colParameters.Find("AccessLevel");
                                        if (parAccessLevel.Number >= (int)eAccessLevel.ServiceRandom)
                                        {
                                            iDownloadState = 10;
                                        }
                                        else
                                        {
                                            iDownloadState = 20;
                                        }
                                    }
                                    else
                                    {
                                        SetParameter("ServiceMode", "1");
                                        iRetry++;
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                    }
                                }
                                else if (iRetry >= 10)
                                {
                                    iDownloadState = 1;
                                }
                                break;
                            // The current EscapeRoute is kept in iEscapeRoute for step 30; a value
                            // of 1 goes on to step 12 without asking again.
                            case 10:
                                parEscapeRouteTest = colParameters.Find("EscapeRoute");
                                iEscapeRoute = parEscapeRouteTest.Number;
                                if (parEscapeRouteTest.Number == 1)
                                {
                                    iDownloadState = 12;
                                }
                                else
                                {
                                    SendSerial("EscapeRoute\r\n");
                                    iRetry = 0;
                                    DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                    iDownloadState++;
                                }
                                break;
                            // While the timer runs, iRetry counts ticks; after 10 the fixed value
                            // is written again and counting restarts. After a timeout the step
                            // ends once EscapeRoute reads 0, otherwise the value is written again.
                            case 11:
                                if (DownloadTimer.IsTimeOut)
                                {
                                    parEscapeRouteTest = colParameters.Find("EscapeRoute");
                                    if (parEscapeRouteTest.Number == 0)
                                    {
                                        iDownloadState++;
                                    }
                                    else
                                    {
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                        SetParameter("EscapeRoute", (0x4E6F4552).ToString());
                                    }
                                }
                                else if (iRetry < 10)
                                {
                                    iRetry++;
                                }
                                else
                                {
                                    SetParameter("EscapeRoute", (0x4E6F4552).ToString());
                                    DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                    iRetry = 0;
                                }
                                break;
                            case 12:
                                SetParameter("EscapeRoute", (0x4E6F4552).ToString());
                                DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                iRetry = 0;
                                iDownloadState++;
                                break;
                            // Waits for a read-back of 0 after the timer; after 10 more ticks
                            // without it, step 12 writes the value again.
                            case 13:
                                parEscapeRouteTest = colParameters.Find("EscapeRoute");
                                if (DownloadTimer.IsTimeOut && parEscapeRouteTest.Number == 0)
                                {
                                    iDownloadState = 20;
                                }
                                else if (iRetry < 10)
                                {
                                    iRetry++;
                                }
                                else
                                {
                                    iDownloadState = 12;
                                }
                                break;
                            // One idle tick between the EscapeRoute steps and sending.
                            case 20:
                                iDownloadState++;
                                break;
                            // Sends at most one loaded entry per tick, and only while fewer than
                            // 10 bytes wait to be written, so replies are processed between sends.
                            // EscapeRoute, AutoSave, InvertMotor and ProductionTest are never sent
                            // from the file here; EscapeRoute follows later. With 120 entries this
                            // step lasts at least 120 ticks.
                            case 21:
                                intCount = 1;
                                while (miRequestParameter < mcolLoadedParameter.Count && intCount > 0)
                                {
                                    intCount--;
                                    if (spSerial.BytesToWrite < 10)
                                    {
                                        parTab = mcolLoadedParameter[miRequestParameter];
                                        if (!parTab.Name.Equals("EscapeRoute", StringComparison.OrdinalIgnoreCase) &&
                                            !parTab.Name.Equals("AutoSave", StringComparison.OrdinalIgnoreCase) &&
                                            !parTab.Name.Equals("InvertMotor", StringComparison.OrdinalIgnoreCase) &&
                                            !parTab.Name.Equals("ProductionTest", StringComparison.OrdinalIgnoreCase))
                                        {
                                            SetParameter(parTab.Name, parTab.SendValue());
                                        }
                                        miRequestParameter++;
                                    }
                                }
                                ProcessLines();
                                if (miRequestParameter >= mcolLoadedParameter.Count)
                                {
                                    iDownloadState = 30;
                                }
                                break;
                            // Restores the EscapeRoute read at step 10 and asks for it back.
                            case 30:
                                SetParameter("EscapeRoute", iEscapeRoute.ToString());
                                SendSerial("EscapeRoute\r\n");
                                iRetry = 0;
                                DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                iDownloadState++;
                                break;
                            // When the read-back matches, the file name becomes the controller's
                            // ConfigurationName: the name of the file last picked in the open
                            // dialog, without its last four characters and cut to 16. "Machine A
                            // settings.scs" gives "Machine A settin". After 10 mismatches
                            // blnSetEscapeFailed is set and the step moves on.
                            case 31:
                                if (DownloadTimer.IsTimeOut && iRetry < 10)
                                {
                                    parTab = colParameters.Find("EscapeRoute");
                                    if (parTab.Number == iEscapeRoute)
                                    {
                                        string strConfig = System.IO.Path.GetFileName(ofdOpenDialog.FileName);
                                        strConfig = strConfig.Substring(0, strConfig.Length - 4);
                                        SendSerial(string.Format("ConfigurationName = \"{0}\"\r\n", strConfig.Substring(0, Math.Min(16, strConfig.Length))));
                                        DownloadTimer.StartTimer(500);
                                        iDownloadState++;
                                    }
                                    else
                                    {
                                        iRetry++;
                                        SetParameter("EscapeRoute", iEscapeRoute.ToString());
                                        SendSerial("EscapeRoute\r\n");
                                        DownloadTimer.StartTimer(COMMUNICATION_TIMEOUT);
                                    }
                                }
                                else if (iRetry >= 10)
                                {
                                    blnSetEscapeFailed = true;
                                    iDownloadState++;
                                }
                                break;
                            // Once the wait of 500 has passed, the controller is told to Save;
                            // with the autosave preference on, AutoSave is switched back on; the
                            // step advances either way.
                            case 32:
                                if (DownloadTimer.IsTimeOut)
                                {
                                    SendSerial("Save\r\n");
                                    if (Preferences.blnAutoSave)
                                    {
                                        SetParameter("AutoSave", "1");
                                    }
                                    iDownloadState++;
                                }
                                break;
                            case 33:
                                iDownloadState = 0;
                                ssSettingState = teSettingState.eSetEscapeRoute;
                                break;
                            // Memory and untested-unit errors skip all sending and go to the end
                            // step.
                            case 111:
                                MessageBox.Show("Memory Error, fix this error first before downloading settings!", "Memory Error", MessageBoxButtons.OK);
                                iDownloadState = 33;
                                break;
                            case 112:
                                MessageBox.Show("Untested Unit, fix this error first before downloading settings!", "Untested Unit Error", MessageBoxButtons.OK);
                                iDownloadState = 33;
                                break;
                            default:
                                MessageBox.Show("Internal software error", "Software error", MessageBoxButtons.OK);
                                iDownloadState = 0;
                                DoConnectDisconnect(teConnectDisconnect.eDisconnect);
                                break;
                        }
                        // Replies are processed on every tick of the download, whatever the step.
                        ProcessLines();
                        #endregion
                        break;
                    // Finishes a download: writes the file's EscapeRoute when it is not 0,
                    // compares the loaded entries with colParameters through VerifyLoaded, drops
                    // the loaded set, turns AutoSave back on when preferred, and restarts reading
                    // with ShowParameters.
                    case teSettingState.eSetEscapeRoute:
                        #region Escape Route
                        parEscapeRouteTest = mcolLoadedParameter.Find("EscapeRoute");
                        if (parEscapeRouteTest != null && parEscapeRouteTest.Number != 0)
                        {
                            SetParameter(parEscapeRouteTest.Name, parEscapeRouteTest.SendValue());
                        }
                        if (mcolLoadedParameter != null)
                        {
                            // The read-back of what was just written is taken in before comparing.
                            System.Threading.Thread.Sleep(COMMUNICATION_TIMEOUT);
                            if (spSerial.IsOpen) spSerial_DataReceived(spSerial, null);
                            while (ProcessLines() != eLineProcessResult.NoLine) { }
                            VerifyLoaded(mcolLoadedParameter, colParameters);
                            mcolLoadedParameter.Clear();
                            mcolLoadedParameter = null;
                            mblnParameterSetLoaded = false;
                        }
                        if (Preferences.blnAutoSave)
                        {
                            SetParameter("AutoSave", "1");
                        }
                        mintCommTimeOut = COMMUNICATION_TIMEOUT;
                        SendSerial("ShowParameters\r\n");
                        ssSettingState = teSettingState.eGettingParameters;
                        meParameterState = teParameterState.eGetIndividual;
                        break;
                    #endregion
                    #region Getting Parameters
                    // Without a login, a pending login request sends LOGIN with the level and the
                    // quoted password on every tick, until an ACCESSLEVEL reply with that level
                    // clears the request. When logged in, a blank line ends the parameter list and
                    // ShowValues is sent, and a timeout sends ShowParameters again.
                    case teSettingState.eGettingParameters:
                        if (LoginSettings.blnLoggedIn)
                        {
                            if (ProcessLines() == eLineProcessResult.EmptyLine)
                            {
                                meParameterState = teParameterState.eGetIndividual;
                                mintCommTimeOut = COMMUNICATION_TIMEOUT;
                                // *** Getting parameters completed ***
                                //Check AutoSave preference
                                ssSettingState = teSettingState.eCheckAutoSave;
                                // *** Start getting values ***
                                meParameterState = teParameterState.eGetIndividual;
                                SendSerial("ShowValues\r\n");
                            }
                            if (mintCommTimeOut == 0)
                            {
                                meParameterState = teParameterState.eGetIndividual;
                                SendSerial("ShowParameters\r\n");
                                mintCommTimeOut = COMMUNICATION_TIMEOUT;
                            }
                        }
                        else
                        {
                            if (LoginSettings.blnLoginRequest)
                            {
                                // *** Login ***
                                SendSerial("LOGIN " + LoginSettings.i16LoginLevel.ToString() + ", \"" + LoginSettings.strPassword + "\"\r\n");
                                ProcessLines();
                            }
                            else
                            {
                                //Process Comand and waits for response
                                ProcessLines();
                            }
                        }
                        break;
                    #endregion
                    #region Check AutoSave
                    // Turns AutoSave on when the controller reports it off and the preference asks
                    // for it.
                    case teSettingState.eCheckAutoSave:
                        parAutoSaveTest = colParameters.Find("AutoSave");
                        if (parAutoSaveTest != null && parAutoSaveTest.Number == 0 && Preferences.blnAutoSave)
                        {
                            SetParameter("AutoSave", "1");
                        }
                        ssSettingState = teSettingState.eGettingValue;
                        break;
                    #endregion
                    #region Getting Value
                    // A blank line ends the value listing and starts single polling from the first
                    // parameter.
                    case teSettingState.eGettingValue:
                        if (ProcessLines() == eLineProcessResult.EmptyLine)
                        {
                            ssSettingState = teSettingState.eReadSingle;
                            miRequestPageParam = 0;
                            miRequestParameter = 0;
                        }
                        if (mintCommTimeOut == 0)
                        {
                            ssSettingState = teSettingState.eGettingParameters;
                            meParameterState = teParameterState.eGetIndividual;
                            SendSerial("ShowParameters\r\n");
                            mintCommTimeOut = COMMUNICATION_TIMEOUT;
                        }
                        break;
                    #endregion
                    #region Update boards
                    // Polls one parameter every second tick while the terminal is closed. After
                    // each entry of colParameters, taken round robin, every page parameter is
                    // asked once, from the last to the first: with three page parameters the order
                    // is general 0, page 2, page 1, page 0, general 1, and so on. Queries wait
                    // while 10 or more bytes are queued for writing, and replies are processed
                    // either way.
                    case teSettingState.eReadSingle:
                        if (miDelayCounter > 0)
                        {
                            miDelayCounter--;
                        }
                        if (!pnlTerminal.Enabled && miDelayCounter == 0)
                        {
                            parTab = null;
                            if (spSerial.IsOpen && spSerial.BytesToWrite < 10)
                            {
                                if (miRequestPageParam == 0)
                                {
                                    parTab = colParameters[miRequestParameter];
                                    miRequestParameter++;
                                    if (miRequestParameter >= colParameters.Count)
                                    {
                                        miRequestParameter = 0;
                                    }
                                    miRequestPageParam = colPageParameters.Count;
                                }
                                else
                                {
                                    miRequestPageParam--;
                                    // Clamps the index when the page list has shrunk since the
                                    // count was taken.
                                    if (miRequestPageParam >= colPageParameters.Count)
                                    {
                                        miRequestPageParam = colPageParameters.Count - 1;
                                    }
                                    if (miRequestPageParam >= 0)
                                    {
                                        parTab = colPageParameters[miRequestPageParam];
                                    }
                                }
                                if (parTab != null)
                                {
                                    meParameterState = teParameterState.eGetIndividual;
                                    SendSerial(parTab.Name + "\r\n");
                                }
                            }
                            ProcessLines();
                            miDelayCounter = 2;
                            if (mintCommTimeOut == 0)
                            {
                                ssSettingState = teSettingState.eGettingParameters;
                                meParameterState = teParameterState.eGetIndividual;
                                SendSerial("ShowParameters\r\n");
                                mintCommTimeOut = COMMUNICATION_TIMEOUT;
                            }
                        }
                        else
                        {
                            ProcessLines();
                        }
                        break;
                    #endregion
                }
                mbTimerBusy = false;
            }
        }
        
        /// <summary>
        /// Compares each loaded entry flagged as parameter with the entry of the same name in
        /// colParamRead by Number only, collects missing names and differences in
        /// strParametersFailed, and then shows either the success text or that list. For Speed
        /// loaded as 500 but read as 450, the line is "Speed - should be 500 but is 450".
        /// </summary>
        private void VerifyLoaded(clsParameterCollection colParamLoaded, clsParameterCollection colParamRead)
        {
            bool blnVerifyOk = true;
            clsParameter parTest = new clsParameter();
            strParametersFailed = "Parameters that failed:" + System.Environment.NewLine;
            foreach (clsParameter parTab in colParamLoaded)
            {
                if (parTab.IsParameter)
                {
                    parTest = colParamRead.Find(parTab.Name);

                    if (parTest == null)
                    {
                        blnVerifyOk = false;
                        strParametersFailed = strParametersFailed + parTab.Name + " Not Found" + System.Environment.NewLine;
                    }
                    else
                    {
                        if (parTab.Number != parTest.Number)
                        {
                            blnVerifyOk = false;
                            strParametersFailed = strParametersFailed + String.Format("{0} - should be {1} but is {2}\r\n", parTab.Name, parTab.Number.ToString(), parTest.Number.ToString());
                        }
                    }
                }
            }
            if (blnVerifyOk) {
                MessageBox.Show(GetLanguageText("downloadsettingsok"), GetLanguageText("downloadsettingssucces"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            } else {
                MessageBox.Show(strParametersFailed, GetLanguageText("downloadsettingsfailed"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Takes up to 10 complete lines from csCommands per call and hands each non-empty one to
        /// ProcessResults, resetting mintCommTimeOut. It stops early at NoLine or EmptyLine and
        /// returns the kind of the last line taken, which the states use to find the end of a
        /// listing. While the terminal is shown, every line taken, blank ones included, is also
        /// appended to txtTerminal.
        /// </summary>
        private eLineProcessResult ProcessLines()
        {
            string strLine;
            eLineProcessResult blnResult = eLineProcessResult.Processed;
            int cnt = 10;
            while (blnResult == eLineProcessResult.Processed && cnt > 0)
            {
                strLine = csCommands.GetLine();
                if (strLine == null)
                {
                    blnResult = eLineProcessResult.NoLine;
                }
                else if (strLine == "")
                {
                    blnResult = eLineProcessResult.EmptyLine;
                }
                else
                {
                    mintCommTimeOut = COMMUNICATION_TIMEOUT;
                    ProcessResults(strLine);
                    blnResult = eLineProcessResult.Processed;
                }
                cnt--;
                if (strLine != null && this.mnuTerminal.Checked)
                {
                    string strTerminal = txtTerminal.Text;
                    txtTerminal.SuspendLayout();
                    strTerminal = strTerminal + strLine + "\r\n";
                    // The terminal keeps only its tail: past 4096 characters the last 4000 are
                    // kept, so 4100 characters shrink to 4000 by dropping the first 100.
                    if (strTerminal.Length > 4096)
                    {
                        strTerminal = strTerminal.Remove(0, strTerminal.Length - 4000);
                    }
                    txtTerminal.Text = strTerminal;
                    // It scrolls to the end only while the user isn't in the text box.
                    if (!txtTerminal.Focused)
                    {
                        Win32.ScrollToBottom(txtTerminal);
                    }
                    txtTerminal.ResumeLayout(true);
                }
            }
            return blnResult;
        }

        #region resize events
        /// <summary>
        /// Stretches the terminal text to the panel, leaving 6 pixels of width and 3 at the bottom,
        /// and puts focus in the command box.
        /// </summary>
        private void pnlTerminal_Resize(object sender, EventArgs e)
        {
            if (pnlTerminal.Visible)
            {
                #region terminal
                txtTerminal.Size = new Size(pnlTerminal.Width - 6, pnlTerminal.Height - 3 - txtTerminal.Top);
                #endregion

                txtCommand.Focus();
            }
        }
        /// <summary>
        /// Draws a one-pixel dark blue line along the bottom edge of the title panel.
        /// </summary>
        private void pnlTitle_Paint(object sender, PaintEventArgs e)
        {
            Pen dBluePen;
            dBluePen = new Pen(Color.DarkBlue, 1F);
            e.Graphics.DrawLine(dBluePen, 0, pnlTitle.Height - 1, pnlTitle.Width, pnlTitle.Height - 1);
            dBluePen.Dispose();
            base.OnPaint(e);
        }
        /// <summary>
        /// Reads the DPI and the scroll metric again, rescales Dimensions to the new width and
        /// keeps the help icon 17 pixels from the right edge. Every visible panel not docked at the
        /// top is then sized to fill the client area under the title, and scrolled when its focused
        /// control lies above or below the visible part.
        /// </summary>
        private void frmGUI_Resize(object sender, EventArgs e)
        {
            int intExtraHeight = 0;
            int intUpos = 0;
            int intLpos = 0;
            miDPI = Win32.GetDeviceCaps(Win32.GetDC(System.IntPtr.Zero), Win32.LOGPIXELSY);
            gintScrollSize = Win32.GetSystemMetrics(Win32.SM_CXVSCROLL);
            Dimensions.Rescale(miDPI, ClientSize.Width);
            this.picHelp.Location = new System.Drawing.Point(ClientSize.Width - 17, picHelp.Top);
            Panel pnlTemp;
            if (pnlTerminal.Visible)
            {
                pnlTemp = pnlTerminal;
            }
            else
            {
                pnlTemp = pnlPage;
            }
            foreach (Control TelvilinControl in this.Controls)
            {
                if ((TelvilinControl is Panel) && (TelvilinControl.Dock != DockStyle.Top) && TelvilinControl.Visible)
                {
                    pnlTemp = (Panel)TelvilinControl;
                    pnlTemp.Size = new Size(ClientSize.Width, ClientSize.Height - pnlTitle.Height - pnlTitle.Top - intExtraHeight);
                    foreach (Control C in pnlTemp.Controls)
                    {
                        if (C.Focused)
                        {
                            intUpos = C.Top;
                            intLpos = C.Top + C.Height;
                        }
                    }
                    if (intUpos < 0)
                    {
                        pnlTemp.AutoScrollPosition = new Point(pnlTemp.AutoScrollPosition.X, -intUpos + pnlTemp.AutoScrollPosition.Y);
                    }
                    else if (pnlTemp.Height < intLpos)
                    {
                        pnlTemp.AutoScrollPosition = new Point(pnlTemp.AutoScrollPosition.X, intLpos - pnlTemp.Height + pnlTemp.AutoScrollPosition.Y);
                    }
                }
            }
        }
        #endregion
        #region GUI Event procedures
        /// <summary>
        /// Sends an edited box's value when focus leaves it. Only boxes marked Dirty by
        /// TextBox_TextChanged are handled, and only a changed value is sent: numeric, boolean and
        /// list text goes through FastConvert.GetInt64, and a result of Int64.MaxValue is not sent,
        /// while strings are sent in double quotes. Typing 250 into a Speed box showing 200 sends
        /// Speed = 250 and a Speed query. Dirty is then cleared, so later replies may update the
        /// box again.
        /// </summary>
        private void TextBox_Validation(object sender, CancelEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            clsParameter pPar = null;
            long valuenew = 0;

            if (gfUpdating == false && sender is TextBox && txtBox.Tag is clsVisual && ((clsVisual)(txtBox.Tag)).Dirty == true)
            {
                pPar = ((clsVisual)(txtBox.Tag)).Parameter;
                switch (pPar.Type)
                {
                    case eParameterTypes.Numeric:
                    case eParameterTypes.Boolean:
                    case eParameterTypes.List:
                        valuenew = FastConvert.GetInt64(txtBox.Text, Int64.MaxValue);
                        if (valuenew != Int64.MaxValue && valuenew != pPar.Number)
                        {
                            SetParameter(pPar.Name, valuenew.ToString());
                        }
                        break;
                    case eParameterTypes.String:
                        if (txtBox.Text != pPar.Present())
                        {
                            SetParameter(pPar.Name, "\"" + txtBox.Text + "\"");
                        }
                        break;
                }
                ((clsVisual)(txtBox.Tag)).Dirty = false;
            }
        }
        /// <summary>
        /// Marks the box's clsVisual as edited, which keeps ProcessResults from overwriting it
        /// until validation; ignored while the program itself fills the box.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if ((((TextBox)sender).Tag is clsVisual) && (gfUpdating == false))
            {
                ((clsVisual)(((TextBox)sender).Tag)).Dirty = true;
            }
        }
        /// <summary>
        /// Sends the chosen item's Value, or its MultiValue text when that is not empty, unless the
        /// Value already equals the parameter's Number.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbo = (ComboBox)sender;
            clsComboItem temp = (clsComboItem)(cbo.SelectedItem);
            clsVisual vTemp;
            if (!gfUpdating && cbo.Tag is clsVisual && temp != null)
            {
                vTemp = (clsVisual)cbo.Tag;
                if (vTemp.Parameter.Number != temp.Value)
                {
                    if (temp.MultiValue.Length != 0)
                    {
                        SetParameter(vTemp.Parameter.Name, temp.MultiValue);
                    }
                    else
                    {
                        SetParameter(vTemp.Parameter.Name, temp.Value.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Choosing an item with Value 0 asks first and then writes the fixed value 0x4E6F4552 in
        /// place of 0; other items are sent as they are. Declining sends nothing.
        /// </summary>
        private void EscapeRoute_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbo = (ComboBox)sender;
            clsComboItem temp = (clsComboItem)(cbo.SelectedItem);
            clsVisual vTemp;
            if (!gfUpdating && cbo.Tag is clsVisual && temp != null)
            {
                vTemp = (clsVisual)cbo.Tag;
                if (vTemp.Parameter.Number != temp.Value)
                {
                    if (temp.Value == 0)
                    {
                        if (MessageBox.Show(GetLanguageText("clearescaperoute"), vTemp.Description, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                            SetParameter(vTemp.Parameter.Name, (0x4E6F4552).ToString());
                        }
                    }
                    else
                    {
                        SetParameter(vTemp.Parameter.Name, temp.Value.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Boolean parameters are sent as 1 or 0. For numeric ones the box's bit is set or cleared
        /// in the current Number: with Number 5 and Bit 1, checking sends 7; with Bit 2, unchecking
        /// sends 1.
        /// </summary>
        private void CheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            CheckBox chkCheckBox = (CheckBox)sender;
            if (!gfUpdating && (chkCheckBox.Tag is clsVisual))
            {
                long intNum = 0;
                clsVisual vTemp = (clsVisual)chkCheckBox.Tag;
                if (vTemp.Parameter.Type == eParameterTypes.Boolean)
                {
                    intNum = (chkCheckBox.Checked == true ? 1 : 0);
                    SetParameter(vTemp.Parameter.Name, intNum.ToString());
                    return;
                }
                else
                {
                    intNum = vTemp.Parameter.Number;
                    if (chkCheckBox.Checked)
                    {
                        intNum = intNum | (1L << vTemp.Bit);
                    }
                    else
                    {
                        intNum = intNum & ~(1L << vTemp.Bit);
                    }
                    SetParameter(vTemp.Parameter.Name, intNum.ToString());
                }
            }
        }
        /// <summary>
        /// Sends the control's Command text as one line; used by Command and NumberClear buttons.
        /// </summary>
        protected void Button_Click(object sender, EventArgs e)
        {
            if (sender is Button && ((Button)sender).Tag is clsVisual)
            {
                clsVisual vTemp = (clsVisual)((Button)sender).Tag;
                SendSerial(vTemp.Command + "\r\n");
            }
        }
        #endregion
        /// <summary>
        /// Writes the assignment and a query of the same name in one go, so the controller's reply
        /// updates the parameter and its controls: SetParameter("AutoSave", "0") sends AutoSave = 0
        /// and then AutoSave, each ending in CR LF.
        /// </summary>
        private bool SetParameter(string strParameter, string strValue)
        {
            string strSend = String.Format("{0} = {1}\r\n{0}\r\n", strParameter, strValue);
            return SendSerial(strSend);
        }
        /// <summary>
        /// Returns true only when the text was written. A write timeout, 5000 ms as set in
        /// InitializeComponent, disconnects and tells the user; other write errors are ignored and
        /// give false; a closed port sends nothing.
        /// </summary>
        private bool SendSerial(string strText)
        {
            bool blnResult = false;
            if (spSerial.IsOpen)
            {
                try
                {
                    spSerial.Write(strText);
                    blnResult = true;
                }
                catch (TimeoutException)
                {
                    DoConnectDisconnect(teConnectDisconnect.eDisconnect);
                    MessageBox.Show(GetLanguageText("connectionlost"), GetLanguageText("connect"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                catch
                {
                }
            }
            return blnResult;
        }

        private void ipInputPanel_EnabledChanged(object sender, EventArgs e)
        {
            frmGUI_Resize(this, new EventArgs());
        }

        /// <summary>
        /// Sends the terminal command line as typed, ending in CR LF.
        /// </summary>
        private void cmdTransmit_Click(object sender, EventArgs e)
        {
            SendSerial(txtCommand.Text + "\r\n");
        }

        /// <summary>
        /// Enter sends the command and is marked handled, so the box doesn't take the key.
        /// </summary>
        private void txtCommand_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
            {
                cmdTransmit_Click(cmdTransmit, new EventArgs());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs a firmware update. The user may first save the settings; cancelling that question
        /// or a failed save stops here. Polling stops, a firmware file is chosen, read by
        /// GetFirmwareData and checked through its first block, and a valid file is handed with the
        /// open port to frmFirmwareUpdate, shown modally while normal reception is off. Afterwards
        /// polling resumes in eReadSingle and the first page is shown again.
        /// </summary>
        private void mnuUpdateFirmware_Click(object sender, EventArgs e)
        {
            DialogResult drFile;
            clsDataBlock[] dbData;
            clsDataBlock dData = null;
            int intIndex = 0;
            UInt32 uiBlockAddress = 0;
            UInt32 uiSbootVersion = 0;
            bool blnSaveAll = true;

            //Verify if paramter file needs to be saved
            drFile = MessageBox.Show(GetLanguageText("savesettingsupd"), GetLanguageText("savefile"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (drFile == DialogResult.Yes)
            {
                if (mstrFileOpened != null && mstrFileOpened != "")
                {
                    blnSaveAll = SaveToFile(mstrFileOpened);
                }
                else
                {
                    blnSaveAll = SaveAs();
                }
            }
            else if (drFile == DialogResult.Cancel)
            {
                blnSaveAll = false;
            }
            else
            {
                blnSaveAll = true;
            }
            if (blnSaveAll)
            {
                timTimer.Enabled = false; //stop calls to board

                //Fill and open OpenFileDialog
                ofdOpenDialog.Filter = GetLanguageText("firmwarefiles") + "|*.firm|" + GetLanguageText("allfiles") + "|*.*";
                ofdOpenDialog.FilterIndex = 1;
                ofdOpenDialog.ShowHelp = true;
                // The dialog runs on its own STA thread, and this method spins until that thread
                // stops running; ShowOpenDialog leaves the result in mdrFileResult.
                Thread thrOpen = new Thread(new ThreadStart(ShowOpenDialog));
                thrOpen.SetApartmentState(ApartmentState.STA);
                thrOpen.Start();
                do { } while (thrOpen.ThreadState == ThreadState.Running);
                if (mdrFileResult == DialogResult.OK)
                {
                    if (File.Exists(ofdOpenDialog.FileName))
                    {
                        this.ShowFirmwareLoadPanel();
                        txtFileNameWait.Text = ofdOpenDialog.FileName;
                        // DoEvents lets the panel paint before the file is read.
                        Application.DoEvents();
                        Cursor.Current = Cursors.WaitCursor;
                        uiBlockCount = 0;
                        dbData = GetFirmwareData(ofdOpenDialog.FileName);
                        Cursor.Current = Cursors.Default;
                        if (dbData != null)
                        {
                            // Finds the first filled block, the one with the lowest slot index.
                            dData = dbData[intIndex];
                            while (intIndex < dbData.Length && dData == null)
                            {
                                dData = dbData[intIndex];
                                if (dData == null)
                                    intIndex++;
                            }
                            if (dData != null && dData.Address == 0xFFFA0000 && dbData[intIndex + 1] != null)
                            {
                                // Reads two little-endian 32-bit words from that block, at byte
                                // offsets 12 and 24. Bytes 01 00 02 00 at offset 12 give
                                // 0x00020001.
                                uiSbootVersion = ((UInt32)(dbData[intIndex].Data[12 + 3])) << 24 |
                                    ((UInt32)(dbData[intIndex].Data[12 + 2])) << 16 |
                                    ((UInt32)(dbData[intIndex].Data[12 + 1])) << 8 |
                                    ((UInt32)(dbData[intIndex].Data[12 + 0]));
                                uiBlockAddress = ((UInt32)(dbData[intIndex].Data[24 + 3])) << 24 |
                                    ((UInt32)(dbData[intIndex].Data[24 + 2])) << 16 |
                                    ((UInt32)(dbData[intIndex].Data[24 + 1])) << 8 |
                                    ((UInt32)(dbData[intIndex].Data[24 + 0]));
                            }
                            // The file is accepted when the first block lies at 0xFFFA0000 and the
                            // next slot is filled, and either the word at 24 is 0 with the word at
                            // 12 below 0x40000, that is 4 times 65536, or the word at 24 lies from
                            // 0xFFFA0000 to 0xFFFEFFFF with the word at 12 at least 0x1000000.
                            if (dData != null && dData.Address == 0xFFFA0000 && dbData[intIndex + 1] != null &&
                                ((uiSbootVersion <= ((4 * 256 * 256) - 1) && uiBlockAddress == 0) ||
                                 (uiBlockAddress <= (UInt32.MaxValue - (64 * 1024)) && uiBlockAddress >= 0xFFFA0000 &&
                                  uiSbootVersion >= (((UInt32)1) << 24))
                                 )
                                )   // Distinction between beta's and released firmware, even if header addresses are out of bounds.
                            {
                                // The state eFirmwareUpdate and the removed DataReceived handler
                                // keep replies out of csCommands while the update dialog uses the
                                // port; the handler is attached again after the dialog closes.
                                fFirmware = new frmFirmwareUpdate(this, ofdOpenDialog.FileName, spSerial, dbData, uiBlockCount);
                                this.ssSettingState = teSettingState.eFirmwareUpdate;
                                spSerial.DataReceived -= new SerialDataReceivedEventHandler(spSerial_DataReceived);
                                Thread.Sleep(500);
                                fFirmware.timTimer.Enabled = true;
                                fFirmware.ShowDialog();
                                fFirmware.Dispose();
                                fFirmware = null;
                                spSerial.DataReceived += new SerialDataReceivedEventHandler(spSerial_DataReceived);
                            }
                            else
                            {
                                MessageBox.Show(GetLanguageText("invalidfirmware"), GetLanguageText("updatefirmware"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(GetLanguageText("invalidfirmware"), GetLanguageText("updatefirmware"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        // Polling goes on with single reads, without a new full listing.
                        this.ssSettingState = teSettingState.eReadSingle;
                        if (fFirmware != null)
                        {
                            fFirmware.Dispose();
                            fFirmware = null;
                        }
                        // Shows the first page in the order pages were read from the language
                        // file.
                        this.ShowPage(colPages[0].MenuControl, new EventArgs());
                    }
                    else
                    {
                        MessageBox.Show(string.Format(GetLanguageText("filedoesnotexist"), ofdOpenDialog.FileName), GetLanguageText("openfile"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                timTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Sends Initialise without a read-back query.
        /// </summary>
        private void mnuInitialise_Click(object sender, EventArgs e)
        {
            SendSerial("Initialise\r\n");
        }

        /// <summary>
        /// Toggles ServiceMode from its last read value: leaving needs confirmation, entering
        /// doesn't. Each assignment is followed by a query, whose reply sets the icon and menu
        /// check in ProcessResults. Nothing is sent when no ServiceMode parameter is known, and the
        /// toolbar button is disabled meanwhile.
        /// </summary>
        private void mnuServiceMode_Click(object sender, EventArgs e)
        {
            this.tbbService.Enabled = false;
            clsParameter pSer = this.colParameters.Find("ServiceMode");
            if (pSer != null)
            {
                if (pSer.Number != 0)
                {
                    if (MessageBox.Show(GetLanguageText("leaveservicemode"), GetLanguageText("servicemode"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        SendSerial("ServiceMode = 0\r\n");
                        SendSerial("ServiceMode\r\n");
                    }
                }
                else
                {
                    SendSerial("ServiceMode = 1\r\n");
                    SendSerial("ServiceMode\r\n");
                }
                this.RepaintToolBar();
            }
            this.tbbService.Enabled = true;
        }

        /// <summary>
        /// Draws the gray lines of headers and separators. It walks the page list again, adding per
        /// control type the vertical space ShowPage uses, and offsets each line by the panel's
        /// scroll position so it moves with the controls.
        /// </summary>
        private void pnlPage_Paint(object sender, PaintEventArgs e)
        {
            int intTop = Dimensions.StartTop;
            int intLine = 0;
            if (mpCurrentPage != null)
            {
                Pen grayPen = new Pen(Color.Gray, 1);
                foreach (clsVisual vControl in mpCurrentPage.List)
                {
                    switch (vControl.Type)
                    {
                        case eControlTypes.CheckBox:
                            if (vControl.Column == 2 || vControl.Column == 3 || vControl.Column == 5)
                                intTop += Dimensions.CheckVSpace;
                            break;
                        case eControlTypes.ComboBox:
                            if (vControl.Column == 3)
                            {
                                intTop += Dimensions.ComboLargeVSpace;
                            }
                            else
                            {
                                intTop += Dimensions.ComboVSpace;
                            }
                            break;
                        case eControlTypes.Header:
                            intLine = intTop + Dimensions.HeaderLineTop + pnlPage.AutoScrollPosition.Y;
                            e.Graphics.DrawLine(grayPen, 0, intLine, pnlPage.ClientSize.Width - 1, intLine);
                            intTop += Dimensions.HeaderVSpace;
                            break;
                        case eControlTypes.NumericTextBox:
                        case eControlTypes.TextBox:
                            intTop += Dimensions.BoxVSpace;
                            break;
                        case eControlTypes.Seperator:
                            intLine = intTop + Dimensions.SeperatorTop + pnlPage.AutoScrollPosition.Y;
                            e.Graphics.DrawLine(grayPen, 0, intLine, pnlPage.ClientSize.Width - 1, intLine);
                            intTop += Dimensions.SeperatorVSpace;
                            break;
                        case eControlTypes.Command:
                            if (vControl.NewLine)
                                intTop += Dimensions.ButtonVSpace;
                            break;
                        case eControlTypes.NumberClear:
                            intTop += Dimensions.BoxVSpace;
                            break;
                    }
                }
                grayPen.Dispose();
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Runs on the STA thread started by its callers; the dialog result is passed back through
        /// mdrFileResult.
        /// </summary>
        public void ShowOpenDialog()
        {
            this.mdrFileResult = this.ofdOpenDialog.ShowDialog();
        }

        /// <summary>
        /// Runs on the STA thread started by SaveAs; the result goes to mdrFileResult.
        /// </summary>
        public void ShowSaveDialog()
        {
            this.mdrFileResult = this.sfdSaveDialog.ShowDialog();
        }

        /// <summary>
        /// Loads a settings file into the shared parameter objects and into mcolLoadedParameter for
        /// download. When connected the user chooses: Yes downloads now, No disconnects first and
        /// keeps the file for a download after the next connect, Cancel loads nothing. Lines
        /// starting with ; are skipped, bracketed lines switch sections, and name = value lines are
        /// read; only entries under [Parameters] other than ServiceMode join the download set and
        /// are flagged as parameters.
        /// </summary>
        private void mnuOpen_Click(object sender, EventArgs e)
        {
            DialogResult drRes = DialogResult.No;

            StreamReader srReader = null;
            bool blnRead = false;
            string strLine = "";
            string strPar = "";
            string strValue = "";
            int eqpos = 0;
            clsParameter pPar = null;

            ofdOpenDialog.Filter = GetLanguageText("settingsfiles") + "|*.scs|" + GetLanguageText("allfiles") + "|*.*";
            ofdOpenDialog.ShowHelp = true;
            Thread thrOpen = new Thread(new ThreadStart(ShowOpenDialog));
            thrOpen.SetApartmentState(ApartmentState.STA);
            thrOpen.Start();
            do { } while (thrOpen.ThreadState == ThreadState.Running);
            if (mdrFileResult == DialogResult.OK)
            {
                if (spSerial.IsOpen)
                {
                    drRes = MessageBox.Show(GetLanguageText("downloadsettings"), GetLanguageText("download"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (drRes == DialogResult.No)
                    {
                        DoConnectDisconnect(teConnectDisconnect.eDisconnect);
                        drRes = DialogResult.Yes;
                    }
                }
                else
                {
                    drRes = DialogResult.Yes;
                }
            }
            if (drRes == DialogResult.Yes)
            {
                mcolLoadedParameter = new clsParameterCollection();
                try
                {
                    srReader = File.OpenText(ofdOpenDialog.FileName);
                    while (srReader.EndOfStream == false)
                    {
                        strLine = srReader.ReadLine();
                        if (strLine.StartsWith(";") == false)
                        {
                            if (strLine.StartsWith("["))
                            {
                                if (strLine.StartsWith("[Parameters]", StringComparison.OrdinalIgnoreCase))
                                {
                                    blnRead = true;
                                }
                                else
                                {
                                    blnRead = false;
                                }
                            }
                            else
                            {
                                eqpos = strLine.IndexOf('=');
                                if (eqpos > 0)
                                {
                                    strPar = strLine.Substring(0, eqpos).Trim();
                                    strValue = strLine.Substring(eqpos + 1).Trim();
                                    pPar = colParameters.Find(strPar);
                                    // Unknown names other than ServiceMode are added to
                                    // colParameters: read-only when they come from outside
                                    // [Parameters], Numeric when converting the value with
                                    // FastConvert.GetInt64 and back gives the same text, String
                                    // otherwise.
                                    if ((pPar == null) && (strPar.IndexOf("ServiceMode", 0, StringComparison.OrdinalIgnoreCase) < 0))
                                    {
                                        pPar = new clsParameter(strPar);
                                        pPar.ReadOnly = !blnRead; //If not parameter ReadOnly so it only gets written as the value part.
                                        pPar.Type = eParameterTypes.Numeric;
                                        if (FastConvert.GetInt64(strValue, 0).ToString() != strValue)
                                        {
                                            pPar.Type = eParameterTypes.String;
                                        }
                                        pPar.Read("1");
                                        colParameters.Add(pPar);
                                        colParameters.SortParameters();
                                    }
                                    // The file's value is read into the object colParameters
                                    // holds, so the screen and a later SaveToFile see it at once,
                                    // and a copy goes to the download set, which replies arriving
                                    // meanwhile leave as the file gave it.
                                    pPar.Read(strValue);
                                    if (blnRead && strPar.IndexOf("ServiceMode", 0, StringComparison.OrdinalIgnoreCase) < 0)
                                    {
                                        pPar.IsParameter = true;
                                        mcolLoadedParameter.Add(pPar.Copy());
                                    }
                                }
                            }
                        }
                    }
                    // Lines already waiting from the controller are processed before the load is
                    // recorded.
                    while (ProcessLines() != eLineProcessResult.NoLine) { }
                    //Indicate that this was loaded.
                    mstrFileOpened = ofdOpenDialog.FileName;
                    mnuSave.Enabled = true;
                    mblnParameterSetLoaded = true;
                    miRequestParameter = 0;
                    // When connected, the download starts on the next tick; otherwise
                    // mblnParameterSetLoaded makes the eDisconnected state offer it after
                    // connecting.
                    if (ssSettingState != teSettingState.eDisconnected)
                    {
                        ssSettingState = teSettingState.eClearEscapeRoute;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(GetLanguageText("erropensettings"), ex.Message), GetLanguageText("openfile"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    if (srReader != null)
                    {
                        srReader.Close();
                    }
                }
            }
            // The current page is rebuilt so its controls show the loaded values.
            if (mpCurrentPage != null)
            {
                this.ShowPage(mpCurrentPage.MenuControl, new EventArgs());
            }
        }

        /// <summary>
        /// Asks for a file name, with a prompt before overwriting, and saves there; returns false
        /// when cancelled or when saving fails.
        /// </summary>
        private bool SaveAs()
        {
            bool blnSaveOk = false;
            sfdSaveDialog.Filter = GetLanguageText("settingsfiles") + "|*.scs|" + GetLanguageText("allfiles") + "|*.*";
            sfdSaveDialog.ShowHelp = true;
            sfdSaveDialog.CreatePrompt = false;
            sfdSaveDialog.OverwritePrompt = true;
            Thread thrOpen = new Thread(new ThreadStart(ShowSaveDialog));
            thrOpen.SetApartmentState(ApartmentState.STA);
            thrOpen.Start();
            do { } while (thrOpen.ThreadState == ThreadState.Running);
            if (mdrFileResult == DialogResult.OK)
            {
                blnSaveOk = SaveToFile(sfdSaveDialog.FileName);
            }
            return blnSaveOk;
        }

        private void mnuSaveAs_Click(object sender, EventArgs e)
        {
            SaveAs();
        }

        /// <summary>
        /// Save is enabled only after a file has been opened or saved, and writes to that file
        /// again.
        /// </summary>
        private void mnuSave_Click(object sender, EventArgs e)
        {
            if (mstrFileOpened != null && mstrFileOpened != "")
            {
                SaveToFile(mstrFileOpened);
            }
        }
        /// <summary>
        /// Writes all parameters as INI-like text with CR LF line ends: comment lines starting with
        /// ; for creation time, program version and language file name and version, then name =
        /// value lines under [Parameters] for entries flagged IsParameter and under [Values] for
        /// the rest, in collection order. mnuOpen reads this layout back. On success the file
        /// becomes the one Save writes to; on error the message is shown and false returned.
        /// </summary>
        private bool SaveToFile(string strFilename)
        {
            bool blnSaveOk = false;
            StreamWriter swWriter = null;


            try
            {
                swWriter = File.CreateText(strFilename);
                swWriter.NewLine = "\r\n";
                swWriter.WriteLine("; Controller settings file");
                //Write Date and time
                swWriter.WriteLine("; Created " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                //Write version information
                swWriter.WriteLine("; GUI version: " + this.GetType().Assembly.GetName().Version.ToString());
                swWriter.WriteLine("; Language file '" + strLanguage + "' version: " + strXMLversion);
                //Write settings
                swWriter.WriteLine(";");
                swWriter.WriteLine("[Parameters]");
                foreach (clsParameter p in colParameters)
                {
                    if (p.IsParameter)
                        swWriter.WriteLine(String.Format("{0} = {1}", p.Name, p.Write()));
                }
                swWriter.WriteLine();
                swWriter.WriteLine("[Values]");
                foreach (clsParameter p in colParameters)
                {
                    if (!p.IsParameter)
                        swWriter.WriteLine(String.Format("{0} = {1}", p.Name, p.Write()));
                }
                swWriter.Flush();
                //Indicate that this was loaded.
                mstrFileOpened = strFilename;
                mnuSave.Enabled = true;
                blnSaveOk = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(GetLanguageText("errsavesettings"), ex.Message), GetLanguageText("savefile"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                if (swWriter != null)
                {
                    swWriter.Close();
                    swWriter = null;
                }
            }
            return blnSaveOk;
        }

        /// <summary>
        /// Shows the program and language file versions in one message box.
        /// </summary>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            string strCaption = GetLanguageText("about");
            MessageBox.Show(
                string.Format("Slider configurator ({0})\r\n{1} {2}\r\n(c) copyright 2019\r\n\r\n{3} '{4}' - {1} {5}",
                "PC", GetLanguageText("version"), this.GetType().Assembly.GetName().Version.ToString(),
                GetLanguageText("language"), strLanguage, strXMLversion)
                , strCaption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// F1 anywhere on the form opens help as the help icon would.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs e)
        {
            this.picHelp_Click(this, new EventArgs());
            base.OnHelpRequested(e);
        }
        /// <summary>
        /// Mono turns F1 into no help request, so off Windows the key itself asks for help;
        /// KeyPreview brings it here from every control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1 && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                this.OnHelpRequested(new HelpEventArgs(MousePosition));
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Picks a topic from the current page name with spaces replaced by underscores, or
        /// Terminal, or Main_Contents. On Windows CE the topic is an anchor in an HTML file under
        /// the Windows folder; on the desktop the compiled help file opens without a topic.
        /// </summary>
        private void picHelp_Click(object sender, EventArgs e)
        {
            string strHelpPage = "Main_Contents";
            if (mpCurrentPage != null)
            {
                strHelpPage = mpCurrentPage.Name;
                strHelpPage = strHelpPage.Replace(" ", "_");
            }
            else if (mnuTerminal.Checked)
            {
                strHelpPage = "Terminal";
            }
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    Help.ShowHelp(this, "\\Windows\\" + strHelpFile + ".htm#" + strHelpPage);
                }
                else
                {
                    Help.ShowHelp(this, strHelpFile + ".chm");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Help");
            }
        }

        /// <summary>
        /// Background loop: forces a full collection and a finalizer run after every 30 seconds
        /// without a signal, and ends on the first signal of whGCThread or once mblnQuit is set;
        /// mblnQuited then tells the closing code it has finished.
        /// </summary>
        public void ThreadGarbageCollector()
        {
            bool blnGetSet = false;
            while (blnGetSet == false && mblnQuit == false)
            {
                blnGetSet = whGCThread.WaitOne(30000, false);
                if (blnGetSet == false)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            mblnQuited = true;
        }
        /// <summary>
        /// Frees the fonts and stops the collector thread; if it hasn't reported back, waits 200
        /// ms, closes the event handle and aborts the thread.
        /// </summary>
        private void frmGUI_Closed(object sender, EventArgs e)
        {
            mfBold.Dispose();
            mfBold = null;
            mfComment.Dispose();
            mfComment = null;
            mblnQuit = true;
            whGCThread.Set();
            if (!mblnQuited)
            {
                System.Threading.Thread.Sleep(200);
                whGCThread.Close();
                thrGarbageCollector.Abort();
            }
        }

        /// <summary>
        /// Converts a size meant for 96 dpi to the current miDPI with integer division: 16 gives 20
        /// at 120 dpi and 24 at 144 dpi.
        /// </summary>
        public int Scale(int iLowDPI)
        {
            return (iLowDPI * miDPI) / 96;
        }

        /// <summary>
        /// Opens the login dialog modally, passing this form to it.
        /// </summary>
        private void mnuLogin_Click(object sender, EventArgs e)
        {
            frmLogin login = new frmLogin(this);
            login.ShowDialog();
        }

        #region Designer generated code
        /// <summary>
        /// components holds spSerial among other parts; an IOException while disposing them is
        /// ignored, so the form still finishes disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                try
                {
                    components.Dispose();
                }
                catch (IOException)
                {
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The timer runs from the start with a 10 ms interval; the serial
        /// port uses 115200 baud, a 5000 ms write timeout and spSerial_DataReceived; pnlPage and
        /// pnlUpdateFirmware start outside the visible area at x -500 and 500 until a Show method
        /// places them; Save, Update firmware and Initialise start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label lblCommand;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGUI));
            this.mnuMain = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuOpen = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuSaveAs = new System.Windows.Forms.MenuItem();
            this.mnuSepConnect = new System.Windows.Forms.MenuItem();
            this.mnuConnect = new System.Windows.Forms.MenuItem();
            this.mnuLogin = new System.Windows.Forms.MenuItem();
            this.mnuTerminal = new System.Windows.Forms.MenuItem();
            this.mnuPreferences = new System.Windows.Forms.MenuItem();
            this.mnuSepAbout = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.mnuBasic = new System.Windows.Forms.MenuItem();
            this.mnuSepTop = new System.Windows.Forms.MenuItem();
            this.mnuUpdateFirmware = new System.Windows.Forms.MenuItem();
            this.mnuSepService = new System.Windows.Forms.MenuItem();
            this.mnuServiceMode = new System.Windows.Forms.MenuItem();
            this.mnuInitialise = new System.Windows.Forms.MenuItem();
            this.mnuAdvanced = new System.Windows.Forms.MenuItem();
            this.spSerial = new System.IO.Ports.SerialPort(this.components);
            this.tbToolBar = new System.Windows.Forms.ToolBar();
            this.tbbConnect = new System.Windows.Forms.ToolBarButton();
            this.tbbPorter = new System.Windows.Forms.ToolBarButton();
            this.tbbService = new System.Windows.Forms.ToolBarButton();
            this.ilImages = new System.Windows.Forms.ImageList(this.components);
            this.pnlTerminal = new System.Windows.Forms.Panel();
            this.txtTerminal = new System.Windows.Forms.TextBox();
            this.cmdTransmit = new System.Windows.Forms.Button();
            this.txtCommand = new System.Windows.Forms.TextBox();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.picHelp = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.ofdOpenDialog = new System.Windows.Forms.OpenFileDialog();
            this.timTimer = new System.Windows.Forms.Timer(this.components);
            this.sfdSaveDialog = new System.Windows.Forms.SaveFileDialog();
            this.pnlUpdateFirmware = new System.Windows.Forms.Panel();
            this.lblPleaseWait = new System.Windows.Forms.Label();
            this.txtFileNameWait = new System.Windows.Forms.TextBox();
            this.lblLoadingFile = new System.Windows.Forms.Label();
            this.pnlPage = new System.Windows.Forms.Panel();
            lblCommand = new System.Windows.Forms.Label();
            this.pnlTerminal.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).BeginInit();
            this.pnlUpdateFirmware.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCommand
            // 
            lblCommand.Location = new System.Drawing.Point(0, 7);
            lblCommand.Name = "lblCommand";
            lblCommand.Size = new System.Drawing.Size(45, 18);
            lblCommand.TabIndex = 4;
            lblCommand.Text = "Comm.";
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuBasic,
            this.mnuAdvanced});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuOpen,
            this.mnuSave,
            this.mnuSaveAs,
            this.mnuSepConnect,
            this.mnuConnect,
            this.mnuLogin,
            this.mnuTerminal,
            this.mnuPreferences,
            this.mnuSepAbout,
            this.mnuAbout,
            this.mnuExit});
            this.mnuFile.Text = "File";
            // 
            // mnuOpen
            // 
            this.mnuOpen.Index = 0;
            this.mnuOpen.Text = "Open";
            this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
            // 
            // mnuSave
            // 
            this.mnuSave.Enabled = false;
            this.mnuSave.Index = 1;
            this.mnuSave.Text = "Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // mnuSaveAs
            // 
            this.mnuSaveAs.Index = 2;
            this.mnuSaveAs.Text = "Save As";
            this.mnuSaveAs.Click += new System.EventHandler(this.mnuSaveAs_Click);
            // 
            // mnuSepConnect
            // 
            this.mnuSepConnect.Index = 3;
            this.mnuSepConnect.Text = "-";
            // 
            // mnuConnect
            // 
            this.mnuConnect.Index = 4;
            this.mnuConnect.Text = "Connect";
            this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
            // 
            // mnuLogin
            // 
            this.mnuLogin.Index = 5;
            this.mnuLogin.Text = "Log in";
            this.mnuLogin.Click += new System.EventHandler(this.mnuLogin_Click);
            // 
            // mnuTerminal
            // 
            this.mnuTerminal.Index = 6;
            this.mnuTerminal.Text = "Terminal";
            this.mnuTerminal.Click += new System.EventHandler(this.ShowTerminalPanel);
            // 
            // mnuPreferences
            // 
            this.mnuPreferences.Index = 7;
            this.mnuPreferences.Text = "Preferences";
            this.mnuPreferences.Click += new System.EventHandler(this.mnuPreferences_Click);
            // 
            // mnuSepAbout
            // 
            this.mnuSepAbout.Index = 8;
            this.mnuSepAbout.Text = "-";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Index = 9;
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Index = 10;
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuBasic
            // 
            this.mnuBasic.Index = 1;
            this.mnuBasic.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuSepTop,
            this.mnuUpdateFirmware,
            this.mnuSepService,
            this.mnuServiceMode,
            this.mnuInitialise});
            this.mnuBasic.Text = "Basic";
            // 
            // mnuSepTop
            // 
            this.mnuSepTop.Index = 0;
            this.mnuSepTop.Text = "-";
            // 
            // mnuUpdateFirmware
            // 
            this.mnuUpdateFirmware.Enabled = false;
            this.mnuUpdateFirmware.Index = 1;
            this.mnuUpdateFirmware.Text = "Update firmware";
            this.mnuUpdateFirmware.Click += new System.EventHandler(this.mnuUpdateFirmware_Click);
            // 
            // mnuSepService
            // 
            this.mnuSepService.Index = 2;
            this.mnuSepService.Text = "-";
            // 
            // mnuServiceMode
            // 
            this.mnuServiceMode.Index = 3;
            this.mnuServiceMode.Text = "Service Mode";
            this.mnuServiceMode.Click += new System.EventHandler(this.mnuServiceMode_Click);
            // 
            // mnuInitialise
            // 
            this.mnuInitialise.Enabled = false;
            this.mnuInitialise.Index = 4;
            this.mnuInitialise.Text = "Initialise";
            this.mnuInitialise.Click += new System.EventHandler(this.mnuInitialise_Click);
            // 
            // mnuAdvanced
            // 
            this.mnuAdvanced.Index = 2;
            this.mnuAdvanced.Text = "Advanced";
            // 
            // spSerial
            // 
            this.spSerial.BaudRate = 115200;
            this.spSerial.WriteTimeout = 5000;
            this.spSerial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.spSerial_DataReceived);
            // 
            // tbToolBar
            // 
            this.tbToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbbConnect,
            this.tbbPorter,
            this.tbbService});
            this.tbToolBar.DropDownArrows = true;
            this.tbToolBar.ImageList = this.ilImages;
            this.tbToolBar.Location = new System.Drawing.Point(0, 0);
            this.tbToolBar.Name = "tbToolBar";
            this.tbToolBar.ShowToolTips = true;
            this.tbToolBar.Size = new System.Drawing.Size(240, 28);
            this.tbToolBar.TabIndex = 4;
            this.tbToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbToolBar_ButtonClick);
            // 
            // tbbConnect
            // 
            this.tbbConnect.ImageIndex = 1;
            this.tbbConnect.Name = "tbbConnect";
            this.tbbConnect.Tag = "Connect";
            this.tbbConnect.ToolTipText = "Connect";
            // 
            // tbbPorter
            // 
            this.tbbPorter.ImageIndex = 4;
            this.tbbPorter.Name = "tbbPorter";
            this.tbbPorter.Tag = "Porter";
            this.tbbPorter.ToolTipText = "Porter";
            // 
            // tbbService
            // 
            this.tbbService.ImageIndex = 2;
            this.tbbService.Name = "tbbService";
            this.tbbService.Tag = "Service";
            // 
            // ilImages
            // 
            this.ilImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.ilImages.ImageSize = new System.Drawing.Size(16, 16);
            this.ilImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pnlTerminal
            // 
            this.pnlTerminal.AutoScroll = true;
            this.pnlTerminal.Controls.Add(this.txtTerminal);
            this.pnlTerminal.Controls.Add(this.cmdTransmit);
            this.pnlTerminal.Controls.Add(lblCommand);
            this.pnlTerminal.Controls.Add(this.txtCommand);
            this.pnlTerminal.Enabled = false;
            this.pnlTerminal.Location = new System.Drawing.Point(0, 19);
            this.pnlTerminal.Name = "pnlTerminal";
            this.pnlTerminal.Size = new System.Drawing.Size(240, 245);
            this.pnlTerminal.TabIndex = 3;
            this.pnlTerminal.Tag = "Terminal";
            this.pnlTerminal.Visible = false;
            this.pnlTerminal.Resize += new System.EventHandler(this.pnlTerminal_Resize);
            // 
            // txtTerminal
            // 
            this.txtTerminal.Location = new System.Drawing.Point(3, 32);
            this.txtTerminal.Multiline = true;
            this.txtTerminal.Name = "txtTerminal";
            this.txtTerminal.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtTerminal.Size = new System.Drawing.Size(235, 192);
            this.txtTerminal.TabIndex = 3;
            // 
            // cmdTransmit
            // 
            this.cmdTransmit.Location = new System.Drawing.Point(213, 5);
            this.cmdTransmit.Name = "cmdTransmit";
            this.cmdTransmit.Size = new System.Drawing.Size(26, 21);
            this.cmdTransmit.TabIndex = 2;
            this.cmdTransmit.Text = "Tx";
            this.cmdTransmit.Click += new System.EventHandler(this.cmdTransmit_Click);
            // 
            // txtCommand
            // 
            this.txtCommand.Location = new System.Drawing.Point(47, 5);
            this.txtCommand.Name = "txtCommand";
            this.txtCommand.Size = new System.Drawing.Size(166, 20);
            this.txtCommand.TabIndex = 0;
            this.txtCommand.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCommand_KeyPress);
            // 
            // pnlTitle
            // 
            this.pnlTitle.Controls.Add(this.picHelp);
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 28);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(240, 19);
            this.pnlTitle.TabIndex = 2;
            this.pnlTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlTitle_Paint);
            // 
            // picHelp
            // 
            this.picHelp.Image = ((System.Drawing.Image)(resources.GetObject("picHelp.Image")));
            this.picHelp.Location = new System.Drawing.Point(221, 1);
            this.picHelp.Name = "picHelp";
            this.picHelp.Size = new System.Drawing.Size(16, 16);
            this.picHelp.TabIndex = 0;
            this.picHelp.TabStop = false;
            this.picHelp.Visible = false;
            this.picHelp.Click += new System.EventHandler(this.picHelp_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(3, 1);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(210, 16);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "Status";
            // 
            // timTimer
            // 
            this.timTimer.Enabled = true;
            this.timTimer.Interval = 10;
            this.timTimer.Tick += new System.EventHandler(this.timTimer_Tick);
            // 
            // pnlUpdateFirmware
            // 
            this.pnlUpdateFirmware.Controls.Add(this.lblPleaseWait);
            this.pnlUpdateFirmware.Controls.Add(this.txtFileNameWait);
            this.pnlUpdateFirmware.Controls.Add(this.lblLoadingFile);
            this.pnlUpdateFirmware.Location = new System.Drawing.Point(500, 19);
            this.pnlUpdateFirmware.Name = "pnlUpdateFirmware";
            this.pnlUpdateFirmware.Size = new System.Drawing.Size(240, 238);
            this.pnlUpdateFirmware.TabIndex = 1;
            this.pnlUpdateFirmware.Tag = "Update firmware";
            // 
            // lblPleaseWait
            // 
            this.lblPleaseWait.Location = new System.Drawing.Point(3, 69);
            this.lblPleaseWait.Name = "lblPleaseWait";
            this.lblPleaseWait.Size = new System.Drawing.Size(210, 20);
            this.lblPleaseWait.TabIndex = 0;
            this.lblPleaseWait.Text = "Please wait...";
            // 
            // txtFileNameWait
            // 
            this.txtFileNameWait.Location = new System.Drawing.Point(3, 33);
            this.txtFileNameWait.Name = "txtFileNameWait";
            this.txtFileNameWait.ReadOnly = true;
            this.txtFileNameWait.Size = new System.Drawing.Size(234, 20);
            this.txtFileNameWait.TabIndex = 1;
            // 
            // lblLoadingFile
            // 
            this.lblLoadingFile.Location = new System.Drawing.Point(3, 10);
            this.lblLoadingFile.Name = "lblLoadingFile";
            this.lblLoadingFile.Size = new System.Drawing.Size(100, 20);
            this.lblLoadingFile.TabIndex = 2;
            this.lblLoadingFile.Text = "Loading file";
            // 
            // pnlPage
            // 
            this.pnlPage.AutoScroll = true;
            this.pnlPage.AutoScrollMargin = new System.Drawing.Size(0, 3);
            this.pnlPage.Location = new System.Drawing.Point(-500, 19);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = new System.Drawing.Size(240, 240);
            this.pnlPage.TabIndex = 0;
            this.pnlPage.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPage_Paint);
            // 
            // frmGUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 208);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.pnlUpdateFirmware);
            this.Controls.Add(this.pnlTitle);
            this.Controls.Add(this.pnlTerminal);
            this.Controls.Add(this.tbToolBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mnuMain;
            this.Name = "frmGUI";
            this.Text = "Slider configurator";
            this.Load += new System.EventHandler(this.frmGUI_Load);
            this.Closed += new System.EventHandler(this.frmGUI_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmGUI_Closing);
            this.Resize += new System.EventHandler(this.frmGUI_Resize);
            this.pnlTerminal.ResumeLayout(false);
            this.pnlTerminal.PerformLayout();
            this.pnlTitle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).EndInit();
            this.pnlUpdateFirmware.ResumeLayout(false);
            this.pnlUpdateFirmware.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
