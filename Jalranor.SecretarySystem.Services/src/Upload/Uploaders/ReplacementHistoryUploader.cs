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
#pragma warning disable IDE1006 // Naming Styles
    public class ReplacementHistoryUploader : UploaderBase
#pragma warning restore IDE1006 // Naming Styles
    {
        public ReplacementHistoryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.ReplacementHistory)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// No condition is checked, so the result always has no errors, even when the rodeo has no
        /// history rows.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var source = await this.GetData(rodeoId).ToListAsync();

            this.SetZeroZensavanIdsToNegativePrimaryKey(source);

            return source;
        }

        private IQueryable<ReplacementHistory> GetData(int rodeoId)
        {
            // The rows are read without tracking and filtered by RodeoId. The query is deferred
            // and runs when it is enumerated.
            return UnitOfWork.ReplacementHistories.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
