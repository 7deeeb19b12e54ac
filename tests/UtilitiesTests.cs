/*
 * Checks the INI reader, the connection-string and UNC-path helpers, hex decoding, short paths,
 * and the cache sizes and stratum name that ConfigurationManager reports. The stratum test changes
 * shared static state, and its finally block sets the stratum back to CORE.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;
using Xunit;

namespace QBLanShareSvc.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void IniReader_FindsAKeyOnlyInItsSectionBeforeABlankLine()
        {
            string iniFile = Path.GetTempFileName();
            // The file has the key in two sections, writes it in a different case, gives a value
            // that holds a second '=', and puts a blank line before Late.
            File.WriteAllLines(iniFile, new[] { "[OTHER]", "Key=other", "[SECTION]", "key=a=b", "Count=7", "Number=x12", "", "Late=1" });
            try
            {
                // Section and key match regardless of case, and the section may be given with its
                // brackets. Only the first '=' splits key from value.
                Assert.Equal("a=b", Utilities.GetValueFromINIFile("SECTION", "KEY", iniFile));
                Assert.Equal("a=b", Utilities.GetValueFromINIFile("[section]", "Key", iniFile));
                // The blank line ends the section, so Late is not found.
                Assert.Null(Utilities.GetValueFromINIFile("SECTION", "Late", iniFile));
                Assert.Null(Utilities.GetValueFromINIFile("OTHER", "Count", iniFile));
                // A missing file or a missing folder gives null, while a malformed section name
                // throws.
                Assert.Null(Utilities.GetValueFromINIFile("SECTION", "Key", iniFile + ".missing"));
                Assert.Null(Utilities.GetValueFromINIFile("SECTION", "Key", iniFile + ".missing/QBLanShare.ini"));
                Assert.Throws<ArgumentException>(() => Utilities.GetValueFromINIFile("[SECTION", "Key", iniFile));
                Assert.Equal(7, Utilities.GetIntValueFromINIFile("SECTION", "Count", iniFile));
                // A value that does not parse as an integer gives -1.
                Assert.Equal(-1, Utilities.GetIntValueFromINIFile("SECTION", "Number", iniFile));
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void ObfuscateConnectionString_DropsUserAndPassword()
        {
            // Keys match regardless of case and surrounding spaces, and each pair that is kept
            // ends in a semicolon, the last one included.
            Assert.Equal("ENG=QB;DBN=x;", Utilities.ObfuscateConnectionString("ENG=QB; uid =DBA;PWD=secret;DBN=x"));
        }

        [Fact]
        public void UncPath_IsRecognisedAndGivesItsMachine()
        {
            Assert.True(Utilities.IsFilePathInUncFormat(@"\\HOST\share\a.qbw"));
            Assert.False(Utilities.IsFilePathInUncFormat("/srv/share/a.qbw"));
            Assert.Equal("HOST", Utilities.GetMachineNameFromUncPath(@"\\HOST\share\a.qbw"));
            // A UNC path with nothing after the machine, or a path not in UNC form, gives an empty
            // name.
            Assert.Equal("", Utilities.GetMachineNameFromUncPath(@"\\HOST"));
            Assert.Equal("", Utilities.GetMachineNameFromUncPath("/srv/share/a.qbw"));
        }

        [Fact]
        public void DecodeHexString_TurnsEachPairIntoAChar()
        {
            Assert.Equal("102010.412\r", Utilities.DecodeHexString("3130323031302e3431320d"));
        }

        [Fact]
        public void GetShortFilePath_KeepsTheLongPath()
        {
            // A path that contains spaces comes back unchanged.
            Assert.Equal("/srv/Company Files/Example Company.qbw", Utilities.GetShortFilePath("/srv/Company Files/Example Company.qbw"));
        }

        [Fact]
        public void CacheSizesAndStratumString_FollowTheStratum()
        {
            // This check expects the stratum to be CORE on entry, the state the finally block
            // below restores.
            Assert.Equal(new object[] { 64, 128, "standard_stratum" },
                new object[] { ConfigurationManager.MinCacheSizeForDB, ConfigurationManager.MaxCacheSizeForDB, ConfigurationManager.GetStratumString });
            ConfigurationManager.SetStratum(ConfigurationManager.STRATUM.ENTERPRISE);
            try
            {
                ulong memTotalKb = ulong.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s*(\d+)").Groups[1].Value);
                // The expected maximum is 80% of total memory in MB. For example, 16,000,000 kB
                // gives 16,000,000*1024*80/(100*1048576) = 12500, with a minimum of 6250. The
                // multiplication is done in ulong because the product is beyond int range.
                int maxCacheSize = (int)(memTotalKb * 1024 * 80 / (100 * 1048576));
                Assert.Equal(new object[] { maxCacheSize / 2, maxCacheSize, "bel_stratum" },
                    new object[] { ConfigurationManager.MinCacheSizeForDB, ConfigurationManager.MaxCacheSizeForDB, ConfigurationManager.GetStratumString });
            }
            finally
            {
                // Resets the static stratum so that later tests see the CORE defaults.
                ConfigurationManager.SetStratum(ConfigurationManager.STRATUM.CORE);
            }
        }
    }
}
