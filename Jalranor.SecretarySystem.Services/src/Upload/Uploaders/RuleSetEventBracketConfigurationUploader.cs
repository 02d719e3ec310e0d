/*
 * Collects the bracket configurations of the rodeo's assigned rule set for upload. There are no
 * dependencies, and Validate returns a new ValidationResult without adding anything to it.
 * GetSourceItemsAsync loads the rows through GetData and then rewrites zero ZensavanIds on the
 * loaded entities before returning them.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class RuleSetEventBracketConfigurationUploader : UploaderBase
    {
        #region Constructors
        public RuleSetEventBracketConfigurationUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.RuleSetEventBracketConfiguration) { }
        #endregion Constructors

        #region Base Overrides
        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
            };
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult validationResult = new ValidationResult();

            return validationResult;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            // The rows are loaded into a list first, so the ZensavanId rewrite changes the very
            // objects that are returned. AsNoTracking keeps the context from tracking them, so it
            // does not track that rewrite.
            var ruleSetEventBracketConfigurations = await GetData(rodeoId).ToListAsync();

            // Record Identifiers considered local time to ensure they don't collide with records from other systems that would have originated Global Ids (ZensavanIds)
            SetZeroZensavanIdsToNegativePrimaryKey<RuleSetEventBracketConfiguration>(ruleSetEventBracketConfigurations);

            return ruleSetEventBracketConfigurations;
        }

        private IQueryable<RuleSetEventBracketConfiguration> GetData(int rodeoId)
        {
            // When no rodeo has this id, the rule set id falls back to 0 and the query below
            // filters on RuleSetId 0.
            int ruleSetId = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId)?.RuleSetId ?? 0;

            // Get all the RuleSetEventBracketConfigurations for the RuleSet
            return UnitOfWork.RuleSetEventBracketConfigurations.AsNoTracking()
                .Where(x => x.RuleSetId == ruleSetId);
        }
        #endregion Overrides
    }
}
