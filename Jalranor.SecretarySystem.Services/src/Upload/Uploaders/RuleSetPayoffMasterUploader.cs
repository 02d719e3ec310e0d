/*
 * Uploads the payoff masters of the rule set tied to a rodeo's type, under
 * UploadAction.RuleSetPayoffMaster. The rows are RodeoTypePayoffMaster entities chosen by the
 * rodeo's RodeoTypeId, not by the rodeo itself, so two rodeos of the same type send the same rows.
 * Validate adds no errors.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Data.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{

    public class RuleSetPayoffMasterUploader : UploaderBase
    {
        public RuleSetPayoffMasterUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffMaster)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rodeoTypePayoffMaster = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rodeoTypePayoffMaster, "RuleSetPayoffMasterId");
            return rodeoTypePayoffMaster;
        }

        private IQueryable<RodeoTypePayoffMaster> GetData(int rodeoId)
        {
            // FirstOrDefault runs as soon as GetData is called, while the returned query runs
            // later. For a rodeoId with no rodeo, the ?. and ?? give 0, so the filter compares
            // against type 0. A rodeo of type 3 yields every payoff master whose RodeoType has id
            // 3.
            var rodeoTypeId = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId)?.RodeoTypeId ?? 0;
            return UnitOfWork.RodeoTypePayoffMasters.AsNoTracking()
                             .Where(x => x.RodeoType.RodeoTypeId == rodeoTypeId);
        }
    }
}
