/*
 * Runs a firmware update over a serial port as a state machine. It talks the running target into
 * its bootloader, reads the bootloader, hardware and current firmware versions, and sends one
 * erase command at the first data block's address. It then programs each non-null clsDataBlock in
 * 256-byte CRC-protected frames and starts the new application. Two entry points drive it: the 20
 * ms Forms timer and the port's DataReceived event, which is marshalled to the UI thread with
 * BeginInvoke. Both lock spSerial and call ReadAndProcess, which reads pending input into a text
 * or byte buffer and steps DoUpdateFirmware until the state stops changing. Load sets up the
 * invoke target before attaching the handler, and mnuOk_Click detaches it before closing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;
using System.Collections.Generic; 

namespace MDC4_GUI
{
	/// <summary>
	/// Firmware update form.
	/// </summary>
	public class frmFirmwareUpdate : System.Windows.Forms.Form
	{
		// BootError return codes
		private const ushort BERR_NONE               = 0x0000;
		private const ushort BERR_SOFTWARE_ERROR     = 0x8000;
		private const ushort BERR_INVALID_ADDRESS	 = 0x8001;
		private const ushort BERR_CRC_FAILED         = 0x8002;
		private const ushort BERR_INCORRECT_SEQUENCE = 0x8005;
		private const ushort BERR_HARDWARE_INVALID   = 0x8006;
		private const ushort BERR_ERASE_FAILED       = 0x8010;
		private const ushort BERR_ERASE_VALIDATION_ERR = 0x8011;
		private const ushort BERR_ADDRESS_NOT_BLANK  = 0x8020;
		private const ushort BERR_PROGRAMMING_FAILED = 0x8021;
		private const ushort BERR_VERIFICATION_FAILED= 0x8022;
		// Bootloader command
		private const byte ERASE_BLOCK			     = 0x65;
		/// <summary>
		/// Each frame written to the port opens with one of these command bytes. Erase and program
		/// frames add a 24-bit big-endian address and a trailing two-byte CRC. The version and
		/// start commands are sent as a single byte.
		/// </summary>
		private const byte PROGRAM_BLOCK		     = 0x70;
		private const byte START_APPLICATION		 = 0x78; // 'x'
		private const byte GET_VERSION_BOOT		     = 0x56;  // 'V'
		private const byte GET_HARDWARE_VERSION		 = 0x68;  // 'h'
		private const byte GET_VERSION_CURRENT		 = 0x76;  // 'v'
		// Bootloader responses
		private const byte BOOT_ACK                  = 0x41;
		/// <summary>
		/// In text mode these reply codes are compared with chars of strCommReceived; in binary
		/// mode they are compared with bytes of bBuffer. An acknowledged, successful start
		/// therefore reads as "AS".
		/// </summary>
		private const byte BOOT_NACK                 = 0x4E;
		private const byte BOOT_SUCCESS              = 0x53; // 'S'
		private const byte BOOT_FAILURE              = 0x46;

		// class data
		#region class data
		public delegate void InvokeDelegate();
		/// <summary>
		/// eSerialReceived is passed only when the current read pass actually took in bytes; every
		/// other call counts as eTimer.
		/// </summary>
		enum teEventType : int
		{
			eSerialReceived = 0,
			eTimer
		}

		/// <summary>
		/// The normal path runs from Initialise to Completed in declaration order, except that
		/// WaitClosed and TryReopen loop back to CheckActive and the hardware query may be skipped.
		/// Error and Completed are the end states.
		/// </summary>
		enum teFirmwareState : int
		{
			Initialise = 0,
			CheckActive,
			WaitClosed,
			TryReopen,
			ActiveWait,
			SetActive,
			GetVersionBoot,
			GetVersionHardware,
			GetVersionCurrent,
			Erase,
			EraseAcknowledge,
			EraseBusy,
			Program,
			ProgramAcknowledge,
			ProgramBusy,
			Execute,
			ExecuteBusy,
			Error,
			Canceled,
			Completed
		}
			

		/// <summary>
		/// Accumulates text-mode input. States clear it before sending a command, so the next check
		/// sees only the reply to that command.
		/// </summary>
		string strCommReceived = "";
		/// <summary>
		/// Accumulates binary-mode input for the 9-byte version replies.
		/// </summary>
		List<byte> bBuffer = new List<byte>();
		string strFileName;
		SerialPort spSerial;
		teFirmwareState eState;
		/// <summary>
		/// Null entries are gaps that get skipped. Each non-null block needs an Address and at
		/// least 256 Data bytes, and Initialise also reads bytes 8 to 15 of the first one.
		/// </summary>
		clsDataBlock[] dbData;
		frmFirmwareUpdate formFirmware;		// reference to the form for invoke call
		public InvokeDelegate InvokeDelegateHandler; 
		/// <summary>
		/// Chooses where ReadAndProcess puts incoming data: bBuffer when true, strCommReceived when
		/// false. It is set true only for the version queries.
		/// </summary>
		volatile bool blnDoBinary = false;
		/// <summary>
		/// Set by the Cancel menu and polled only at safe points: CheckActive, TryReopen, after an
		/// erase, and between program blocks.
		/// </summary>
		volatile bool blnCancel = false;
		int miPage = 1;							// page number for erase
		/// <summary>
		/// Divisor for the progress bar while programming.
		/// </summary>
		uint dwBlockCount;
		uint dwBlocksDone;
		frmGUI frmParent;						// reference to the main GUI form
		/// <summary>
		/// Tick counter shared by all states: it counts down in CheckActive and TryReopen and up in
		/// the waits for replies. Each state resets it before use.
		/// </summary>
		uint iWait;
		/// <summary>
		/// Index into dbData of the block being erased or programmed.
		/// </summary>
		int miBlock;
		uint dwVersionBoot;
		uint dwVersionCurrent;
		uint dwVersionNew;
		/// <summary>
		/// Keeps this starting value unless a GET_HARDWARE_VERSION reply overwrites it.
		/// </summary>
		uint dwVersionHardware = 0x01010000;
		uint dwHardwareRequired;
		/// <summary>
		/// Number of successful reopens, capped at 10. It lengthens later waits and adds to the
		/// number of "B" probes.
		/// </summary>
		uint iRetries;
		/// <summary>
		/// How many "B" probes CheckActive may still send before it drops and reopens the port.
		/// </summary>
		uint iCheckBootloader = 5;
		#endregion
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.Label lblFileLoaded;
		private System.Windows.Forms.TextBox txtFileName;
		private System.Windows.Forms.MenuItem mnuOk;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.ProgressBar proProgress;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.TextBox txtStatus;
		public System.Windows.Forms.Timer timTimer;
		private System.Windows.Forms.Label lblBootloaderVersion;
		private System.Windows.Forms.TextBox txtVersionBootloader;
		private System.Windows.Forms.Label lblCurrentFirmware;
		private System.Windows.Forms.TextBox txtVersionCurrent;
		private System.Windows.Forms.Label lblNewFirmware;
		private System.Windows.Forms.TextBox txtVersionNew;
		private System.Windows.Forms.Label lblHardwareVersion;
		private System.Windows.Forms.TextBox txtHardwareVersion;

		/// <summary>
		/// Takes the already loaded blocks and an open port; no serial traffic happens until Load
		/// attaches the handler.
		/// </summary>
		public frmFirmwareUpdate(frmGUI fParent, string strFile, SerialPort spSerialPort, 
								 clsDataBlock[] _dbData, uint _dwBlockCount)
		{
			frmParent = fParent;
			eState = teFirmwareState.Initialise;
			strFileName = strFile;
			spSerial = spSerialPort;
			dbData = _dbData;
			dwBlockCount = _dwBlockCount;

			// The controls must exist before their captions are replaced with GetLanguageText
			// strings.
			InitializeComponent();
			
			lblFileLoaded.Text = frmParent.GetLanguageText("fileloaded");
			lblStatus.Text = frmParent.GetLanguageText("status");
			lblProgress.Text = frmParent.GetLanguageText("progress");
			lblHardwareVersion.Text = frmParent.GetLanguageText("hardwareversion");
			lblBootloaderVersion.Text = frmParent.GetLanguageText("bootloaderver");
			lblCurrentFirmware.Text = frmParent.GetLanguageText("currentfirmware");
			lblNewFirmware.Text = frmParent.GetLanguageText("newfirmware");

		}

		/// <summary>
		/// formFirmware and InvokeDelegateHandler are set first because SerialEvent uses both as
		/// soon as the handler is attached.
		/// </summary>
		private void frmFirmwareUpdate_Load(object sender, System.EventArgs e)
		{
			formFirmware = this;
			InvokeDelegateHandler = new InvokeDelegate(SerialFormEvent);
			txtFileName.Text = strFileName;
			// Drops stale bytes before the handler is attached, so old output cannot be mistaken
			// for a reply.
			// Mono's ReadExisting waits for data when none is there, so it is only called when some is.
			if (spSerial.BytesToRead > 0) spSerial.ReadExisting();
			spSerial.DataReceived +=new SerialDataReceivedEventHandler(SerialEvent);
			eState = teFirmwareState.Initialise;
		}

		/// <summary>
		/// Advances the state machine by one step for one event. Each case may write to the port,
		/// update the UI and set eState; ReadAndProcess calls it again in the same pass whenever
		/// the state changed.
		/// </summary>
		private void DoUpdateFirmware(teEventType eEvent)
		{
			uint dwAddress = 0;

			switch (eState)
			{
				// Start the programming - check block count
				case teFirmwareState.Initialise:

					txtStatus.Text = frmParent.GetLanguageText("connecttotarget");
					blnDoBinary = false;
					if (spSerial.BytesToRead > 0) spSerial.ReadExisting();
					// Finds the first non-null block, which supplies the version header and,
					// later, the erase address.
					while (dbData[miBlock] == null)
					{
						miBlock++;
					}

					// Check if the new firmware version is compatible with the connected hardware product
					dwVersionNew = (uint)(dbData[miBlock].Data[8]  + (dbData[miBlock].Data[9]<<8) + 
						                 (dbData[miBlock].Data[10]<<16) + (dbData[miBlock].Data[11]<<24));
					// Both values are little-endian. For example, Data[8..11] = 05 00 02 01 gives
					// dwVersionNew 0x01020005, shown as v1.02.0005.
					dwHardwareRequired = (uint)(dbData[miBlock].Data[12]  + (dbData[miBlock].Data[13]<<8) + 
						(dbData[miBlock].Data[14]<<16) + (dbData[miBlock].Data[15]<<24));
					txtVersionNew.Text = GetVersionText(dwVersionNew);

					// Allows five probes; iRetries starts at zero so the first reconnect wait is
					// 50 ticks.
					iCheckBootloader = 5;
					iRetries = 0;
					eState = teFirmwareState.CheckActive;
					break;

				// Probes the running application with "B" and reacts to whichever marker turns up
				// in the accumulated text.
				case teFirmwareState.CheckActive:
					if (blnCancel) eState = teFirmwareState.Canceled;
					// Received text keeps accumulating until a marker matches. When none matches
					// and it exceeds 30 chars, the first 10 are dropped, which keeps a tail so a
					// marker split across two reads can still be found.
					if (eEvent == teEventType.eSerialReceived)
					{
						// The target did not accept "B", so the longer "BOOTLOADER = 1" request is
						// sent instead.
						if (strCommReceived.IndexOf("Unknown command",StringComparison.OrdinalIgnoreCase) >= 0)
						{
							strCommReceived = "";
							try
							{
								spSerial.WriteLine("BOOTLOADER = 1");
							}
							catch
							{
								txtStatus.Text = frmParent.GetLanguageText("commerror");
								eState = teFirmwareState.Error;
							}
						}
						else if (strCommReceived.IndexOf("Access denied", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							// The target refused the request, so the update stops with a
							// login-required message.
							txtStatus.Text = frmParent.GetLanguageText("loginrequired");
							eState = teFirmwareState.Error;
						}
						else if (strCommReceived.IndexOf("#BM>") >= 0)
						{
							// Target is now in bootloader
							iWait = 0;
							// The bootloader prompt was seen, so the next step waits for the line
							// to go quiet.
							strCommReceived = "";
							eState = teFirmwareState.ActiveWait;
						}
						else if (strCommReceived.IndexOf("OK: BOOTLOADER") >= 0)
						{
							// Preparing, short wait
							strCommReceived = "";
							// The application accepted the bootloader request, so the port is
							// closed and reopened after a wait that grows with iRetries.
							Globals.fGUI.DoConnectDisconnect(frmGUI.teConnectDisconnect.eDisconnect);
							iWait = 50 + iRetries*10;
							eState = teFirmwareState.WaitClosed;
						}
						else if (strCommReceived.Length > 30) strCommReceived = strCommReceived.Substring(10);
					}
					else if (spSerial.IsOpen && (iCheckBootloader > 0))
					{
						// A probe goes out when iWait reaches 0, followed by five ticks of
						// countdown, so probes are six ticks apart (about 120 ms at the 20 ms
						// interval).
						if (iWait == 0)
						{
							iCheckBootloader--;
							try
							{
								spSerial.Write("B\n");
								iWait = 5;
							}
							catch
							{
								txtStatus.Text = frmParent.GetLanguageText("commerror");
								eState = teFirmwareState.Error;
							}
						}
						else iWait--;
					}
					else
					{
						// Reached when the port is closed or the probes are used up: after the
						// countdown the port is dropped and the reopen cycle starts.
						if (iWait == 0)
						{
							// No connection, reconnect after waiting
							strCommReceived = "";
							Globals.fGUI.DoConnectDisconnect(frmGUI.teConnectDisconnect.eDisconnect);
							iWait = 50 + iRetries*10;
							eState = teFirmwareState.WaitClosed;
						}
						else iWait--;
					}
					break;
				
				// Short wait to release COM port completely
				case teFirmwareState.WaitClosed:
					if (iWait > 0) eState = teFirmwareState.TryReopen;
					else iWait--;
					break;

				// Try to reopen the COM port
				case teFirmwareState.TryReopen:
					// Cancel is honoured here before any reconnect attempt.
					if (blnCancel)
					{
						eState = teFirmwareState.Canceled;
					}
					else if (iWait == 0)
					{
						// If the port opens, one more probe is allowed per retry. For example, on
						// the third success iRetries = 3 gives 8 probes, and a later disconnect
						// waits 50 + 30 = 80 ticks.
						Globals.fGUI.DoConnectDisconnect(frmGUI.teConnectDisconnect.eTryConnect);
						strCommReceived = "";
						if (spSerial.IsOpen)
						{
							iRetries++;
							if (iRetries > 10) iRetries = 10;
							iCheckBootloader = (uint)(5 + iRetries);
							eState = teFirmwareState.CheckActive;
						}
						else iWait = (uint)(10 + iRetries);
					}
					else iWait--;
					break;

				// Wait till we can talk to the bootloader
				case teFirmwareState.ActiveWait:
					// Needs more than 20 consecutive quiet calls (about 420 ms) before binary mode
					// starts, so the prompt's trailing output cannot land in bBuffer.
					if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 20)
						{
							// Binary mode must be on before 'V' is written, so that the reply
							// bytes go into bBuffer.
							blnDoBinary = true;
							bBuffer.Clear();
							iWait = 0;
							spSerial.Write(new byte[] {GET_VERSION_BOOT},0,1);
							txtStatus.Text = frmParent.GetLanguageText("getversioninfo");
							eState = teFirmwareState.GetVersionBoot;
						}
						strCommReceived = "";
					}
					else
					{
						// Any received text restarts the quiet period.
						iWait = 0;
						strCommReceived = "";
					}
					break;

				// Get the boot version
				case teFirmwareState.GetVersionBoot:
					// The expected reply is 9 bytes: BOOT_ACK, then the version little-endian in
					// bytes 1 to 4. This query times out after 80 calls, the later ones after 400
					// or 500.
					if (eEvent == teEventType.eTimer && bBuffer.Count < 9)
					{
						iWait++;
						if (iWait > 80)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror") + " VerBoot";
							strCommReceived = "";
							eState = teFirmwareState.Error;
						}
					}
					else if (bBuffer.Count >= 9 && bBuffer[0] == BOOT_ACK)
					{
						dwVersionBoot = GetVersionDWORD(bBuffer,1);
						txtVersionBootloader.Text = GetVersionText(dwVersionBoot);
						// Continue with Get Hardware Version if available
						bBuffer.Clear();
						strCommReceived = "";
						iWait = 0;
						blnDoBinary = true;
						// Bootloaders from v0.02.0027 on are asked for the hardware version. With
						// older ones nothing is compared against dwHardwareRequired.
						if (dwVersionBoot >= 0x20027)
						{
							spSerial.Write(new byte[] {GET_HARDWARE_VERSION},0,1);
							eState = teFirmwareState.GetVersionHardware;
						}
						else
						{
							spSerial.Write(new byte[] {GET_VERSION_CURRENT},0,1);
							eState = teFirmwareState.GetVersionCurrent;
						}
					}
					break;

				// Get the hardware version
				case teFirmwareState.GetVersionHardware:
					if (eEvent == teEventType.eTimer && bBuffer.Count < 9)
					{
						iWait++;
						if (iWait > 400)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror") + " VerHW" + bBuffer.Count.ToString();
							strCommReceived = "";
							eState = teFirmwareState.Error;
						}
					}
					else if (bBuffer.Count >= 9 && bBuffer[0] == BOOT_ACK)
					{
						dwVersionHardware = GetVersionDWORD(bBuffer,1);
						txtHardwareVersion.Text = GetVersionText(dwVersionHardware);
						// Continue with Get Current Version if available
						bBuffer.Clear();
						strCommReceived = "";
						iWait = 0;
						blnDoBinary = true;
						// The hardware reported by the bootloader must equal the value in bytes 12
						// to 15 of the file's first block exactly.
						if (dwVersionHardware == dwHardwareRequired)
						{
							spSerial.Write(new byte[] {GET_VERSION_CURRENT},0,1);
							eState = teFirmwareState.GetVersionCurrent;
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("incompathardware");
							strCommReceived = "";
							eState = teFirmwareState.Error;
						}
					}
					break;

				// Get the firmware version
				case teFirmwareState.GetVersionCurrent:
					if (eEvent == teEventType.eTimer && bBuffer.Count < 9)
					{
						iWait++;
						if (iWait > 400)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror") + "VerSW" + bBuffer.Count.ToString();
							strCommReceived = "";
							eState = teFirmwareState.Error;
						}
					}
					else if (bBuffer.Count >= 9 && bBuffer[0] == BOOT_ACK)
					{
						dwVersionCurrent = GetVersionDWORD(bBuffer,1);
						// These two values are shown as words rather than as version numbers.
						if (dwVersionCurrent == 0xFFFFFFFF) txtVersionCurrent.Text = frmParent.GetLanguageText("blank");
						else if (dwVersionCurrent == 0xFFFFFFFE) txtVersionCurrent.Text = frmParent.GetLanguageText("invalid");
						else txtVersionCurrent.Text = GetVersionText(dwVersionCurrent);
						iWait = 0;
						// Back to text mode, because the erase and program replies are checked as
						// chars of strCommReceived.
						blnDoBinary = false;
						// Now continue with the erase
						bBuffer.Clear();
						strCommReceived = "";
						miPage = 1;
						eState = teFirmwareState.Erase;
					}
					break;
				// Erase one page (1k block)
				case teFirmwareState.Erase:
					// Reached only once, from GetVersionCurrent, so a single erase command is
					// sent, using the address of the first non-null block.
					txtStatus.Text = frmParent.GetLanguageText("erasing");
					byte[] bEData = new byte[6];
					dwAddress = dbData[miBlock].Address;
					// The bootloader code only erases blocks of 1024 bytes, the actual size of the block 
					// read from the file is ignored for now. Meaning we have to look at the correct address
					bEData[0] = ERASE_BLOCK;	// Erase command
					// The address is sent high byte first. For example, 0x012400 goes out as 01 24
					// 00.
					bEData[1] = (byte)(dwAddress>>16);
					bEData[2] = (byte)(dwAddress>>8);
					bEData[3] = (byte)(dwAddress);
					// The CRC covers the command and address bytes and is appended high byte
					// first; NewCRC must come before the bytes are processed.
					NewCRC();
					for (int i=0;i<4;i++) ProcessByteCRC(bEData[i]);
					bEData[4] = (byte)(GetCRC()>>8);
					bEData[5] = (byte)(GetCRC());
					blnDoBinary = false;
					strCommReceived = "";
					spSerial.Write(bEData,0,6);
					eState = teFirmwareState.EraseAcknowledge;
					iWait = 0;
					if (proProgress.Value < 5) proProgress.Value = 5;
					break;
				// Waits for BOOT_ACK or BOOT_NACK as the first char of the reply.
				case teFirmwareState.EraseAcknowledge:
					if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 500)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror") + "Erase" + bBuffer.Count.ToString();
							eState = teFirmwareState.Error;
						}
					}
					else
					{
						if (strCommReceived[0] == BOOT_ACK)
						{
							// Only the ack char is removed, because the status that follows may
							// have arrived in the same read and EraseBusy needs it.
							strCommReceived = strCommReceived.Substring(1);
							iWait = 0;
							eState = teFirmwareState.EraseBusy;
						}
						else if (strCommReceived[0] == BOOT_NACK)
						{
							strCommReceived = strCommReceived.Substring(1);
							txtStatus.Text = frmParent.GetLanguageText("commerror");
							eState = teFirmwareState.Error;
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("error") + ": " + strCommReceived;
							eState = teFirmwareState.Error;
						}
					}
					break;
				// Waits until at least 5 chars have arrived, then judges the result by the first
				// char alone.
				case teFirmwareState.EraseBusy:
					// Join parts of multi string received
					if (strCommReceived.Length >= 5)
					{
						if (strCommReceived[0] == BOOT_SUCCESS)
						{
							txtStatus.Text = frmParent.GetLanguageText("erased");
							if (proProgress.Value < 10) proProgress.Value = 10;
							strCommReceived = "";
							iWait = 0;
							// After the erase, control moves straight to programming; the erase is
							// not repeated for later blocks.
							miPage++;
							if (blnCancel) eState = teFirmwareState.Canceled; 
							else eState = teFirmwareState.Program;
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("erasefailed");
							eState = teFirmwareState.Error;
						}
					}
					else if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 500)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror") + "EraseBusy";
							eState = teFirmwareState.Error;
						}
					}
					break;
				// Program one block (256 bytes)
				case teFirmwareState.Program:
					// Frame layout: the command, 3 address bytes, 256 data bytes and 2 CRC bytes,
					// 262 bytes in all.
					byte[] byProgram = new byte[262];
					dwAddress = dbData[miBlock].Address;
					byProgram[0] = PROGRAM_BLOCK;
					byProgram[1] = (byte)(dwAddress>>16);
					byProgram[2] = (byte)(dwAddress>>8);
					byProgram[3] = (byte)(dwAddress);
					for (int i=0;i<256;i++) byProgram[i+4] = dbData[miBlock].Data[i];
					NewCRC();
					// The CRC covers the first 260 bytes: the command, address and data.
					for (int i=0;i<260;i++) ProcessByteCRC(byProgram[i]);
					byProgram[260] = (byte)(GetCRC()>>8);
					byProgram[261] = (byte)(GetCRC());
					blnDoBinary = false;
					strCommReceived = "";
					spSerial.Write(byProgram,0,262);
					eState = teFirmwareState.ProgramAcknowledge;
					iWait = 0;
					// Status and progress are refreshed only for blocks at 256-aligned addresses.
					// For example, 40 of 200 blocks done gives 10 + 3600/200 = 28.
					if ((dwAddress & 0xFF) == 0)
					{
						txtStatus.Text = frmParent.GetLanguageText("programming") + " (" 
							+ dwAddress.ToString("X6") + ")";
						proProgress.Value = 10 + (int)((uint)(90 * dwBlocksDone) / dwBlockCount);
					}
					break;
				// Same acknowledge handling as for the erase, with a 400-call timeout.
				case teFirmwareState.ProgramAcknowledge:
					if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 400)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror");
							eState = teFirmwareState.Error;
						}
					}
					else
					{
						if (strCommReceived[0] == BOOT_ACK)
						{
							strCommReceived = strCommReceived.Substring(1);
							iWait = 0;
							eState = teFirmwareState.ProgramBusy;
						}
						else if (strCommReceived[0] == BOOT_NACK)
						{
							strCommReceived = strCommReceived.Substring(1);
							txtStatus.Text = frmParent.GetLanguageText("commerror");
							eState = teFirmwareState.Error;
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("error") + ": " + strCommReceived;
							eState = teFirmwareState.Error;
						}
					}
					break;
				// Same success check as EraseBusy. On success it moves to the next non-null block
				// or, when none is left, to starting the application.
				case teFirmwareState.ProgramBusy:
					// Join parts of multi string received
					if (strCommReceived.Length >= 5)
					{
						if (strCommReceived[0] == BOOT_SUCCESS)
						{
							strCommReceived = "";
							// dwBlocksDone counts completed frames for the progress bar.
							dwBlocksDone++;
							miBlock++;
							while ((miBlock < dbData.Length) && (dbData[miBlock] == null)) miBlock++;
							if (miBlock < dbData.Length)
							{
								iWait = 0;
								// Cancel is checked only between blocks, so a frame already sent
								// is always completed first.
								if (blnCancel) eState = teFirmwareState.Canceled; 
								else eState = teFirmwareState.Program;
							}
							else 
							{
								txtStatus.Text = frmParent.GetLanguageText("programcompleted");
								eState = teFirmwareState.Execute;
							}
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("programfailed");
							eState = teFirmwareState.Error;
						}
					}
					else if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 400)
						{
							txtStatus.Text = frmParent.GetLanguageText("timeouterror");
							eState = teFirmwareState.Error;
						}
					}
					break;
				// Sends the start command once and waits for its reply in text mode.
				case teFirmwareState.Execute:
					txtStatus.Text = frmParent.GetLanguageText("startingtarget");
					strCommReceived = "";
					spSerial.Write(new byte[] {START_APPLICATION},0,1);
					iWait = 0;
					eState = teFirmwareState.ExecuteBusy;
					break;
				case teFirmwareState.ExecuteBusy:
					// Success needs both the ack and the success code, so the reply must start
					// with "AS".
					if (strCommReceived.Length >= 2)
					{
						if (strCommReceived.StartsWith("AS", StringComparison.OrdinalIgnoreCase))
						{
							txtStatus.Text = frmParent.GetLanguageText("started");
							eState = teFirmwareState.Completed;
							// The port is closed after a successful start.
							Globals.fGUI.DoConnectDisconnect(frmGUI.teConnectDisconnect.eDisconnect);
						}
						else
						{
							txtStatus.Text = frmParent.GetLanguageText("startingfailed");
							eState = teFirmwareState.Error;
						}
					}
					else if (eEvent == teEventType.eTimer)
					{
						iWait++;
						if (iWait > 500)
						{
							txtStatus.Text = frmParent.GetLanguageText("starttimeout");
							eState = teFirmwareState.Error;
						}
					}
					break;
				
				// Reports the cancel, then falls into Error so the menus and timer are reset in
				// the same ReadAndProcess pass.
				case teFirmwareState.Canceled:
					txtStatus.Text = frmParent.GetLanguageText("canceled");
					eState = teFirmwareState.Error;
					break;

				// End state: stops the timer and enables mnuOk as a close button.
				case teFirmwareState.Error:
					mnuCancel.Enabled = false;
					mnuOk.Enabled = true;
					mnuOk.Text = frmParent.GetLanguageText("close");
					timTimer.Enabled = false;
					break;

				// Like Error, but mnuOk keeps its "Ok" caption.
				case teFirmwareState.Completed:
					mnuCancel.Enabled = false;
					mnuOk.Enabled = true;
					timTimer.Enabled = false;
					break;
				
				// Reached only for an eState value with no case of its own.
				default:
					txtStatus.Text = frmParent.GetLanguageText("guierror");
					eState = teFirmwareState.Error;
					break;
			}
		}


		/// <summary>
		/// Formats the top byte in decimal, the next byte as 2 hex digits and the low word as 4 hex
		/// digits. For example, 0x00020027 gives v0.02.0027.
		/// </summary>
		public static string GetVersionText(uint uiVersion)
		{
			return (string.Format("v{0}.{1:X2}.{2:X4}",(int)(uiVersion>>24),(int)((uiVersion>>16) & 0xFF),(int)(uiVersion & 0xFFFF)));
		}

		/// <summary>
		/// Reads four chars big-endian starting at iOffset, with the first char as the most
		/// significant byte.
		/// </summary>
		private uint GetVersionDWORD(string strVersionDWORD, int iOffset)
		{
			uint uiVersion;

			uiVersion  = (uint)strVersionDWORD[iOffset]<<24; 
			uiVersion += (uint)strVersionDWORD[1+iOffset]<<16; 
			uiVersion += (uint)strVersionDWORD[2+iOffset]<<8; 
			uiVersion += (uint)strVersionDWORD[3+iOffset]; 

			return(uiVersion);
		}

		/// <summary>
		/// Reads four bytes little-endian. For example, ACK 27 00 02 00 at offset 1 gives
		/// 0x00020027.
		/// </summary>
		private uint GetVersionDWORD(List<byte> bData, int iOffset)
		{
			uint uiVersion;

			uiVersion  = bData[iOffset]; 
			uiVersion += (uint)(bData[1+iOffset])<<8; 
			uiVersion += (uint)(bData[2+iOffset])<<16; 
			uiVersion += (uint)(bData[3+iOffset])<<24; 

			return(uiVersion);
		}


		/// <summary>
		/// Read available chars from the com port
		/// </summary>
		private void ReadAndProcess(teEventType eType)
		{
			// Reads pending input, runs one state step, and repeats for up to 20 passes while the
			// state keeps changing. Chained steps such as Erase, which writes and moves on,
			// therefore complete within a single tick or event.
			teFirmwareState eOldState;

			eOldState = eState;
			uint tries = 20;
			while (tries > 0)
			{
				tries--;
				// The eType argument is always overwritten here, so every pass without new bytes
				// counts as a timer event and advances the timeout counters, even when the call
				// came from a data event.
				eType = teEventType.eTimer; // Don't anticipate arriving bytes, when using the bytes parameter!!!
				try
				{
					if (spSerial.IsOpen)
					{
						if (blnDoBinary)
						{
							// Binary mode drains the port one byte at a time into bBuffer.
							while (spSerial.BytesToRead > 0)
							{
								bBuffer.Add((byte)spSerial.ReadByte());
								eType = teEventType.eSerialReceived;
							}
						}
						else if (spSerial.BytesToRead > 0) // spSerial CANNOT be left in binary mode!!!!!!
						{
							// Text mode appends everything available to strCommReceived.
							strCommReceived += spSerial.ReadExisting();
							eType = teEventType.eSerialReceived;
						}
					}
				}
				catch (Exception)
				{
				}
				// Read exceptions are swallowed; the state machine still runs, treating the pass
				// as a timer event.
				DoUpdateFirmware(eType);
				// A pass that leaves eState unchanged ends the loop.
				if (eState == eOldState) tries = 0;
				eOldState = eState;
			}
		}

		/// <summary>
		/// Entry point for invoked call
		/// </summary>
		public void SerialFormEvent()
		{
			// SerialEvent runs on the port's event thread and queues this method onto the UI
			// thread with BeginInvoke, so the controls can be updated. The lock on spSerial keeps
			// it from interleaving with timTimer_Tick.
			lock(spSerial) // avoid simultaneous event from timer class
			{
				ReadAndProcess(teEventType.eSerialReceived);
			}
		}

		/// <summary>
		/// Entry point for serial data received event
		/// </summary>
		public void SerialEvent(object sender, SerialDataReceivedEventArgs e)
		{
			// post event via invoke instance of this form
			formFirmware.BeginInvoke(InvokeDelegateHandler); // run within user interface thread
		}

		/// <summary>
		/// Drives the timeouts and polling: a tick every 20 ms, holding the same lock as the data
		/// path.
		/// </summary>
		private void timTimer_Tick(object sender, System.EventArgs e)
		{
			lock(spSerial) // avoid simultaneous event from SerialEvent
			{
				ReadAndProcess(teEventType.eTimer);
			}
		}

		/// <summary>
		/// CRC register shared by NewCRC, ProcessByteCRC and GetCRC; a frame's CRC is valid only
		/// between its NewCRC call and the next one.
		/// </summary>
		ushort wCRC;

		/// <summary>
		/// Initialisation of CRC processing
		/// </summary>
		public void NewCRC()
		{
			// Each frame's CRC starts from 0xFFFF.
			wCRC = 0xFFFF;
		}

		/// <summary>
		/// Get the CRC value
		/// </summary>
		public ushort GetCRC()
		{
			// Callers send the high byte first, then the low byte.
			return (wCRC);
		}

		/// <summary>
		/// Process a byte
		/// </summary>
		public void ProcessByteCRC(byte bData)
		{
			// An 256 entry array must be generated for each unique CRC polynomic, although usually only per processor
			uint[] CRC_fast = 
			{
				0x0000,0x1021,0x2042,0x3063,0x4084,0x50a5,0x60c6,0x70e7,0x8108,0x9129,0xa14a,0xb16b,0xc18c,0xd1ad,0xe1ce,0xf1ef,
				0x1231,0x0210,0x3273,0x2252,0x52b5,0x4294,0x72f7,0x62d6,0x9339,0x8318,0xb37b,0xa35a,0xd3bd,0xc39c,0xf3ff,0xe3de,
				0x2462,0x3443,0x0420,0x1401,0x64e6,0x74c7,0x44a4,0x5485,0xa56a,0xb54b,0x8528,0x9509,0xe5ee,0xf5cf,0xc5ac,0xd58d,
				0x3653,0x2672,0x1611,0x0630,0x76d7,0x66f6,0x5695,0x46b4,0xb75b,0xa77a,0x9719,0x8738,0xf7df,0xe7fe,0xd79d,0xc7bc,
				0x48c4,0x58e5,0x6886,0x78a7,0x0840,0x1861,0x2802,0x3823,0xc9cc,0xd9ed,0xe98e,0xf9af,0x8948,0x9969,0xa90a,0xb92b,
				0x5af5,0x4ad4,0x7ab7,0x6a96,0x1a71,0x0a50,0x3a33,0x2a12,0xdbfd,0xcbdc,0xfbbf,0xeb9e,0x9b79,0x8b58,0xbb3b,0xab1a,
				0x6ca6,0x7c87,0x4ce4,0x5cc5,0x2c22,0x3c03,0x0c60,0x1c41,0xedae,0xfd8f,0xcdec,0xddcd,0xad2a,0xbd0b,0x8d68,0x9d49,
				0x7e97,0x6eb6,0x5ed5,0x4ef4,0x3e13,0x2e32,0x1e51,0x0e70,0xff9f,0xefbe,0xdfdd,0xcffc,0xbf1b,0xaf3a,0x9f59,0x8f78,
				0x9188,0x81a9,0xb1ca,0xa1eb,0xd10c,0xc12d,0xf14e,0xe16f,0x1080,0x00a1,0x30c2,0x20e3,0x5004,0x4025,0x7046,0x6067,
				0x83b9,0x9398,0xa3fb,0xb3da,0xc33d,0xd31c,0xe37f,0xf35e,0x02b1,0x1290,0x22f3,0x32d2,0x4235,0x5214,0x6277,0x7256,
				0xb5ea,0xa5cb,0x95a8,0x8589,0xf56e,0xe54f,0xd52c,0xc50d,0x34e2,0x24c3,0x14a0,0x0481,0x7466,0x6447,0x5424,0x4405,
				0xa7db,0xb7fa,0x8799,0x97b8,0xe75f,0xf77e,0xc71d,0xd73c,0x26d3,0x36f2,0x0691,0x16b0,0x6657,0x7676,0x4615,0x5634,
				0xd94c,0xc96d,0xf90e,0xe92f,0x99c8,0x89e9,0xb98a,0xa9ab,0x5844,0x4865,0x7806,0x6827,0x18c0,0x08e1,0x3882,0x28a3,
				0xcb7d,0xdb5c,0xeb3f,0xfb1e,0x8bf9,0x9bd8,0xabbb,0xbb9a,0x4a75,0x5a54,0x6a37,0x7a16,0x0af1,0x1ad0,0x2ab3,0x3a92,
				0xfd2e,0xed0f,0xdd6c,0xcd4d,0xbdaa,0xad8b,0x9de8,0x8dc9,0x7c26,0x6c07,0x5c64,0x4c45,0x3ca2,0x2c83,0x1ce0,0x0cc1,
				0xef1f,0xff3e,0xcf5d,0xdf7c,0xaf9b,0xbfba,0x8fd9,0x9ff8,0x6e17,0x7e36,0x4e55,0x5e74,0x2e93,0x3eb2,0x0ed1,0x1ef0
			};
			// The byte is XORed with the register's high byte to choose an entry, and the register
			// shifted left by 8 (truncated to 16 bits) is XORed with that entry. For example,
			// starting from 0xFFFF, byte 0x65 selects entry 0x9A, which is XORed with 0xFF00.
			uint utemp = 0;

			utemp = (ushort)((bData^(byte)(wCRC>>8)) & 0xff);
			wCRC = (ushort)((CRC_fast[utemp])^((wCRC)<<8));

		}

		/// <summary>
		/// Only sets the flag; the state machine acts on it at its next check point.
		/// </summary>
		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			blnCancel = true;
		}

		private void mnuOk_Click(object sender, System.EventArgs e)
		{
			// Detaching the handler stops further BeginInvoke calls aimed at a closed form.
			spSerial.DataReceived -=new SerialDataReceivedEventHandler(SerialEvent);
			Close();
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Disposes the designer components container along with the form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// mnuOk starts disabled and is enabled only by the Error and Completed states. The timer
		/// interval is 20 ms, which sets the length of every wait counted in ticks.
		/// </summary>
		private void InitializeComponent()
		{
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuOk = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.lblFileLoaded = new System.Windows.Forms.Label();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.proProgress = new System.Windows.Forms.ProgressBar();
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblProgress = new System.Windows.Forms.Label();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.timTimer = new System.Windows.Forms.Timer();
			this.lblBootloaderVersion = new System.Windows.Forms.Label();
			this.txtVersionBootloader = new System.Windows.Forms.TextBox();
			this.lblCurrentFirmware = new System.Windows.Forms.Label();
			this.txtVersionCurrent = new System.Windows.Forms.TextBox();
			this.lblNewFirmware = new System.Windows.Forms.Label();
			this.txtVersionNew = new System.Windows.Forms.TextBox();
			this.lblHardwareVersion = new System.Windows.Forms.Label();
			this.txtHardwareVersion = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuOk);
			this.mnuMain.MenuItems.Add(this.mnuCancel);

			this.mnuOk.Text = "Ok";
			this.mnuOk.Enabled = false;
			this.mnuOk.Click +=new EventHandler(mnuOk_Click);

			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click +=new EventHandler(mnuCancel_Click);

			// 
			// lblFileLoaded
			// 
			this.lblFileLoaded.Location = new System.Drawing.Point(3, 6);
			this.lblFileLoaded.Name = "lblFileLoaded";
			this.lblFileLoaded.Size = new System.Drawing.Size(98, 16);
			this.lblFileLoaded.Text = "File loaded:";
			// 
			// txtFileName
			// 
			this.txtFileName.Location = new System.Drawing.Point(3, 24);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.Size = new System.Drawing.Size(225, 21);
			this.txtFileName.ReadOnly = true;
			this.txtFileName.TabIndex = 1;
			// 
			// proProgress
			// 
			this.proProgress.Location = new System.Drawing.Point(3, 108);
			this.proProgress.Name = "proProgress";
			this.proProgress.Size = new System.Drawing.Size(225, 18);

			this.lblStatus.Location = new System.Drawing.Point(3, 59);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(60, 19);
			this.lblStatus.Text = "Status:";

			this.lblProgress.Location = new System.Drawing.Point(3, 89);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(93, 16);
			this.lblProgress.Text = "Progress:";

			this.txtStatus.Location = new System.Drawing.Point(62, 57);
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.Size = new System.Drawing.Size(166, 21);
			this.txtStatus.ReadOnly = true;
			this.txtStatus.TabIndex = 6;

			// timTimer
			// 
			this.timTimer.Tick += new System.EventHandler(this.timTimer_Tick);
			this.timTimer.Interval = 20;

			// lbl
			// 
			this.lblBootloaderVersion.Location = new System.Drawing.Point(3, 171);
			this.lblBootloaderVersion.Name = "lblBootloaderVersion";
			this.lblBootloaderVersion.Size = new System.Drawing.Size(115, 16);
			this.lblBootloaderVersion.Text = "Version bootloader";

			// txt
			// 
			this.txtVersionBootloader.Location = new System.Drawing.Point(128, 169);
			this.txtVersionBootloader.Name = "txtVersionBootloader";
			this.txtVersionBootloader.Size = new System.Drawing.Size(100, 21);
			this.txtVersionBootloader.ReadOnly = true;
			this.txtVersionBootloader.TabIndex = 12;

			// lbl
			// 
			this.lblCurrentFirmware.Location = new System.Drawing.Point(3, 198);
			this.lblCurrentFirmware.Name = "lblCurrentFirmware";
			this.lblCurrentFirmware.Size = new System.Drawing.Size(115, 16);
			this.lblCurrentFirmware.Text = "Current firmware";

			// txt
			// 
			this.txtVersionCurrent.Location = new System.Drawing.Point(128, 196);
			this.txtVersionCurrent.Name = "txtVersionCurrent";
			this.txtVersionCurrent.Size = new System.Drawing.Size(100, 21);
			this.txtVersionCurrent.ReadOnly = true;
			this.txtVersionCurrent.TabIndex = 12;

			// lbl
			// 
			this.lblNewFirmware.Location = new System.Drawing.Point(3, 225);
			this.lblNewFirmware.Name = "lblNewFirmware";
			this.lblNewFirmware.Size = new System.Drawing.Size(115, 16);
			this.lblNewFirmware.Text = "New firmware";

			// txt
			// 
			this.txtVersionNew.Location = new System.Drawing.Point(128, 223);
			this.txtVersionNew.Name = "txtVersionNew";
			this.txtVersionNew.Size = new System.Drawing.Size(100, 21);
			this.txtVersionNew.ReadOnly = true;
			this.txtVersionNew.TabIndex = 12;

			// lbl
			// 
			this.lblHardwareVersion.Location = new System.Drawing.Point(3, 145);
			this.lblHardwareVersion.Name = "lblHardwareVersion";
			this.lblHardwareVersion.Size = new System.Drawing.Size(115, 16);
			this.lblHardwareVersion.Text = "Hardware version";

			// txt
			// 
			this.txtHardwareVersion.Location = new System.Drawing.Point(128, 142);
			this.txtHardwareVersion.Name = "txtHardwareVersion";
			this.txtHardwareVersion.Size = new System.Drawing.Size(100, 21);
			this.txtHardwareVersion.ReadOnly = true;
			this.txtHardwareVersion.TabIndex = 12;

			// 
			// frmFirmwareUpdate
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			ClientSize = new System.Drawing.Size(240, 268);
			ControlBox = false;
			this.Controls.Add(this.txtVersionNew);
			this.Controls.Add(this.lblNewFirmware);
			this.Controls.Add(this.txtHardwareVersion);
			this.Controls.Add(this.txtVersionCurrent);
			this.Controls.Add(this.lblCurrentFirmware);
			this.Controls.Add(this.txtVersionBootloader);
			this.Controls.Add(this.lblHardwareVersion);
			this.Controls.Add(this.lblBootloaderVersion);
			this.Controls.Add(this.txtStatus);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.proProgress);
			this.Controls.Add(this.txtFileName);
			this.Controls.Add(this.lblFileLoaded);
			this.Menu = this.mnuMain;
			this.Name = "frmFirmwareUpdate";
			this.Text = "Firmware update";
			this.Load += new System.EventHandler(this.frmFirmwareUpdate_Load);
			ResumeLayout(false);
		}


	}
}
