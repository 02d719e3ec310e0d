/*
 * Loads the Rodeo rows whose RodeoId equals the given id for upload under UploadAction.Rodeo.
 * Validate adds the error "Rodeo is missing Rodeo records." when the id matches nothing, so an
 * unknown rodeo id is reported here. GetSourceItemsAsync loads the same untracked query, passes
 * the list to SetZeroZensavanIdsToNegativePrimaryKey, and returns it.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using System.Data.Entity;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{

    public class RodeoUploader : UploaderBase
    {
        public RodeoUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.Rodeo)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }


        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing Rodeo records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rodeos = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rodeos);
            return rodeos;
        }

        private IQueryable<Rodeo> GetData(int rodeoId)
        {
            // No Include is applied, so this query does not eagerly load the navigation properties
            // of the returned rodeos.
            return UnitOfWork.Rodeos.AsNoTracking()
                             .Where(a => a.RodeoId == rodeoId);
        }
    }
}
