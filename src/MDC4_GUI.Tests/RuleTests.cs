/*
 * Pins the behaviour of the Obritor helpers that parsing and display rest on. These are
 * FastConvert's number parsing, clsCommandString's line splitting and size limit, clsParameter's
 * value handling per type, and Dimensions' layout scaling. Each test builds its own objects,
 * except the Dimensions test, which changes static values and restores the 96-dpi layout in
 * finally.
 */
using Obritor;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>The conversions, line buffer, parameter values and layout that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// GetInt64 drops spaces and tabs anywhere in the text (" 4 2\t" gives 42). It accepts
        /// values from -2147483648 up to 4294967295. It returns the given default, -9 here, for
        /// anything out of that range, any non-digit, null, empty or blank text, or a lone minus.
        /// </summary>
        [Theory]
        [InlineData("231230331", 231230331L)]
        [InlineData("-3927872", -3927872L)]
        [InlineData(" 4 2\t", 42L)]
        [InlineData("4294967295", 4294967295L)]
        [InlineData("4294967296", -9L)]
        [InlineData("-2147483648", -2147483648L)]
        [InlineData("-2147483649", -9L)]
        [InlineData("345d456", -9L)]
        [InlineData(null, -9L)]
        [InlineData("", -9L)]
        [InlineData("-", -9L)]
        [InlineData(" ", -9L)]
        public void FastConvertGetInt64AcceptsDigitsInItsRange(string strValue, long lngExpected)
        {
            Assert.Equal(lngExpected, FastConvert.GetInt64(strValue, -9));
        }

        [Fact]
        public void FastConvertNarrowsAndReadsHex()
        {
            // GetInt32 narrows further: 2147483648 is inside GetInt64's range but not Int32's, so
            // the default -1 comes back. GetUInt32 likewise gives its default for a negative
            // value.
            Assert.Equal(-1, FastConvert.GetInt32("2147483648", -1));
            Assert.Equal(2147483647, FastConvert.GetInt32("2147483647", -1));
            Assert.Equal(7u, FastConvert.GetUInt32("-1", 7));
            // Hex digits are read in either case. A non-hex character or more than eight digits
            // returns 0.
            Assert.Equal(0x1AFUL, FastConvert.GetHexNumber("1aF"));
            Assert.Equal(0UL, FastConvert.GetHexNumber("1G"));
            Assert.Equal(0UL, FastConvert.GetHexNumber("100000000"));
            string strLine = "ERROR (0x8101): SPEED";
            // The ref overload reads 4 characters from index 9, which is the '8' right after "0x"
            // in "ERROR (0x8101): SPEED".
            Assert.Equal(0x8101UL, FastConvert.GetHexNumber(ref strLine, 9, 4));
            // GetHexByte gives 0 for more than two digits.
            Assert.Equal(0u, FastConvert.GetHexByte("100"));
            Assert.Equal(0xFEu, FastConvert.GetHexByte("fe"));
        }

        [Fact]
        public void CommandStringSplitsLinesOnEachKindOfLineEnd()
        {
            clsCommandString csBuffer = new clsCommandString();
            // CR LF, LF, LF CR and a lone CR each end one line, so "C\n\rD" yields C then D with
            // no empty line between. The closing "\r\r" yields D and then an empty line, because
            // the second CR has no LF to pair with.
            csBuffer.AddBuffer("A\r\nB\nC\n\rD\r\r");
            Assert.Equal("A", csBuffer.GetLine());
            Assert.Equal("B", csBuffer.GetLine());
            Assert.Equal("C", csBuffer.GetLine());
            Assert.Equal("D", csBuffer.GetLine());
            Assert.Equal("", csBuffer.GetLine());
            csBuffer.AddBuffer("par");
            // Text with no line end stays buffered: GetLine returns null, unlike the "" returned
            // for a completed empty line.
            Assert.Null(csBuffer.GetLine());
            // The LF of a CR LF pair that arrives later is still dropped.
            csBuffer = new clsCommandString();
            csBuffer.AddBuffer("X\r");
            Assert.Equal("X", csBuffer.GetLine());
            csBuffer.AddBuffer("\nY = 1\r\n");
            Assert.Equal("Y = 1", csBuffer.GetLine());
        }

        [Fact]
        public void CommandStringKeepsTheNewest16383Characters()
        {
            clsCommandString csBuffer = new clsCommandString();
            // The buffer keeps the newest 16383 characters. The two adds hold 16001 + 501 = 16502
            // characters, so 119 are dropped from the front, leaving 16000 - 119 = 15881 'a's.
            csBuffer.AddBuffer(new string('a', 16000) + "\n");
            csBuffer.AddBuffer(new string('b', 500) + "\n");
            Assert.Equal(new string('a', 15881), csBuffer.GetLine());
            Assert.Equal(new string('b', 500), csBuffer.GetLine());
        }

        [Fact]
        public void ParameterReadWriteAndSendValueFollowItsType()
        {
            clsParameterCollection colParameters = new clsParameterCollection();
            // A string value is stored with its quotes. Present strips them for display, while
            // Write and SendValue keep them.
            clsParameter pString = colParameters.Add("Name", eParameterTypes.String, "\"Hall A\"");
            Assert.Equal("Hall A", pString.Present());
            Assert.Equal("\"Hall A\"", pString.Write());
            Assert.Equal("\"Hall A\"", pString.SendValue());

            clsParameter pNumber = colParameters.Add("Speed", eParameterTypes.Numeric, "007");
            // Present shows the numeric value without leading zeros. Reading non-numeric text sets
            // Number to 0.
            Assert.Equal("7", pNumber.Present());
            pNumber.Read("fast");
            Assert.Equal(0, pNumber.Number);

            clsParameter pList = colParameters.Add("Mode", eParameterTypes.List, "x");
            // For a list parameter, text that is not a number gives Number -1.
            Assert.Equal(-1, pList.Number);
            pList.AddItem(new clsComboItem("Auto", 1, "AUTO"));
            pList.AddItem(new clsComboItem("Manual", 2, ""));
            pList.Read("1");
            // SendValue uses the matching item's send text when it has one ("AUTO"). Otherwise it
            // sends the number: "2" for an item with a blank send text, "5" for a value with no
            // item. Write always stores the number.
            Assert.Equal("AUTO", pList.SendValue());
            Assert.Equal("1", pList.Write());
            Assert.Equal("Auto", pList.ListText);
            pList.Read("2");
            Assert.Equal("2", pList.SendValue());
            pList.Read("5");
            Assert.Equal("5", pList.SendValue());

            // A named list comes before the parameter's own items.
            clsNamedList nlModes = new clsNamedList("Modes");
            nlModes.AddItem(new clsComboItem("Night", 2, "NIGHT"));
            // With the named list set, value 2 resolves to "NIGHT" and "Night" rather than to the
            // parameter's own item "Manual".
            pList.NamedList = nlModes;
            pList.Read("2");
            Assert.Equal("NIGHT", pList.SendValue());
            Assert.Equal("Night", pList.ListText);

            colParameters.SortParameters();
            // After SortParameters, Find matches a whole name regardless of case ("SPEED" finds
            // "Speed"), but a prefix such as "Spee" finds nothing.
            Assert.Same(pNumber, colParameters.Find("SPEED"));
            Assert.Null(colParameters.Find("Spee"));
        }

        [Fact]
        public void DimensionsRescaleToPageWidthAndDpi()
        {
            try
            {
                // The scroll bar width, 16, comes from GetSystemMetrics.
                Dimensions.Rescale(96, 240);
                // At 96 dpi on a 240-pixel page, boxes start at half the width. The unit box gets
                // what is left of that half after the scroll bar and the units label, so UnitsLeft
                // = 120 + 64 = 184.
                Assert.Equal(120, Dimensions.BoxLeft);
                Assert.Equal(101, Dimensions.BoxNoUnitWidth);
                Assert.Equal(64, Dimensions.BoxUnitWidth);
                Assert.Equal(184, Dimensions.UnitsLeft);
                Assert.Equal(218, Dimensions.HeaderWidth);
                Assert.Equal(216, Dimensions.Button3Width);
                // At 120 dpi, heights and label widths grow, but BoxLeft stays at half the page,
                // so the unit box shrinks to 120 - 16 - 50 = 54.
                Dimensions.Rescale(120, 240);
                Assert.Equal(26, Dimensions.BoxHeight);
                Assert.Equal(50, Dimensions.UnitsWidth);
                Assert.Equal(120 - 16 - 50, Dimensions.BoxUnitWidth);
            }
            finally
            {
                // Dimensions is static, so the 96-dpi layout is restored for any test that runs
                // afterwards.
                Dimensions.Rescale(96, 240);
            }
        }
    }
}
