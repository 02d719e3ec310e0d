/*
 * Carries a run's overall success and warning flags, error text, the per-downloader
 * DownloaderResult list, and the rodeo id.
 */
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Download.Common
{
    public class DownloadRunnerResult
    {
        public bool Success { get; set; }

        public bool Warning { get; set; }

        public string ErrorMessage{ get; set; }

        public List<DownloaderResult> ResultSet { get; set; }

        public int RodeoId { get; set; }
    }
}
