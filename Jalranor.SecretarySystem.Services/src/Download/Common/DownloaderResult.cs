/*
 * Holds one downloader's outcome: success and warning flags, error text, an integer return value,
 * the downloader type name, and untyped data.
 */
namespace Jalranor.SecretarySystem.Services.Download.Common
{
    public class DownloaderResult
    {
        public bool Success { get; set; }

        public bool Warning { get; set; }

        public string ErrorMessage { get; set; }

        public int ReturnValue { get; set; }

        public string DownloaderType { get; set; }

        public object DownloadData { get; set; }
    }
}
