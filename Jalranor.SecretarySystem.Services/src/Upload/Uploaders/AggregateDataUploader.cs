/*
 * Uploads one rodeo's AggregateData rows under UploadAction.AggregateData. The same GetData query
 * serves both steps: Validate only asks whether any row exists, while GetSourceItemsAsync loads
 * the rows. It then passes the list through SetZeroZensavanIdsToNegativePrimaryKey with an empty
 * property name.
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
    public class AggregateDataUploader : UploaderBase
    {
        public AggregateDataUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.AggregateData)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            // The check applies only to UploadType.Upload, so for any other upload type a rodeo
            // with no aggregate rows still validates cleanly. AnyAsync lets the database answer
            // without loading the rows.
            if (uploadType == UploadType.Upload && !await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing aggregate data.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<AggregateData> GetData(int rodeoId)
        {
            // The query is untracked, so changes made to the loaded items are not registered with
            // the unit of work.
            return UnitOfWork.AggregateData.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
