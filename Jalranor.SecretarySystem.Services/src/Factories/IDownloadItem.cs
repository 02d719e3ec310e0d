using Jalranor.Common.Enum;
using RodeoService;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Factories
{
    /// <summary>
    /// This interface defines the basic methods used to
    /// support the ScoreSerivce Upload functionality.
    /// </summary>
    public interface IDownloadItem
    {

        /// <summary>
        /// Returns a collection of SaveType enums that this instance supports.
        /// </summary>
        List<SaveType> SaveTypes { get; }

        /// <summary>
        /// Returns a collection of ExecProcedureArgs that supports the upload requirement.
        /// </summary>
        List<ExecProcedureArgs> SaveItem();

    }




}
