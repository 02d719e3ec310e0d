/*
 * Declares a download runner with three asynchronous entry points: a run over a list of
 * DownloadType values since lastDownload, a restore, and a manual add. Progress is raised through
 * ProgressChanged.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Download.Common;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download
{
    public interface IDownloadRunner
    {
        Task<DownloadRunnerResult> RunAsync(int rodeoId, System.DateTime lastDownload, List<DownloadType> downloadTypes);
        Task<DownloadRunnerResult> RunRestoreAsync(int rodeoId);
        /// <summary>
        /// The event's delegate type, ProgressChangedEventHandler, is nested in the DownloadRunner
        /// class.
        /// </summary>
        event DownloadRunner.ProgressChangedEventHandler ProgressChanged;
        Task<DownloadRunnerResult> DoManualAdd(int rodeoId, DownloadType recordType, IList recordsToAdd);
    }
}
