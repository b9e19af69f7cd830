/*
 * Declares imports that run a patch download through orshr20.dll as a job. TSPatchDownload writes
 * the job text into a caller-sized buffer, and the other calls take that text back as a string to
 * query status, progress and errors, or to cancel or finalize the job.
 */
using System;
using System.Runtime.InteropServices;

namespace PatchDownloader.Utilities
{
    /// <summary>
    /// States of a patch download job, as TSPatchStatus returns them
    /// </summary>
    public enum PatchJobState
    {
        /// <summary>
        /// The members take the implicit values 0, 1 and 2, and a TSPatchStatus result is compared
        /// against them by those numbers.
        /// </summary>
        TSPATCH_ACTIVE,
        TSPATCH_TRANSFERRED,
        TSPATCH_ERROR
    }

    /// <summary>
    /// Patch downloads through the platform's BITS wrapper (orshr20.dll)
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// CharSet.Ansi sends strings as ANSI. The [Out] char[] is written by the native side, and
        /// dwSize gives its length.
        /// </summary>
        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern bool TSPatchDownload([Out] char[] lpszJobGuid, int dwSize, string lpszUrl, string lpszLocalPath, string lpszGroup, bool bForeground);

        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern int TSPatchStatus(string lpszJobGuid);

        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern int TSPatchDLProgress(string lpszJobGuid);

        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern void TSPatchDownloadCancel(string lpszJobGuid);

        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern bool TSPatchFinalize(string lpszJobGuid);

        /// <summary>
        /// The error text fills the supplied buffer, and nErrorCode returns separately through out.
        /// </summary>
        [DllImport("orshr20.dll", CharSet = CharSet.Ansi)]
        public static extern bool TSPatchGetErrorDetailsEx(string lpszJobGuid, [Out] char[] lpszErrorText, int dwSize, out int nErrorCode);
    }
}
