/*
 * Loads the rule set payoff overrides stored for one rodeo for upload under
 * UploadAction.RulesetPayoffOverride. GetData filters on RodeoId with an untracked query and no
 * Include. GetSourceItemsAsync materializes it, hands the list and the name
 * "RulesetPayoffOverrideId" to SetZeroZensavanIdsToNegativePrimaryKey, and returns it. Validate
 * adds no errors, and GetDependencies lists no other uploader types.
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

    public class RulesetPayoffOverrideUploader : UploaderBase
    {
        public RulesetPayoffOverrideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RulesetPayoffOverride)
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
            // The local name says master overrides, but the list holds the RulesetPayoffOverride
            // entities returned by GetData.
            var rulesetpayoffmasteroverrides = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rulesetpayoffmasteroverrides, "RulesetPayoffOverrideId");
            return rulesetpayoffmasteroverrides;
        }

        private IQueryable<RulesetPayoffOverride> GetData(int rodeoId)
        {
            return UnitOfWork.RulesetPayoffOverrides.AsNoTracking()
                             .Where(a => a.RodeoId == rodeoId);
        }
    }
}
