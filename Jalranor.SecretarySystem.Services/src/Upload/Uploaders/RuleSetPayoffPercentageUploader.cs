/*
 * Uploads the rule set payoff percentages that belong to the rodeo's type, under
 * UploadAction.RuleSetPayoffPercentage. GetData first reads the rodeo to find its RodeoTypeId,
 * then returns an untracked query over RuleSetPayoffPercentages for that type. GetSourceItemsAsync
 * loads it and passes the list and "RuleSetPayoffPercentageId" to
 * SetZeroZensavanIdsToNegativePrimaryKey. Validate adds no errors.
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

    public class RuleSetPayoffPercentageUploader : UploaderBase
    {
        public RuleSetPayoffPercentageUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffPercentage)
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
            var ruleSetPayoffPercentages = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(ruleSetPayoffPercentages, "RuleSetPayoffPercentageId");
            return ruleSetPayoffPercentages;
        }

        private IQueryable<RuleSetPayoffPercentage> GetData(int rodeoId)
        {
            // This lookup runs synchronously inside the async GetSourceItemsAsync path, and when
            // no rodeo has the id, rodeoTypeId falls back to 0. Unlike the payoff master uploader,
            // the filter uses the RodeoTypeId column directly rather than a navigation property.
            var rodeoTypeId = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId)?.RodeoTypeId ?? 0;
            return UnitOfWork.RuleSetPayoffPercentages.AsNoTracking()
                             .Where(x => x.RodeoTypeId == rodeoTypeId);
        }
    }
}
