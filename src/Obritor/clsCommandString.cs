using System;
using System.Collections.Generic;
using System.Text;

namespace Obritor
{
    /// <summary>
    /// String buffer made to buffer command replies from the serial port
    /// </summary>
    class clsCommandString
    {
        private StringBuilder strBuffer;
        /// <summary>
        /// Holds the last CR or LF taken by GetLine, so the other half of a CR LF or LF CR pair can
        /// be dropped. (char)0 means none is pending.
        /// </summary>
        private char chrNewLineChar;

        /// <summary>
        /// Initialise string buffer
        /// </summary>
        public clsCommandString()
        {
            // AddBuffer keeps the length at or below 16383, inside this capacity.
            strBuffer = new StringBuilder(16384);
            chrNewLineChar = (char)0;
        }

        /// <summary>
        /// Add (new) string to buffer
        /// </summary>
        /// <param name="strNew">String to become added to buffer</param>
        public bool AddBuffer(string strNew)
        {
            int intLength;
            int intNewLen;

            //Add to buffer: Only 1 process at the time
            lock (strBuffer)
            {
                intNewLen = strNew.Length;
                intLength = strBuffer.Length;

                //Reduce stringbuilder size
                if (intLength + intNewLen > 16383)
                {
                    // Drops the oldest characters so that the length after appending is exactly
                    // 16383. Example: 16000 held plus 500 new removes 117.
                    strBuffer.Remove(0, intLength + intNewLen - 16383);
                }

                strBuffer.Append(strNew);
            }
            return true;
        }

        /// <summary>
        /// Locate complete line (Single CR, single LF or CR LF). Remove CR/LF. Return null if no lines in buffer
        /// </summary>
        /// <returns>complete line</returns>
        public string GetLine()
        {
            int intPos;
            string strLine;
            char[] chrNewLine = { '\n', '\r' };

            //Make sure only 1 process at the time reads from/writes to buffer
            lock (strBuffer)
            {
                //Remove subsequent CR or LF if no send characters have arrived yet
                if (strBuffer.Length > 0 && chrNewLineChar != (char)0)              //(char)0 means "not defined"
                {
                    // Only a different terminator is dropped, so CR CR or LF LF still yields an
                    // empty line. Example: "A\r\nB\n" gives "A", then the LF is dropped, then "B".
                    if (strBuffer[0] == '\n' | strBuffer[0] == '\r')                //Character position: Start at 0
                    {
                        if (strBuffer[0] != chrNewLineChar)
                        {
                            strBuffer.Remove(0, 1);                                 //Remove only 1 character
                            // Reset so that the next terminator ends a line instead of being
                            // eaten.
                            chrNewLineChar = (char)0;                               //First begin to count again
                        }
                    }
                }

                // The lock serialises this with AddBuffer, which may run on another thread such as
                // a serial receive handler.
                intPos = strBuffer.ToString().IndexOfAny(chrNewLine);           //Search both CR and LF
                //Return line and y or n: Command complete? (Position is 0-based)
                if (intPos >= 0)        //Complete line in buffer
                {
                    strLine = strBuffer.ToString(0, intPos);                       //Get line from buffer
                    chrNewLineChar = strBuffer[intPos];                             //Get CR or LF character
                    // Only one terminator is removed here. Its partner is handled at the start of
                    // the next call, even if it arrives later.
                    strBuffer.Remove(0, intPos + 1);                        //Remove line and 1 CR or LF only
                }
                else
                {
                    // No complete line yet; partial text stays in the buffer for later calls.
                    strLine = null;
                }
            }
            return strLine;
        }

    }
}
