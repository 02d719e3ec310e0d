/*
 * Uploads a rodeo's ReplacementContestant rows under UploadAction.ReplacementContestant. Validate
 * adds no checks. GetSourceItemsAsync loads the rows filtered by RodeoId and passes them to
 * SetZeroZensavanIdsToNegativePrimaryKey before returning them.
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
    public class ReplacementContestantUploader : UploaderBase
    {
        public ReplacementContestantUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.ReplacementContestant)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// No condition is checked, so a rodeo with no replacement contestants still gets an empty,
        /// error-free result.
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

        private IQueryable<ReplacementContestant> GetData(int rodeoId)
        {
            // The rows are read without change tracking and limited to the rodeo. The query stays
            // deferred until ToListAsync runs it.
            return UnitOfWork.ReplacementContestants.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
