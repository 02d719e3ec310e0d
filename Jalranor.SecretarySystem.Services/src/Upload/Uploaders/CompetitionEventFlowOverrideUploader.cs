/*
 * Uploads the CompetitionEventFlowOverride rows whose RodeoId matches the rodeo; validation always
 * passes and the dependency list is empty. GetSourceItemsAsync loads the rows untracked in one
 * query. It runs SetZeroZensavanIdsToNegativePrimaryKey over the list with an empty property name
 * before returning it.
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
    public class CompetitionEventFlowOverrideUploader : UploaderBase
    {
        public CompetitionEventFlowOverrideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.CompetitionEventFlowOverride)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            // No rule is checked, so a rodeo with no overrides passes and simply yields an empty
            // list.
            return new ValidationResult();
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<CompetitionEventFlowOverride> GetData(int rodeoId)
        {
            // The RodeoId filter runs in the database, so only matching rows are loaded.
            return UnitOfWork.CompetitionEventFlowOverrides.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
