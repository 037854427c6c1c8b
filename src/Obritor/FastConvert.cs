using System;

namespace Obritor
{
    /// <summary>
    /// Provides a number of simple static routines for performing fast
    /// conversions from ASCII encoded numeric string values to their
    /// corresponding internal numeric values.
    /// </summary>
    /// <remarks>Most of these functions return as their default value the
    /// value passed in as <c>iDefault</c> if the value of <c>sValue</c> is null, an empty string or
    /// otherwise cannot be converted to a valid number. Consult the specific
    /// routine to determine ranges used for input as well as in determining
    /// whether or not the value of <c>sValue</c> is considered valid.</remarks>

    public class FastConvert
    {
        /// <summary>
        /// Converts a string to an Int64 using the specified default.
        /// </summary>
        /// <param name="sValue">String representation of integral number.</param>
        /// <param name="iDefault">Default for return value if <c>sValue</c> cannot be converted. See remarks</param>
        /// <returns>The value of <c>sValue</c> as an <c>Int64</c> if successful, or <c>iDefault</c> if not.</returns>
        /// <remarks>The default value for sValue may be returned in any of the following cases:
        /// <ul>
        /// <li><c>sValue</c> is null</li><li><c>sValue</c>is empty (zero-length) or otherwise cannot be converted.</li>
        /// <li><c>sValue</c> may be a negative number and can range from -2147483648 to +4294967295. Range outside this range will
        /// result in the value of <c>iDefault</c> being returned.</li>

        /// </ul>
        /// <p>Only numeric and whitespace characters are permitted; any other
        /// character results in the value of <c>iDefault</c> being returned.</p>
        /// </remarks>
        /// <example>Some examples of inputs and their corresponding output values:
        /// <list type="table">
        /// <listheader><term>Input</term><term>Output</term></listheader>
        /// <item><term>"231230331"</term><term>231230331</term></item>
        /// <item><term>"asdf"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"-3927872"</term><term>-3927872</term></item>
        /// <item><term>"-3456b23"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"345d456"</term><term><c>iDefault</c> value</term></item>
        /// </list>
        /// </example>
        public static Int64 GetInt64(string sValue, Int64 iDefault)
        {
            // iVal stays at iDefault unless the whole string parses: a digit sets bChange, and
            // every rejection path clears it, so a string without digits gives iDefault too.
            Int64 iVal = iDefault;
            Int64 i64 = 0;
            int iOffset = 0;
            bool bNeg = false;
            // A null sValue never enters the loop, because bContinue is tested before
            // sValue.Length is read.
            bool bContinue = (sValue != null);
            bool bChange = false;


            // Only a single leading minus sign is accepted. A minus sign anywhere else counts as
            // an invalid character.
            if ((sValue != null) && (sValue.Length > 0) && (sValue[0] == '-'))
            {
                iOffset++;
                bNeg = true;
            }

            // Digits are accumulated as an unsigned magnitude and the sign is applied after the
            // loop.
            while (bContinue == true && iOffset < sValue.Length)
            {
                if (sValue[iOffset] >= '0' && sValue[iOffset] <= '9')
                {
                    // For example, "42" becomes (0*10+4)*10+2 = 42.
                    i64 = (i64 * 10) + (sValue[iOffset] - '0');
                    bChange = true;

                    // Stopping as soon as the magnitude passes 4294967295 keeps i64 from
                    // overflowing on long digit strings.
                    if (i64 > 4294967295)
                    {
                        bChange = false;
                        bContinue = false;
                    }
                }
                else if (sValue[iOffset] != ' ' && sValue[iOffset] != '\t')
                {
                    bChange = false;
                    bContinue = false;
                }

                iOffset++;
            }

            if (bNeg == true)
            {
                i64 = -i64;
                // Negative results below -2147483648 are rejected and return iDefault. The clamp
                // only leaves i64 in a defined state.
                if (i64 < -2147483648)
                {
                    i64 = -2147483648;
                    bChange = false;
                }

            }
			else if(i64 > 4294967295)
			{
				i64 = 4294967295;
			}
			


            if (bChange == true)
                iVal = i64;

            return iVal;
        }

        /// <summary>
        /// Converts a string to an Int32 using the specified default.
        /// </summary>
        /// <param name="sValue">String representation of integral number.</param>
        /// <param name="iDefault">Default for return value if <c>sValue</c> cannot be converted. See remarks</param>
        /// <returns>The value of <c>sValue</c> as an <c>Int32</c> if successful, or <c>iDefault</c> if not.</returns>
        /// <remarks>The default value for sValue may be returned in any of the following cases:
        /// <ul>
        /// <li><c>sValue</c> is null</li><li><c>sValue</c>is empty (zero-length) or otherwise cannot be converted.</li>
        /// <li><c>sValue</c> may be a negative number and can range from -2147483648 to +2147483647. Range outside this range 
        /// will result in the value of <c>iDefault</c> being returned.</li>

        /// </ul>
        /// <p>Only numeric and whitespace characters are permitted; any other
        /// character results in the value of <c>iDefault</c> being returned.</p>
        /// </remarks>
        /// <example>Some examples of inputs and their corresponding output values:
        /// <list type="table">
        /// <listheader><term>Input</term><term>Output</term></listheader>
        /// <item><term>"231230331"</term><term>231230331</term></item>
        /// <item><term>"asdf"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"-3927872"</term><term>-3927872</term></item>
        /// <item><term>"-3456b23"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"345d456"</term><term><c>iDefault</c> value</term></item>
        /// </list>
        /// </example>
        public static Int32 GetInt32(string sValue, Int32 iDefault)
        {
			// Anything GetInt64 rejects already comes back as iDefault, so only the upper Int32
			// limit needs checking here.
			Int64 iVal = GetInt64(sValue, iDefault);
			
			// Values from 2147483648 to 4294967295 pass GetInt64 but do not fit in Int32, so they
			// fall back to iDefault.
			if(iVal > 2147483647)
				iVal = iDefault;

            return (Int32 )iVal;
        }

        /// <summary>
        /// Converts a string to an UInt32 using the specified default.
        /// </summary>
        /// <param name="sValue">String representation of integral number.</param>
        /// <param name="iDefault">Default for return value if <c>sValue</c> cannot be converted. See remarks</param>
        /// <returns>The value of <c>sValue</c> as an <c>UInt32</c> if successful, or <c>iDefault</c> if not.</returns>
        /// <remarks>The default value for sValue may be returned in any of the following cases:
        /// <ul>
        /// <li><c>sValue</c> is null</li><li><c>sValue</c>is empty (zero-length) or otherwise cannot be converted.</li>
        /// <li><c>sValue</c> can range from 0 to +4294967295. Range outside this range (including negative numbers)
        /// will result in the value of <c>iDefault</c> being returned.</li>

        /// </ul>
        /// <p>Only numeric and whitespace characters are permitted; any other
        /// character results in the value of <c>iDefault</c> being returned.</p>
        /// </remarks>
        /// <example>Some examples of inputs and their corresponding output values:
        /// <list type="table">
        /// <listheader><term>Input</term><term>Output</term></listheader>
        /// <item><term>"231230331"</term><term>231230331</term></item>
        /// <item><term>"asdf"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"-3927872"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"-3456b23"</term><term><c>iDefault</c> value</term></item>
        /// <item><term>"345d456"</term><term><c>iDefault</c> value</term></item>
        /// </list>
        /// </example>
        public static UInt32 GetUInt32(string sValue, UInt32 iDefault)
        {
            // GetInt64 can return negatives down to -2147483648. Those fall back to iDefault
            // below, so the cast to UInt32 never sees a negative value.
            Int64 iVal = GetInt64(sValue, iDefault);

            if (iVal < 0)
                iVal = iDefault;

            return (UInt32 )iVal;
        }
        /// <summary>
        /// Converts a hexadecimal value encoded as a string to a byte value held in a UInt32
        /// </summary>
        /// <param name="strValue">String representation of a hexadecimal value.</param>
        /// <returns>If strValue is null, empty, otherwise invalid or greater than 0xff, zero is returned.
        /// Otherwise, the value of strValue is expanded, as long as it is composed only
        /// of hexadecimal digits, into a UInt32</returns>
        public static UInt32 GetHexByte(string strValue)
        {
            // Values up to 0xffffffff arrive here, so the cast does not truncate. Anything above
            // 0xff is mapped to zero.
            UInt32 iVal = (UInt32 )GetHexNumber(strValue);

            if (iVal > 0xff)
                iVal = 0;

            return iVal;
        }
        /// <summary>
        /// Converts a hexadecimal value encoded as a string to a UInt32
        /// </summary>
        /// <param name="strValue">String representation of a hexadecimal value.</param>
        /// <param name="iOffset">Starting offset into <c>strValue</c>.</param>
        /// <param name="uiLength">Count of chars to process in <c>strValue></c>.</param>
        /// <returns>If strValue is null, empty, or otherwise invalid, zero is returned.
        /// Otherwise, the value of strValue is expanded, as long as it is composed only
        /// of hexadecimal digits, into a UInt32</returns>
        /// <remarks>This routine stops when either of the following conditions occurs first:
        /// <list type="bullet">
        /// <item>uiLength characters of strValue from iOffset have been processed.</item>
        /// <item>The end of strValue is reached.</item>
        /// </list>
        /// A character that is not a valid hex digit, or a value above 0xffffffff,
        /// results in zero being returned.</remarks>
        public static UInt64 GetHexNumber(ref string strValue, int iOffset, uint uiLength)
        {
            UInt64 iVal = 0;

            // An offset at or past the end of the string returns zero without reading a character.
            bool bContinue = (strValue != null && strValue.Length > iOffset);
			

            while (bContinue)
            {
				// Upper- and lower-case hex digits are both accepted. For example, "1aF" gives
				// 0x1AF = 431.
				uint uit = strValue[iOffset];

                if(uit >= '0' && uit <= '9')
                {
                    iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - '0'));
                } 
                else if (uit >= 'A' && uit <= 'F')
				{
					iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - 'A') + 10);
				}
				else if (uit >= 'a' && uit <= 'f')
				{
                    iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - 'a') + 10);
				}
				else
				{
					// Any invalid character discards the digits read so far rather than returning
					// a partial value.
					bContinue = false;
                    iVal = 0;
				}
				
				
				// The value is checked after every digit, so it can never grow beyond 36 bits
				// before being rejected.
				if(iVal > 0xffffffff)
				{                        
                    iVal = 0;
					bContinue = false;
				}
								
                iOffset += 1;
                if (iOffset >= strValue.Length)
                    bContinue = false;

                // uiLength is unsigned, so it counts down the characters still allowed from
                // iOffset.
                uiLength--;
                if (uiLength == 0)
                    bContinue = false;
            }

            return (iVal);
        }

        /// <summary>
        /// Converts a hexadecimal value encoded as a string to a UInt32
        /// </summary>
        /// <param name="strValue">String representation of a hexadecimal value.</param>
        /// <returns>If strValue is null, empty, or otherwise invalid, zero is returned.
        /// Otherwise, the value of strValue is expanded, as long as it is composed only
        /// of hexadecimal digits, into a UInt32</returns>
        /// <remarks>A character that is not a valid hex digit, or a value above 0xffffffff,
        /// results in zero being returned.</remarks>
        public static UInt64 GetHexNumber(string strValue)
        {
            UInt64 iVal = 0;
            int iOffset = 0;
            // Null or empty input returns zero.
            bool bContinue = (strValue != null && strValue.Length > 0);

            while (bContinue)
            {
				uint uit = strValue[iOffset];

                if(uit >= '0' && uit <= '9')
                {
                    iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - '0'));
                } 
                else if (uit >= 'A' && uit <= 'F')
				{
					iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - 'A') + 10);
				}
				else if (uit >= 'a' && uit <= 'f')
				{
                    iVal = (iVal<<4) + ((ulong)(strValue[iOffset] - 'a') + 10);
				}
				else
				{
					bContinue = false;
                    iVal = 0;
				}
				
				
				// A ninth significant hex digit pushes the value above 0xffffffff, and the result
				// becomes zero.
				if(iVal > 0xffffffff)
				{
                    iVal = 0;
					bContinue = false;
				}
								
                iOffset += 1;
                if (iOffset >= strValue.Length)
                    bContinue = false;

            }

            return (iVal);
        }
    }
}
