/*
 * Checks the English language file against the source code that reads it, and checks the XML
 * loader's error results. The first test climbs from the test directory to the GUI project and
 * collects every literal key passed to GetLanguageText outside test files. It then checks that
 * each key resolves, and that texts with placeholders accept their arguments. The theory writes
 * one small XML file per case and checks the code and message that LoadXMLsettings returns. The
 * last test shows that an unknown preferred language still loads English texts.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MDC4_GUI.Tests
{
    /// <summary>English.lang against the code that reads it, and LoadXMLsettings' error codes.</summary>
    public class LanguageFileTests
    {
        [Fact]
        public void EnglishLangHoldsEveryKeyTheCodeAsksForWithItsArguments()
        {
            string strSource = Gui.Dir;
            while (!File.Exists(Path.Combine(strSource, "MDC4_GUI", "frmGUI.cs"))) strSource = Path.GetDirectoryName(strSource);
            // Only a key of lowercase letters and digits, written as a literal directly inside
            // GetLanguageText("..."), is matched. Keys built at run time or passed in variables
            // are not counted. Paths containing "Tests" are skipped, so the test's own lookups
            // such as "nosuchkey" are left out.
            string[] astrKeys = Directory.GetFiles(strSource, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains("Tests"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetLanguageText\\(\"([a-z0-9]+)\"\\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToArray();
            // Pins the number of distinct literal keys in the source, so adding or removing such a
            // call makes this fail until the count is changed.
            Assert.Equal(94, astrKeys.Length);
            frmGUI fGUI = Gui.Start();
            try
            {
                // A missed lookup returns the key with a leading "?", as the last assertion shows,
                // so any such result means English.lang lacks that key.
                Assert.Empty(astrKeys.Where(k => fGUI.GetLanguageText(k).StartsWith("?")));
                // These texts pass only if they hold a {0} placeholder for the port name. A
                // placeholder numbered {1} or higher would make string.Format throw instead.
                foreach (string strKey in new[] { "comportopen", "cominvalidport", "comunableopen32", "comunableopence", "comunauthorized", "comunknownerr" })
                    Assert.Contains("/dev/ttyX", string.Format(fGUI.GetLanguageText(strKey), "/dev/ttyX"));
                foreach (string strKey in new[] { "erropensettings", "errsavesettings", "filedoesnotexist" })
                    Assert.Contains("reason", string.Format(fGUI.GetLanguageText(strKey), "reason"));
                // Fixes the exact layout of errormessage: {0} follows "Error 0x", then {1}, then a
                // newline and {2}.
                Assert.Equal("Error 0x8101: Value out of range\nSPEED out of range",
                    string.Format(fGUI.GetLanguageText("errormessage"), "8101", "Value out of range", "SPEED out of range"));
                Assert.Equal("?nosuchkey", fGUI.GetLanguageText("nosuchkey"));
            }
            finally
            {
                Gui.Stop(fGUI);
            }
        }

        /// <summary>
        /// Each case gives the XML content (null means no file is written), the expected return
        /// value and the start of the expected message. Two cases show rules the loader keeps.
        /// Language names clash regardless of case ('a' and 'A' give -5). A page whose menu
        /// attribute comes before name fails with -2 "No page defined". The last case, returning 1,
        /// shows that a control's parameter is matched regardless of case after parameters declared
        /// out of order.
        /// </summary>
        [Theory]
        [InlineData(null, -1, "File read error")]
        [InlineData("<guiitems><language>", -1, "File read error")]
        [InlineData("<guiitems><parameters><parameter name='A' type='float'/></parameters></guiitems>", -2, "Unknown type 'float'")]
        [InlineData("<guiitems><parameters><parameter name='A' colour='red'/></parameters></guiitems>", -3, "Unknown attribute 'colour'")]
        [InlineData("<guiitems><parameters><parameter name='A'><listitem text='x' size='1'/></parameter></parameters></guiitems>", -2, "Unknown attribute 'size'")]
        [InlineData("<guiitems><listitem text='x' value='1'/></guiitems>", -3, "No parameter defined")]
        [InlineData("<guiitems><language><lang name='a' text='x'/><lang name='A' text='y'/></language></guiitems>", -5, "Duplicate/error language entry 'A'")]
        [InlineData("<guiitems><language><lang name='a' text=''/></language></guiitems>", -6, "Blank language entry 'a'")]
        [InlineData("<guiitems><page name='P' menu='Other'/></guiitems>", -3, "Unknown menu 'Other'")]
        [InlineData("<guiitems><page menu='Basic' name='P'/></guiitems>", -2, "No page defined")]
        [InlineData("<guiitems><page name='P' size='2'/></guiitems>", -2, "Unknown attribute 'size'")]
        [InlineData("<guiitems><control type='header'/></guiitems>", -2, "No page defined")]
        [InlineData("<guiitems><parameters><parameter name='A'/></parameters><page name='P'><control type='numeric' parameter='B'/></page></guiitems>", -3, "Unknown parameter 'B'")]
        [InlineData("<guiitems version='2'><parameters><parameter name='B'/><parameter name='A'/></parameters><page name='P'><control type='numeric' parameter='a'/></page></guiitems>", 1, "")]
        public void LoadXMLsettingsGivesItsErrorCodes(string strXml, int intExpected, string strCause)
        {
            // One fixed temp path serves every case. It is deleted first, so a null case really
            // finds no file, and deleted again in finally.
            string strFile = Path.Combine(Path.GetTempPath(), "mdc4-broken.lang");
            File.Delete(strFile);
            if (strXml != null) File.WriteAllText(strFile, strXml);
            frmGUI fGUI = Gui.Start();
            try
            {
                string strGot = "";
                Assert.Equal(intExpected, fGUI.LoadXMLsettings(strFile, ref strGot));
                // Only the start of the message is compared. For the success case, "" matches
                // whatever text comes back.
                Assert.StartsWith(strCause, strGot);
            }
            finally
            {
                Gui.Stop(fGUI);
                File.Delete(strFile);
            }
        }

        [Fact]
        public void AMissingPreferredLanguageFallsBackToEnglish()
        {
            frmGUI fGUI = Gui.Start();
            try
            {
                // Preferences is the form's live preference object. The language is set back to
                // English in finally, before the form is stopped.
                fGUI.Preferences.strLanguage = "Klingon";
                // LoadXMLlanguage still returns 1 when the preferred language file does not exist,
                // and the texts then come from English.
                Assert.Equal(1, fGUI.LoadXMLlanguage());
                Assert.Equal("Exit", fGUI.GetLanguageText("exit"));
            }
            finally
            {
                fGUI.Preferences.strLanguage = "English";
                Gui.Stop(fGUI);
            }
        }
    }
}
