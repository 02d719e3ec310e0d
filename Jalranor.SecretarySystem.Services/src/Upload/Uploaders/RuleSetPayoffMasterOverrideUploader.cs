/*
 * Loads the payoff master overrides stored for one rodeo for upload under
 * UploadAction.RuleSetPayoffMasterOverride. Validate adds no errors, so a rodeo with no overrides
 * produces an empty list rather than a validation message. GetSourceItemsAsync filters on the
 * row's own RodeoId, then passes the list and the name "RuleSetPayoffMasterId" to
 * SetZeroZensavanIdsToNegativePrimaryKey.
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

    public class RuleSetPayoffMasterOverrideUploader : UploaderBase
    {
        public RuleSetPayoffMasterOverrideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffMasterOverride)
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
            var rulesetpayoffmasteroverrides = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rulesetpayoffmasteroverrides, "RuleSetPayoffMasterId");
            return rulesetpayoffmasteroverrides;
        }

        private IQueryable<RuleSetPayoffMasterOverride> GetData(int rodeoId)
        {
            // The unit of work exposes this set as RuleSetPayoffMastersOverride. The query is
            // untracked and includes no navigation properties.
            return UnitOfWork.RuleSetPayoffMastersOverride.AsNoTracking()
                             .Where(x => x.RodeoId == rodeoId);
        }
    }
}
