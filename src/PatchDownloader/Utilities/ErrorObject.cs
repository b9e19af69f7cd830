namespace PatchDownloader.Utilities
{
    /// <summary>
    /// A failed patch download, as the window shows it
    /// </summary>
    public class ErrorObject
    {
        public int ErrorCode { get; set; }

        public override string ToString()
        {
            return string.Format("The patch download failed (error code 0x{0:X8}).", ErrorCode);
        }
    }
}
