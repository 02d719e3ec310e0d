namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Values a downloader puts in DownloaderResult.ReturnValue for a row. -99 (a duplicate row,
    /// removed by DownloaderBase) and the rodeo id that RodeoDownloader returns are kept apart.
    /// </summary>
    public enum ReturnValues
    {
        /// <summary>
        /// The row points at data the local database does not hold, or at an event it does not
        /// keep; the row is kept and the run goes on.
        /// </summary>
        UnknownDataSource = -1
    }
}
