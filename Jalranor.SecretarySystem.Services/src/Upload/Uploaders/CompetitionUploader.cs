/*
 * Uploads a rodeo's Competition rows through the shared UploaderBase pipeline under
 * UploadAction.Competition. Validate and GetSourceItemsAsync build on the same GetData query
 * filtered by rodeo id, so a rodeo passes validation only when there is at least one row to send.
 * It declares no dependencies on other uploaders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Exception = System.Exception;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class CompetitionUploader : UploaderBase
    {
        public CompetitionUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.Competition) { }

        /// <summary>
        /// Returns a fresh empty list on each call, so nothing has to be uploaded before
        /// competitions.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            // Check to see if there are any Competition records
            var competitions = await GetData(rodeoId).AnyAsync();

            // AnyAsync is false when no Competition row has this RodeoId; the upload type plays no
            // part in the check.
            if (!competitions)
            {
                result.AddError("Rodeo is missing Competition records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            List<Competition> items = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(items);
            return items;
        }

        private IQueryable<Competition> GetData(int rodeoId)
        {
            // AsNoTracking leaves the loaded rows untracked by the context.
            return UnitOfWork.Competitions.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
