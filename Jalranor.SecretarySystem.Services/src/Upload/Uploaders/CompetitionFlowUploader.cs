/*
 * Uploads the CompetitionFlow rows whose RodeoId matches the rodeo, under
 * UploadAction.CompetitionFlow. It reports no dependency types and always validates cleanly, so an
 * empty result is not an error. The rows are read without change tracking and passed through
 * SetZeroZensavanIdsToNegativePrimaryKey with an empty property name before being returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class CompetitionFlowUploader : UploaderBase
    {
        public CompetitionFlowUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.CompetitionFlow)
        {
        }

        /// <summary>
        /// A fresh empty list is built per call, so no caller shares or alters another's result.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            return new ValidationResult();
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<CompetitionFlow> GetData(int rodeoId)
        {
            return UnitOfWork.CompetitionFlows.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
