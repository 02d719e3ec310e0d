using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for uploading rodeos and posting log messages to the server. The upload list holds
    /// only locally downloaded rodeos that are not yet complete.
    /// </summary>
    public interface IRodeoUploadService
    {
        /// <summary>
        /// Gets the upload list.
        /// </summary>
        /// <returns>An enumerable of locally downloaded rodeos that are not complete.</returns>
        /// <remarks>This method is to only be used for rodeo upload.</remarks>
        ICollection<Rodeo> GetUploadList();

        /// <summary>
        /// Marks the rodeo upload as complete and attaches a message. The cancellation token lets
        /// the caller abandon the request.
        /// </summary>
        Task<ServiceResponse> SetUploadComplete(int rodeoId, string message, CancellationToken token);

        /// <summary>
        /// This method post the given message to the server side so it appears in the 
        /// log of the upload table for the given rodeo
        /// </summary>
        /// <param name="rodeoId">The rodeo Id.</param>
        /// <param name="message">Text of log.</param>
        /// <param name="forceDb">set to true in cases where a new upload has just been added so that the 
        /// rodeo is pushed to the db first.</param>
        /// <returns>A service response.</returns>
        Task<ServiceResponse> UploadLogMessage(int rodeoId, string message, bool forceDb = false);
    }
}
