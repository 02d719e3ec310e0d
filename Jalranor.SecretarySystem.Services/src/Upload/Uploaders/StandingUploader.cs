/*
 * Gathers the Standing rows of one rodeo for upload under UploadAction.Standing. Validate and
 * GetSourceItemsAsync share GetData, so the check that at least one standing exists uses exactly
 * the filter that the upload reads. The loaded list then goes through
 * SetZeroZensavanIdsToNegativePrimaryKey keyed on StandingId, and no dependencies are declared.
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
    public class StandingUploader : UploaderBase
    {
        public StandingUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.Standing)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            var qry = GetData(rodeoId);
            // AnyAsync asks the database only whether a row exists. A rodeo whose standings all
            // have an EventId of zero or below fails this check, even though it has standings.
            var exists = await qry.AnyAsync();
            if (!exists)
            {
                result.AddError("Rodeo is missing Standing records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var standings = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(standings, nameof(Standing.StandingId));

            return standings; 
        }


        private IQueryable<Standing> GetData(int rodeoId)
        {
            // The EventId filter applies to validation and upload alike, because both go through
            // this one query.
            return UnitOfWork.Standings.AsNoTracking().Where(x => x.EventId > 0 && x.RodeoId == rodeoId); 
        }
    }
}
