/*
 * Loads a rodeo's event fee configurations for upload through one no-tracking query on RodeoId
 * that Validate and GetSourceItemsAsync share. Validate adds an error when the rodeo has none.
 * GetSourceItemsAsync materializes the rows and passes the list to
 * SetZeroZensavanIdsToNegativePrimaryKey before returning it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class EventFeeConfigurationUploader : UploaderBase
    {
        public EventFeeConfigurationUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.EventFeeConfiguration)
        {
        }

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
                results.AddError("Rodeo is missing event fee configuration.");
            }
            return results;
        }

        /// <summary>
        /// Uses the same filter as Validate, so the items returned match what was checked unless
        /// the data changed between the two calls.
        /// </summary>
        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var result = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(result);
            return result;
        }

        private IQueryable<EventFeeConfiguration> GetData(int rodeoId)
        {
            // Because of AsNoTracking, changes made later to the returned rows are not written by
            // a SaveChanges on this unit of work.
            return UnitOfWork.EventFeeConfigurations.AsNoTracking().Where(c => c.RodeoId == rodeoId);
        }
    }
}
