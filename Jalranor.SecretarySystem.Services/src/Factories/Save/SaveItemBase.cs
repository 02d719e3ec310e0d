/*
 * Shared base for save routines: it holds the unit of work passed in by subclasses and a shared
 * Response that starts as successful with an empty message. Warnings are added to a
 * caller-supplied response and logged, while exceptions mark the shared Response as failed and are
 * logged as errors.
 */
using System;

using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    // Helper class for all of the Save Factory routines
    public class SaveItemBase
    {
        protected string NotInDownloadString = "Not in Download";
        protected string NotInLocalDatabaseString = "Not in Local Database";
        protected ISecretarySystemUnitOfWork UnitOfWork { get; set; }
        /// <summary>
        /// CreateError only ever sets this to failure; no method in this class sets it back to
        /// success.
        /// </summary>
        protected ServiceResponse Response = new ServiceResponse() { Success = true, Message = string.Empty };

        protected SaveItemBase(ISecretarySystemUnitOfWork unitOfWork)
        {
            this.UnitOfWork = unitOfWork;
        }

        // Add a Warning message to the serviceResponse and then return the serviceResponse.
        protected ServiceResponse AddWarningToResponseAndLog(ServiceResponse serviceResponse, int? rodeoId, int zensavanRodeoId, TaskType taskType, LogLevel logLevel, string warning)
        {
            if (serviceResponse == null)
            {
                // A null response is replaced by a new one, so callers must keep the returned
                // object.
                serviceResponse = new ServiceResponse();
            }
            // A warning whose SafeTrim result is empty is neither added nor logged.
            if (warning.SafeTrim() != String.Empty)
            {
                serviceResponse.WarningMessages.Add(warning);
                // The title carries the ZENSAVAN rodeo id only for the save-entries and save-results
                // download tasks; for any other task it is null.
                LoggerService.Instance.Log(new ApplicationLogItem()
                {
                    RodeoId = rodeoId,
                    LogLevel = logLevel,
                    Message = warning,
                    TaskType = taskType,
                    Timestamp = DateTime.Now,
                    UserName = ApplicationState.UserName,
                    Title = taskType == TaskType.ZENSAVANDownload_SaveEntries || taskType == TaskType.ZENSAVANDownload_SaveResults ? "ZENSAVANRodeoID " + zensavanRodeoId.ToString() : null
                });
            }

            return serviceResponse;
        }
        
        /// <summary>
        /// The message argument goes only to the log; Response.Message holds exception text alone.
        /// </summary>
        protected void CreateError(Exception ex, int rodeoId, string message)
        {
            Response.Success = false;
            Response.Message = ex.Message;
            Exception innerEx = ex.InnerException;
            // Appends each inner exception's message on its own line, so outer "Save failed" with
            // inner "Timeout" gives two lines.
            while (innerEx != null)
            {
                Response.Message += Environment.NewLine + innerEx.Message.SafeTrim();
                innerEx = innerEx.InnerException;
            }
            LoggerService.Instance.Error(ex, message + " " + ex.Message, rodeoId);
        }
    }
}
