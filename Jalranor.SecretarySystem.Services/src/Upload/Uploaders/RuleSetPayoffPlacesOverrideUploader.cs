/*
 * Loads every RuleSetPayoffPlacesOverride row stored for one rodeo so the upload base class can
 * send it under UploadAction.RuleSetPayoffPlacesOverride. The class declares no dependencies, and
 * Validate adds no errors, so it never blocks an upload. GetSourceItemsAsync does the only work:
 * it reads the rows untracked through GetData and passes them through
 * SetZeroZensavanIdsToNegativePrimaryKey, keyed on RuleSetPayoffPlacesId, before returning them.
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
    public class RuleSetPayoffPlacesOverrideUploader : UploaderBase
    {
        public RuleSetPayoffPlacesOverrideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffPlacesOverride)
        {
        }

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
            var resultsIdsList = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(resultsIdsList, nameof(RuleSetPayoffPlacesOverride.RuleSetPayoffPlacesId));

            return resultsIdsList;
        }

        private IQueryable<RuleSetPayoffPlacesOverride> GetData(int rodeoId)
        {
            // AsNoTracking returns detached entities, so the context does not track anything read
            // here and changes to these objects are not saved to the local store.
            return UnitOfWork.RuleSetPayoffPlacesOverride.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId);
        }
    }
}
