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
    /// <summary>
    /// Uploads every go-position default of the rule set the rodeo points at.
    /// </summary>
    public class RuleSetGoPositionDefaultUploader : UploaderBase
    {
        #region Constructors
        public RuleSetGoPositionDefaultUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.RuleSetGoPositionDefault) { }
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

        /// <summary>
        /// The list is loaded first so the zero-ZensavanId rewrite can change the loaded entities before
        /// they are returned.
        /// </summary>
        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var ruleSetGoPositionDefaults = await GetData(rodeoId).ToListAsync();

            // Record Identifiers considered local time to ensure they don't collide with records from other systems that would have originated Global Ids (ZensavanIds)
            SetZeroZensavanIdsToNegativePrimaryKey<RuleSetGoPositionDefault>(ruleSetGoPositionDefaults);

            return ruleSetGoPositionDefaults;
        }

        private IQueryable<RuleSetGoPositionDefault> GetData(int rodeoId)
        {
            // Falls back to 0 when the rodeo is not found or has no rule set, which normally
            // leaves nothing to upload.
            int ruleSetId = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId)?.RuleSetId ?? 0;

            // Get all the RuleSetGoPositionDefaults for the RuleSet
            return UnitOfWork.RuleSetGoPositionDefaults.AsNoTracking()
                .Where(x => x.RuleSetId == ruleSetId);
        }
        #endregion Overrides
    }
}
