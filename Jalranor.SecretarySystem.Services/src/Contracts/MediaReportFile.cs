/*
 * Pairs a file name with its raw byte content for a report file.
 */
namespace Jalranor.SecretarySystem.Services.Contracts
{
    public class MediaReportFile
    {
        public string FileName { get; set; }

        public byte[] Content { get; set; }
    }
}
