/*
 * Collects the rule set assigned to a rodeo for upload. It has no dependencies, and Validate adds
 * nothing to a new result. The loaded rows get their zero ZensavanIds rewritten, with RuleSetId
 * named as the key property, before they are returned.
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
    public class RuleSetUploader : UploaderBase
    {
        #region Constructors
        public RuleSetUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.RuleSet) { }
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
            // RuleSets
            var ruleSets = await GetData(rodeoId).ToListAsync();

            // Record Identifiers considered local time to ensure they don't collide with records from other systems that would have originated Global Ids (ZensavanIds)
            SetZeroZensavanIdsToNegativePrimaryKey<RuleSet>(ruleSets, nameof(RuleSet.RuleSetId));

            return ruleSets;
        }

        private IQueryable<RuleSet> GetData(int rodeoId)
        {
            // When no rodeo has this id, the rule set id falls back to 0.
            int ruleSetId = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId)?.RuleSetId ?? 0;

            // Get all the RuleSets for the RuleSet
            return UnitOfWork.RuleSets.AsNoTracking()
                .Where(x => x.RuleSetId == ruleSetId);
        }
        #endregion Overrides
    }
}
