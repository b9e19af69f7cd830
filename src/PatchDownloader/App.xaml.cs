/*
 * Decides at startup whether the patch downloader should keep running, and cleans up on exit. It
 * first tries to create a named mutex and records whether this process got initial ownership. It
 * then reads Patching.ini from the application folder and shuts down with -1 when the file or its
 * ProductCode is missing. When an RTM version is configured, it compares that version with the one
 * reported by the native TSGetFullProductVersion and shuts down with 0 on any mismatch. On exit, a
 * nonzero ExitCode replaces the exit code, and the mutex is released.
 */
namespace QuadaRo.Updates.UI.PatchDownloader {
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using IniFile;
    using System.IO;
    using System.Threading;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        // ini path and all other settings collected off it
        private const string PATCHING_INI = "Patching.ini";
        /// <summary>
        /// Null when the Mutex constructor threw; ReleaseMutex checks for this.
        /// </summary>
        private Mutex namedMutex;
        /// <summary>
        /// True only when this process got initial ownership. ReleaseMutex calls Mutex.ReleaseMutex
        /// only in that case, because releasing a mutex the thread does not own throws.
        /// </summary>
        private bool ownsMutex;

        /// <summary>
        /// Zero means app_Exit leaves the exit code passed to Shutdown unchanged.
        /// </summary>
        private int exitCode;
        public int ExitCode {
            get { return exitCode; }
            set { exitCode = value; }
        }

        private IniFile ini;
        public IniFile Ini
        {
            get { return ini; }
            set { ini = value; }

        }
        private string _PRODUCT_CODE;
        public string PRODUCT_CODE
        {
            get { return _PRODUCT_CODE; }
            set { _PRODUCT_CODE = value; }
        }
        /// <summary>
        /// Set only when the ini has a non-empty RTM value.
        /// </summary>
        public string CURRENT_VERSION { get; private set; }

        /// <summary>
        /// With CharSet.Ansi the native side writes ANSI characters into the managed char buffer,
        /// and the text ends at the first NUL.
        /// </summary>
        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        private static extern void TSGetFullProductVersion([Out] char[] lpszProductVersion, int dwSize);

        [DllImportAttribute("orshr20.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr TSGetRegistryRootKey(int bFullPath);

        private void app_Startup(object sender, StartupEventArgs e) {
            try {
                // Passing true requests initial ownership; ownsMutex comes back false when another
                // process already holds the name.
                namedMutex = new Mutex(true, "PatchInstaller_{4479D8FB-0C2A-409a-B154-C064EF0FA890}", out ownsMutex);
            } catch {
                namedMutex = null;
            }
            // The ini is looked up beside the executable, not in the current working directory.
            string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string iniPath = System.IO.Path.Combine(baseDirectory, PATCHING_INI);

            if (System.IO.File.Exists(iniPath)) {
                ini = new IniFile(iniPath);
                PRODUCT_CODE = ini["Configuration", "ProductCode"];
                if (string.IsNullOrEmpty(PRODUCT_CODE)) {
                    Current.Shutdown(-1);
                    return;
                }

                // An empty or absent RTM skips the version check, and startup continues.
                string rtm = ini["Patching", "RTM"];
                if (!string.IsNullOrEmpty(rtm)) {
                    // A malformed RTM string makes the Version constructor throw, and nothing here
                    // catches it.
                    Version desiredVersion = new Version(rtm);
                    // The buffer is 29 chars; StringFromCharBuffer cuts at the first NUL, so
                    // "10.0.1234\0..." yields "10.0.1234".
                    char[] retVal = new char[29];
                    TSGetFullProductVersion(retVal, retVal.Length);
                    CURRENT_VERSION = Utility.StringFromCharBuffer(retVal);

                    Version currentVersion = new Version(CURRENT_VERSION);
                    // Version equality compares every component, and missing ones count as -1, so
                    // "10.0" and "10.0.0" are treated as different.
                    if (desiredVersion != currentVersion) {
                        // QuadaRo is not running on desired version, No need for the patch downloader to launch
                        Current.Shutdown(0);
                        return;
                    }
                }
            } else {
                // No return is needed here because this is the last statement.
                Current.Shutdown(-1);
            }
        }

        private void app_Exit(object sender, ExitEventArgs e) {
            if (ExitCode != 0)
                e.ApplicationExitCode = ExitCode;
            ReleaseMutex();
        }

        /// <summary>
        /// Safe to call twice: the field is nulled after Close, so a second call does nothing.
        /// </summary>
        public void ReleaseMutex() {
            if (namedMutex != null) {
                if (ownsMutex) {
                    namedMutex.ReleaseMutex();
                    ownsMutex = false;
                }
                namedMutex.Close();
                namedMutex = null;
            }
        }
    }
}
