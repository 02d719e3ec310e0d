/*
 * Uploads a rodeo's CompetitionEvent rows under UploadAction.CompetitionEvent. Validate rejects a
 * rodeo that has none. GetSourceItemsAsync loads the same untracked query and passes the list
 * through SetZeroZensavanIdsToNegativePrimaryKey with an empty property name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Data.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class CompetitionEventUploader : UploaderBase
    {
        public CompetitionEventUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.CompetitionEvent)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            // Unlike the aggregate-data check, this one is not limited to UploadType.Upload, so
            // every upload type fails for a rodeo without events. AnyAsync asks the database
            // without loading rows.
            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing CompetitionEvent records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<CompetitionEvent> GetData(int rodeoId)
        {
            // Only events whose RodeoId equals the given id are read, and none of them is tracked
            // by the unit of work.
            return UnitOfWork.CompetitionEvents.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
