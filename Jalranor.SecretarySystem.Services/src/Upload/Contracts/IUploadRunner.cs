using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Upload.Contracts
{
    /// <summary>
    /// Runs the uploaders for a rodeo in dependency order.
    /// </summary>
    public interface IUploadRunner
    {
        /// <summary>
        /// Raised while the upload runs so the UI can show progress.
        /// </summary>
        event UploadRunner.ProgressChangedEventHandler UpProgressChanged;

        /// <summary>
        /// Called to start the Up sync process.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="uploadType">Type of the up.</param>
        Task RunAsync(Int32 rodeoId, UploadType uploadType);

        /// <summary>
        /// Validates the asynchronous.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="uploadType">Type of the upload.</param>
        /// <returns></returns>
        Task<ValidationResult> ValidateAsync(int rodeoId, UploadType uploadType);

        /// <summary>
        /// Gets the uploader count.
        /// </summary>
        /// <returns></returns>
        Int32 UploaderCount();
    }
}
