/*
 * Supplies a rodeo's exhibit entries for upload through a no-tracking query on RodeoId, and lists
 * no dependencies. Unlike the other uploaders here, Validate checks nothing, so a rodeo with no
 * exhibit entries gets no error. GetSourceItemsAsync returns whatever list the query yields after
 * running SetZeroZensavanIdsToNegativePrimaryKey on it.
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
using Jalranor.Common.Data.Contracts;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class ExhibitEntryUploader : UploaderBase
    {
        public ExhibitEntryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.ExhibitEntry)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// Returns a new result with no errors added, whatever the rodeo holds; there is no await,
        /// so the method completes synchronously.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var results = new ValidationResult();

            return results;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var result = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(result);
            return result;
        }

        private IQueryable<ExhibitEntry> GetData(int rodeoId)
        {
            return UnitOfWork.ExhibitEntries.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
