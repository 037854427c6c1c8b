using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>Firmware files and the update against the stand-in's bootloader.</summary>
    public class FirmwareTests
    {
        /// <summary>
        /// Writes S3 records of 32 bytes for the image: bytes 8, 12 and 24 of the first block hold
        /// the new version, the hardware it is for and an address; 0xFFFA0000 onwards.
        /// </summary>
        static string MakeFirmware(uint uiVersion, uint uiHardware, int iLength, string strCorruptAfter = null)
        {
            byte[] abImage = new byte[iLength];
            // Each byte is its index times 7, cut to a byte, so any byte can be predicted: byte
            // 255 holds 1785 & 0xFF = 249.
            for (int i = 0; i < iLength; i++) abImage[i] = (byte)(i * 7);
            // BitConverter uses the machine's byte order; the test below expects little endian, so
            // 0x01030007 is written as 07 00 03 01.
            BitConverter.GetBytes(uiVersion).CopyTo(abImage, 8);
            BitConverter.GetBytes(uiHardware).CopyTo(abImage, 12);
            BitConverter.GetBytes(0xFFFA0100u).CopyTo(abImage, 24);
            StringBuilder sb = new StringBuilder("S00600004844521B\r\n");
            for (int iOffset = 0; iOffset < iLength; iOffset += 32)
            {
                // The count byte covers 4 address bytes, the data and 1 checksum byte: 32 data
                // bytes give 37, and a last record of 16 bytes gives 21.
                List<byte> lstRecord = new List<byte> { (byte)(Math.Min(32, iLength - iOffset) + 5) };
                uint uiAddress = 0xFFFA0000u + (uint)iOffset;
                lstRecord.AddRange(new[] { (byte)(uiAddress >> 24), (byte)(uiAddress >> 16), (byte)(uiAddress >> 8), (byte)uiAddress });
                for (int i = iOffset; i < Math.Min(iLength, iOffset + 32); i++) lstRecord.Add(abImage[i]);
                byte bSum = 0;
                foreach (byte b in lstRecord) bSum += b;
                // The checksum is the ones' complement of the low byte of the sum of the count,
                // address and data bytes.
                lstRecord.Add((byte)~bSum);
                string strLine = "S3" + BitConverter.ToString(lstRecord.ToArray()).Replace("-", "");
                // Only the record whose address equals the given hex value gets its two checksum
                // digits replaced by 00.
                if (strCorruptAfter != null && uiAddress == Convert.ToUInt32(strCorruptAfter, 16))
                    strLine = strLine.Substring(0, strLine.Length - 2) + "00";
                sb.Append(strLine + "\r\n");
            }
            sb.Append("S70500000000FA\r\n");
            // The GUID in the name keeps files from different tests or runs apart.
            string strFile = Path.Combine(Path.GetTempPath(), "mdc4-" + Guid.NewGuid().ToString("N") + ".firm");
            File.WriteAllText(strFile, sb.ToString());
            return strFile;
        }

        [Fact]
        public void GetFirmwareDataCutsBlocksFillsGapsAndStopsAtABadChecksum()
        {
            // 0x210 bytes make 17 records over two 256-byte blocks, and the record at 0xFFFA0120
            // has a bad checksum.
            string strFile = MakeFirmware(0x01030007, 0x01000000, 0x210, "FFFA0120");
            frmGUI fGUI = Gui.Start();
            try
            {
                // Blocks are indexed by address bits 8 to 23, so 0xFFFA0000 is at 0xFA00 and
                // 0xFFFA0100 at 0xFA01.
                clsDataBlock[] dbData = (clsDataBlock[])Gui.Call(fGUI, "GetFirmwareData", strFile);
                Assert.Equal(65536, dbData.Length);
                Assert.Equal(2u, Gui.Get<uint>(fGUI, "uiBlockCount"));
                Assert.Equal(0xFFFA0000u, dbData[0xFA00].Address);
                Assert.Equal(0xFFFA0100u, dbData[0xFA01].Address);
                Assert.Null(dbData[0xFA02]);
                Assert.Equal(unchecked((byte)(255 * 7)), dbData[0xFA00].Data[255]);
                // Bytes 8 to 11 of the first block hold the version 0x01030007, least significant
                // byte first.
                Assert.Equal(new byte[] { 7, 0, 3, 1 }, new ArraySegment<byte>(dbData[0xFA00].Data, 8, 4));
                // Reading stopped at the record for 0xFFFA0120, so the rest of that block stays 0xFF.
                Assert.Equal(unchecked((byte)(0x11F * 7)), dbData[0xFA01].Data[0x1F]);
                // Offset 0x20 is where the bad record's data would have gone, so it keeps the 0xFF
                // fill.
                Assert.Equal(0xFF, dbData[0xFA01].Data[0x20]);
                Assert.Equal(0xFF, dbData[0xFA01].Data[255]);
            }
            finally
            {
                Gui.Stop(fGUI);
                File.Delete(strFile);
            }
        }

        /// <summary>
        /// Works like Open, but through the firmware update menu, which reads the answered file
        /// dialog.
        /// </summary>
        static void Update(frmGUI fGUI, string strFile)
        {
            FileDialogs.Answer(Gui.Get<OpenFileDialog>(fGUI, "ofdOpenDialog"), strFile);
            Gui.Get<MenuItem>(fGUI, "mnuUpdateFirmware").PerformClick();
        }

        [Fact]
        public void UpdateRunsFromInitialiseToCompletedAndTheControllerReportsTheNewVersion()
        {
            string strFile = MakeFirmware(0x01030007, 0x01000000, 0x200);
            try
            {
                // No declines saving the settings to a file before the update.
                Controller.Run(DialogResult.No, (fGUI, mb) =>
                {
                    Update(fGUI, strFile);
                    Assert.Contains("Save file: Save the current settings to a file before updating the firmware?", mb.Shown);
                    Assert.Contains("Firmware update: Target started", mb.Shown);
                    Assert.False(fGUI.spSerial.IsOpen);

                    // Connecting again and logging in reads the version of the new image.
                    Assert.True(Gui.WaitFor(() => fGUI.ssSettingState == frmGUI.teSettingState.eGettingParameters));
                    fGUI.LoginSettings.blnLoginRequest = true;
                    Gui.Get<MenuItem>(fGUI, "mnuConnect").PerformClick();
                    // The version 0x01030007 written by MakeFirmware shows as v1.03.0007.
                    Assert.True(Gui.WaitFor(() => Gui.Get<clsParameterCollection>(fGUI, "colParameters").Find("SoftwareVersionEM").Present() == "v1.03.0007", 20000));
                });
            }
            finally
            {
                File.Delete(strFile);
            }
        }

        [Fact]
        public void InvalidFilesAndImagesForOtherHardwareAreRefused()
        {
            // A single block is refused as invalid, while the other image differs only in its
            // hardware value.
            string strOneBlock = MakeFirmware(0x01030007, 0x01000000, 0x100);
            string strOtherHardware = MakeFirmware(0x01030007, 0x02000000, 0x200);
            try
            {
                Controller.Run(DialogResult.No, (fGUI, mb) =>
                {
                    Update(fGUI, strOneBlock);
                    Assert.Contains("Update firmware: This is not a valid firmware file.", mb.Shown);
                    Update(fGUI, strOtherHardware);
                    Assert.Contains("Firmware update: Firmware is not for this hardware", mb.Shown);
                });
            }
            finally
            {
                File.Delete(strOneBlock);
                File.Delete(strOtherHardware);
            }
        }

        /// <summary>Sets the update dialog's state by its name.</summary>
        static void SetState(frmFirmwareUpdate fFirmware, string strState)
        {
            // The state enum is private and nested, so it is found by reflection and parsed from
            // its name.
            Type tState = typeof(frmFirmwareUpdate).GetNestedType("teFirmwareState", System.Reflection.BindingFlags.NonPublic);
            Gui.Set(fFirmware, "eState", Enum.Parse(tState, strState));
        }

        /// <summary>Hands the update dialog one event, named as in teEventType.</summary>
        static void Raise(frmFirmwareUpdate fFirmware, string strEvent)
        {
            Type tEvent = typeof(frmFirmwareUpdate).GetNestedType("teEventType", System.Reflection.BindingFlags.NonPublic);
            // DoUpdateFirmware takes one teEventType value and advances the dialog's state
            // machine.
            Gui.Call(fFirmware, "DoUpdateFirmware", Enum.Parse(tEvent, strEvent));
        }

        [Fact]
        public void UnansweredProbesAreSentAgainAndThenThePortIsClosedToReopen()
        {
            Controller.Run(DialogResult.OK, (fGUI, mb) =>
            {
                fGUI.ssSettingState = frmGUI.teSettingState.eFirmwareUpdate;
                // The dialog gets a one-entry block array, which is enough because no data is sent
                // here.
                frmFirmwareUpdate fFirmware = new frmFirmwareUpdate(fGUI, "x.firm", fGUI.spSerial, new clsDataBlock[1], 1);
                SetState(fFirmware, "CheckActive");
                Gui.Set(fFirmware, "iCheckBootloader", 5u);
                // Timer events only, as when the target does not answer: five probes, 5 ticks
                // apart, and then the port is closed to be opened again.
                for (int i = 0; i < 60 && Gui.Get<object>(fFirmware, "eState").ToString() == "CheckActive"; i++)
                    Raise(fFirmware, "eTimer");
                // The loop stops after 60 ticks at most, well beyond the 25 that five probes 5
                // ticks apart need.
                Assert.Equal("WaitClosed", Gui.Get<object>(fFirmware, "eState").ToString());
                Assert.Equal(0u, Gui.Get<uint>(fFirmware, "iCheckBootloader"));
                Assert.False(fGUI.spSerial.IsOpen);
                fFirmware.Dispose();
            });
        }

        [Fact]
        public void AWrongCrcGetsNAndEndsInTheErrorState()
        {
            Controller.Run(DialogResult.OK, (fGUI, mb) =>
            {
                fGUI.ssSettingState = frmGUI.teSettingState.eFirmwareUpdate;
                fGUI.spSerial.Write("BOOTLOADER = 1\r\n");
                Gui.Pump(300);
                // The reply to that line is discarded, so the reads below see only the
                // bootloader's answers.
                fGUI.spSerial.ReadExisting();

                // An erase frame with the CRC of the program's own routine, then one byte off.
                frmFirmwareUpdate fFirmware = new frmFirmwareUpdate(fGUI, "x.firm", fGUI.spSerial, new clsDataBlock[1], 1);
                byte[] abFrame = { 0x65, 0xFA, 0x00, 0x00, 0, 0 };
                // The CRC is reset and then fed the four frame bytes; its high byte goes into byte
                // 4 and its low byte into byte 5.
                fFirmware.NewCRC();
                for (int i = 0; i < 4; i++) fFirmware.ProcessByteCRC(abFrame[i]);
                abFrame[4] = (byte)(fFirmware.GetCRC() >> 8);
                abFrame[5] = (byte)fFirmware.GetCRC();
                fGUI.spSerial.Write(abFrame, 0, 6);
                Assert.True(Gui.WaitFor(() => fGUI.spSerial.BytesToRead >= 6));
                Assert.Equal("ASDONE", fGUI.spSerial.ReadExisting());
                // Flipping the lowest bit of the CRC makes the same frame fail its check.
                abFrame[5] ^= 1;
                fGUI.spSerial.Write(abFrame, 0, 6);
                Assert.True(Gui.WaitFor(() => fGUI.spSerial.BytesToRead >= 1));
                string strReply = fGUI.spSerial.ReadExisting();
                Assert.Equal("N", strReply);

                // The update dialog takes that reply to an erase as a communication error.
                SetState(fFirmware, "EraseAcknowledge");
                // The reply is placed where the serial handler would leave it before the received
                // event is raised.
                Gui.Set(fFirmware, "strCommReceived", strReply);
                Raise(fFirmware, "eSerialReceived");
                Assert.Equal("Error", Gui.Get<object>(fFirmware, "eState").ToString());
                Assert.Equal("Communication error", Gui.Get<TextBox>(fFirmware, "txtStatus").Text);
                fFirmware.Dispose();
            });
        }
    }
}
