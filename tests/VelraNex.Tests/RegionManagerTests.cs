/*
 * Checks RegionManager's lookups after a language is chosen, and checks that every locale key in
 * localelist names a column in the language table's header.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VelraNex.Tests
{
    public class RegionManagerTests
    {
        [Fact]
        public void GivesLanguageOwnWordAndFallsBackToFirstColumn()
        {
            // The lookup reads RegionManager's static data, so each test loads its language before
            // reading.
            RegionManager.UpdateStringData("ko");

            Assert.Equal("설치", RegionManager.GetString(34));
            // With ko loaded, the expected DirectX is the first-column text, which is the fallback
            // the test name describes.
            Assert.Equal("DirectX", RegionManager.GetString(22));
            Assert.Equal(string.Empty, RegionManager.GetString(99));
        }

        [Fact]
        public void KeyMissingFromHeaderGivesNoStrings()
        {
            // xx is not a column in the header, so no strings load.
            RegionManager.UpdateStringData("xx");

            Assert.Empty(RegionManager.LanguageData);
            Assert.Equal(string.Empty, RegionManager.GetString(17));
        }

        [Fact]
        public void EveryLocaleHasALanguageColumn()
        {
            string[] header = new StringReader(Properties.Resources.language).ReadLine().Split(',');
            // Skips the header line, drops blank lines, and takes the second comma-separated field
            // of each line as that locale's language key.
            string[] keys = Properties.Resources.localelist.Split('\n').Skip(1)
                .Where(line => line.Trim().Length > 0).Select(line => line.Split(',')[1]).ToArray();

            Assert.Equal(6, keys.Length);
            Assert.All(keys, key => Assert.Contains(key, header));
        }
    }
}
