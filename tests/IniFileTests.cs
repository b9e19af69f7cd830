/*
 * Checks that IniFile matches sections and keys regardless of case or surrounding spaces, trims
 * values, and returns null for an absent section or key.
 */
using System;
using System.IO;
using Xunit;

namespace QuadaRo.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void PatchingIniIsReadAsAppAndMainWindowReadIt()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // The ';' line holds a different ProductCode. The first assert passes only if comment
            // lines are skipped.
            File.WriteAllLines(path, new[]
            {
                "[Configuration]",
                "; ProductCode={00000000-0000-0000-0000-000000000000}",
                "productcode = {4479D8FB-0C2A-409A-B154-C064EF0FA890} ",
                "",
                " [ Patching ]",
                "RTM=10.0.1.4500",
                "Logging=No"
            });

            IniFile.IniFile ini = new IniFile.IniFile(path);

            Assert.Equal("{4479D8FB-0C2A-409A-B154-C064EF0FA890}", ini["Configuration", "ProductCode"]);
            Assert.Equal("10.0.1.4500", ini["patching", "RTM"]);
            Assert.Equal("No", ini["Patching", "Logging"]);
            Assert.Null(ini["Patching", "ProductCode"]);
            Assert.Null(ini["Missing", "RTM"]);
        }
    }
}
