/*
 * Names start and end markers for download, upload, archive, restore and final import steps, with
 * None as the zero default.
 */
namespace Jalranor.Common.Logging.Models
{
    public enum SecSysTaskType
    {
        None = 0,
        DownloadStart,
        DownloadEnd,
        UploadStart,
        UploadEnd,
        ArchiveStart,
        ArchiveEnd,
        RestoreStart,
        RestoreEnd,
        PartialDownloadStart,
        PartialDownloadEnd,
        /// <summary>
        /// Implicit numbering from None = 0 makes this member 11, so the explicit values 12 to 14
        /// below follow without a gap.
        /// </summary>
        ArchiveQueueProcessingEnd,

        /// <summary>
        /// ValidationCompletedResult.
        /// </summary>
        ValidationCompletedResult = 12,

        /// <summary>
        /// ImportFinalStart.
        /// </summary>
        ImportFinalStart = 13,

        /// <summary>
        /// ImportFinalComplete.
        /// </summary>
        ImportFinalComplete = 14
    }
}
