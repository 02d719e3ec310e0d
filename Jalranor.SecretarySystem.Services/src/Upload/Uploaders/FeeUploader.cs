/*
 * Loads a rodeo's fees, each with its Member included, for upload using a no-tracking query that
 * Validate and GetSourceItemsAsync share. Validate adds one error when the rodeo has no fees.
 * GetSourceItemsAsync materializes the list and hands it to SetZeroZensavanIdsToNegativePrimaryKey
 * before returning it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Enum;
using System;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class FeeUploader : UploaderBase
    {
        public FeeUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.Fee)
        {
        }

        /// <summary>
        /// Returns a fresh empty list, so this uploader names no other types as dependencies.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var results = new ValidationResult();

            // Verify there are records to upload.
            if (!await GetData(rodeoId).AnyAsync())
            {
                results.AddError($"Rodeo is missing fees.");
            }
            return results;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var result = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(result);
            return result;
        }

        private IQueryable<Fee> GetData(int rodeoId)
        {
            // Include loads each fee's Member in the same query, so code that reads Member on the
            // returned items needs no further database calls.
            return UnitOfWork.Fees.AsNoTracking().Where(f => f.RodeoId == rodeoId).Include(m => m.Member);
        }
    }
}
