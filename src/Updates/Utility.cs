/*
 * Resolves and caches folders for updates and provides small native helpers. The patch and common
 * install folders come from the installed product's directory table under the roaming AppData
 * folder. Both methods share the commonInstallsFolder cache, so either call can fill it for the
 * other. A failed lookup is swallowed and leaves the cache empty, so the next call retries. The
 * logs folder is derived from the launch directory. The download folder nests version and RTM
 * subfolders under the common folder.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using System.Windows;

namespace QuadaRo.Updates
{
    public static class Utility
    {
        /// <summary>
        /// This relative path resolves against the process's current directory.
        /// </summary>
        private const string defaultFolder = @".\";
        private static string pathforPatches;
        private static string pathforLogs;
        private static string commonInstallsFolder;
        /// <summary>
        /// Returns null when the lookup fails. As a side effect, a successful call also fills the
        /// common install folder cache.
        /// </summary>
        public static String GetPatchInstallFolder(string productCode)
        {
            if (string.IsNullOrEmpty(pathforPatches))
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                try
                {
                    // Silent UI keeps Installer.OpenProduct from showing installer dialogs. The
                    // setting applies to the whole process.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    using (Session installedSession = Installer.OpenProduct(productCode))
                    {
                        InstallPathMap pathMap = InstallPathMap.BuildDirectoryPathMap(installedSession.Database, false);
                        InstallPath path = pathMap["TS_DATA_VERSIONED_PATCHES"];
                        // If TargetPath is rooted, Path.Combine returns it unchanged and drops
                        // appData.
                        string dir = Path.Combine(appData, path.TargetPath);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        pathforPatches = dir;

                        // TS_DATA_VERSIONED_INSTALL
                        if (string.IsNullOrEmpty(commonInstallsFolder))
                        {
                            InstallPath common = pathMap["TS_DATA_VERSIONED_INSTALL"];
                            dir = Path.Combine(appData, common.TargetPath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            commonInstallsFolder = dir;
                        }
                    }
                }
                catch
                {
                }
            }
            return pathforPatches;
        }
        /// <summary>
        /// For example, a base directory of C:\A\Program\ is trimmed, and its last segment is
        /// replaced to give C:\A\Logs, which is returned only if it exists. Once pathforLogs is
        /// set, later calls return it without checking it again.
        /// </summary>
        public static String GetLogsFolder()
        {
            string retPath = defaultFolder;
            if (string.IsNullOrEmpty(pathforLogs))
            {
                string launchDir = AppDomain.CurrentDomain.BaseDirectory;
                string toCheck = launchDir.TrimEnd(Path.DirectorySeparatorChar);
                var folders = toCheck.Split(Path.DirectorySeparatorChar);
                // Any other last segment leaves pathforLogs null, and the method returns ".\".
                if (folders[folders.Length - 1].Equals("program", StringComparison.OrdinalIgnoreCase))
                {
                    folders[folders.Length - 1] = @"Logs";
                    pathforLogs = string.Join(new string(Path.DirectorySeparatorChar, 1), folders);
                    if (Directory.Exists(pathforLogs))
                    {
                        retPath = pathforLogs;
                    }
                }
            }
            else
                retPath = pathforLogs;

            return retPath;
        }
        /// <summary>
        /// Returns null when the product or the directory entry cannot be resolved.
        /// </summary>
        public static String GetCommonInstallsFolder(string productCode)
        {
            if (string.IsNullOrEmpty(commonInstallsFolder))
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                try
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    using (Session installedSession = Installer.OpenProduct(productCode))
                    {
                        InstallPathMap pathMap = InstallPathMap.BuildDirectoryPathMap(installedSession.Database, false);
                        InstallPath common = pathMap["TS_DATA_VERSIONED_INSTALL"];
                        string dir = Path.Combine(appData, common.TargetPath);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        commonInstallsFolder = dir;
                    }
                }
                catch
                {
                }
            }
            return commonInstallsFolder;
        }
        /// <summary>
        /// For example, common folder C, versionFilter "10.0" and rtm "1234" give C\10.0\1234,
        /// which is created if needed. An empty common folder or any exception falls back to ".\".
        /// </summary>
        public static string GetInstallDownloadFolder(string productCode, string versionFilter, string rtm)
        {
            string retPath =  defaultFolder;
            try
            {
                string common = GetCommonInstallsFolder(productCode);
                if (!String.IsNullOrEmpty(common))
                {
                    string tsVersionDirectory = Path.Combine(common, versionFilter);
                    string tsRTMDirectory = Path.Combine(tsVersionDirectory, rtm);

                    if (!Directory.Exists(tsRTMDirectory))
                    {
                        Directory.CreateDirectory(tsRTMDirectory);
                    }
                    retPath = tsRTMDirectory;
                }
            }
            catch
            {
            }
            return retPath;
        }
        /// <summary>
        /// Returns the characters before the first NUL, or the whole array when there is none. An
        /// empty array gives "".
        /// </summary>
        public static string StringFromCharBuffer(char[] buff)
        {

            // get actual length of the string
            int i = 0;
            for (i = 0; i < buff.Length; i++)
            {
                if (buff[i] == '\0')
                    break;
            }
            return new string(buff, 0, i);
        }
        /// <summary>
        /// Looks for the first window class and then the second. The message goes only to the first
        /// window found, with lParam zero, and nothing is sent if neither is found. PostMessage
        /// does not wait for the message to be handled.
        /// </summary>
        public static void PostPlatformMessage(uint msg, int wParam)
        {
            IntPtr hWnd = NativeMethods.FindWindow("ORPLAT.EXE QUADARO", null);
            if (hWnd != IntPtr.Zero)
            {
                NativeMethods.PostMessage(hWnd, msg,
                    new IntPtr(wParam), IntPtr.Zero);
            }
            else
            {
                hWnd = NativeMethods.FindWindow("ORPLATD.EXE QUADARO", null);
                if (hWnd != IntPtr.Zero)
                {
                    NativeMethods.PostMessage(hWnd, msg,
                        new IntPtr(wParam), IntPtr.Zero);
                }
            }
        }
    }
}
