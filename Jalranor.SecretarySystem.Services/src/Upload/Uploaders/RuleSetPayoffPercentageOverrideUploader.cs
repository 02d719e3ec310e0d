/*
 * Loads the payoff percentage overrides saved for one rodeo for upload under
 * UploadAction.RuleSetPayoffPercentageOverride. GetData filters on each override's RodeoId with an
 * untracked query. GetSourceItemsAsync materializes it and hands the list, with the name
 * "RuleSetPayoffPercentageId", to SetZeroZensavanIdsToNegativePrimaryKey. Validate adds no errors,
 * so an empty set of overrides is not reported.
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

    public class RuleSetPayoffPercentageOverrideUploader : UploaderBase
    {
        public RuleSetPayoffPercentageOverrideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffPercentageOverride)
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
            var rodeoTypePayoffOverride = await GetData(rodeoId).ToListAsync();
            // This is the same name the non-override percentage uploader passes for its own rows.
            SetZeroZensavanIdsToNegativePrimaryKey(rodeoTypePayoffOverride, "RuleSetPayoffPercentageId");
            return rodeoTypePayoffOverride;
        }

        private IQueryable<RuleSetPayoffPercentageOverride> GetData(int rodeoId)
        {
            return UnitOfWork.RuleSetPayoffPercentagesOverride.AsNoTracking()
                             .Where(x => x.RodeoId == rodeoId);
        }
    }
}
