namespace PatchDownloader.Utilities
{
    /// <summary>
    /// What the patch downloader window is showing
    /// </summary>
    public enum DisplayState
    {
        Started,
        ServiceCall,
        ServiceError,
        PatchAvailable,
        NoPatchAvailable,
        PatchDownloading,
        PatchDownloadError,
        PatchDownloadSuccess,
        PatchAlreadyDownloaded,
        PatchInstallStarted,
        PatchInstallCancelled
    }
}
