/*
 * Uploads a rodeo's Payment rows under UploadAction.Payment, with each payment's Member loaded
 * alongside it. Validate reports an error when the rodeo has no payments. GetSourceItemsAsync
 * loads the same query and passes the list to SetZeroZensavanIdsToNegativePrimaryKey before
 * returning it.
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
    public class PaymentUploader : UploaderBase
    {
        public PaymentUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.Payment)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            // This is one existence query against the rodeo's payments.
            if (!await this.GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing payments.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var source = await this.GetData(rodeoId).ToListAsync();

            this.SetZeroZensavanIdsToNegativePrimaryKey(source);

            return source;
        }

        private IQueryable<Payment> GetData(int rodeoId)
        {
            // Include pulls each payment's Member into the same query, so the member is populated
            // on the returned rows without tracking.
            return UnitOfWork.Payments.AsNoTracking().Include(m => m.Member).Where(p => p.RodeoId == rodeoId);
        }
    }
}
