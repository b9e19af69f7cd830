/*
 * Tests UpdateFileInfo's size and version parts, and Utility's logs folder as seen from different
 * launch folders. Also covers the fallback download folder and NUL-terminated char buffers.
 */
using System;
using System.IO;
using QuadaRo.Updates;
using Xunit;

namespace QuadaRo.Tests
{
    public class UpdatesTests
    {
        [Fact]
        public void InstallerInfoIsReadFromFileAndVersion()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string exe = Path.Combine(dir, "Setup.exe");
            File.WriteAllBytes(exe, new byte[1234]);

            UpdateFileInfo info = new UpdateFileInfo(exe, "QuadaRo 10", DateTime.Today, Guid.NewGuid(), "10.0.2.4567", "no url");

            Assert.Equal(1234, info.Size);
            Assert.Equal("10.0.2.4567", info.Version);
            // RTMBuild is expected to be the fourth version part, and an unparsable description
            // string is expected to give a null DescriptionURL.
            Assert.Equal(new Version(10, 0, 2, 4567), info.Sequence);
            Assert.Equal(4567, info.RTMBuild);
            Assert.Null(info.DescriptionURL);
            Assert.Equal("http://localhost/notes.htm", new UpdateFileInfo(exe, "", DateTime.Today, Guid.Empty, "1.0.0.1", "http://localhost/notes.htm").DescriptionURL.ToString());

            // Both calls must throw exactly the base Exception type. The first names a .msi file
            // that was never created; the second uses the one-argument constructor.
            Assert.Throws<Exception>(() => new UpdateFileInfo(Path.ChangeExtension(exe, ".msi"), "", DateTime.Today, Guid.Empty, "1.0.0.1", ""));
            Assert.Throws<Exception>(() => new UpdateFileInfo(exe));
        }

        /// <summary>
        /// Derives from MarshalByRefObject so calls through the unwrapped proxy run inside the new
        /// AppDomain, whose application base is the launch folder.
        /// </summary>
        public class LogsProbe : MarshalByRefObject
        {
            public string GetLogsFolder()
            {
                return Utility.GetLogsFolder();
            }
        }

        private static string logsFolderFrom(string launchDir)
        {
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = launchDir };
            AppDomain domain = AppDomain.CreateDomain("launch", null, setup);
            try
            {
                LogsProbe probe = (LogsProbe)domain.CreateInstanceFromAndUnwrap(typeof(LogsProbe).Assembly.Location, typeof(LogsProbe).FullName);
                return probe.GetLogsFolder();
            }
            finally
            {
                // Unloading in finally frees the domain even when the probe throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LogsFolderSitsBesideTheProgramFolder()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string program = Directory.CreateDirectory(Path.Combine(root, "Program")).FullName;
            string other = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;

            // With no Logs folder beside Program, the result is the current-folder fallback. Once
            // root\Logs exists it is returned, yet a launch from bin still gets the fallback.
            Assert.Equal(@".\", logsFolderFrom(program));
            Directory.CreateDirectory(Path.Combine(root, "Logs"));
            Assert.Equal(Path.Combine(root, "Logs"), logsFolderFrom(program));
            Assert.Equal(@".\", logsFolderFrom(other));
        }

        [Fact]
        public void InstallDownloadFolderFallsBackWhenProductCannotBeOpened()
        {
            // A fresh braced GUID names no installed product, so the fallback is expected.
            Assert.Equal(@".\", Utility.GetInstallDownloadFolder(Guid.NewGuid().ToString("B"), "10.0", "4567"));
        }

        [Fact]
        public void StringFromCharBufferStopsAtFirstNul()
        {
            Assert.Equal("10.0", Utility.StringFromCharBuffer(new[] { '1', '0', '.', '0', '\0', 'x' }));
            Assert.Equal("10.0", Utility.StringFromCharBuffer("10.0".ToCharArray()));
        }
    }
}
