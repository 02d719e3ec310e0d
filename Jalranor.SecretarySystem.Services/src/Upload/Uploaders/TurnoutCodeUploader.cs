/*
 * Uploads the TurnoutCode table under UploadAction.TurnoutCode. The rodeoId parameter is passed
 * along, but GetData ignores it. As a result, Validate checks only that at least one turnout code
 * exists anywhere, and GetSourceItemsAsync returns every turnout code whatever rodeo is being
 * uploaded. The loaded list goes through SetZeroZensavanIdsToNegativePrimaryKey keyed on
 * TurnoutCodeId.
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
    public class TurnoutCodeUploader : UploaderBase
    {
        public TurnoutCodeUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.TurnoutCode)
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
            // Because the query is unfiltered, this check passes for any rodeo once the table has
            // a single row, and fails for every rodeo while the table is empty.
            var exists = await qry.AnyAsync();
            if (!exists)
            {
                result.AddError("Rodeo is missing TurnoutCode records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var turnoutCodes = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(turnoutCodes, nameof(TurnoutCode.TurnoutCodeId));

            return turnoutCodes; 
        }


        private IQueryable<TurnoutCode> GetData(int rodeoId)
        {
            //not filtered by rodeo
            return UnitOfWork.TurnoutCodes.AsNoTracking();
        }
    }
}
