using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Contracts
{
    /// <summary>
    /// One uploader for one record type; its dependencies must upload first.
    /// </summary>
    public interface IUploader
    {
        /// <summary>
        /// Dependencies of this Uploader
        /// </summary>
        List<IUploader> Dependencies { get; }

        /// <summary>
        /// The Rodeo
        /// </summary>
        Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        /// <returns></returns>
        List<Type> GetDependencies();

        /// <summary>
        /// the process upload method
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="uploadType">Type of the up.</param>
        Task UploadAsync(Int32 rodeoId, UploadType uploadType, bool finalItem);

        /// <summary>
        /// Validates the specified rodeo identifier.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="uploadType">Type of the up.</param>
        /// <returns></returns>
        Task<ValidationResult> Validate(Int32 rodeoId, UploadType uploadType);
    }
}
